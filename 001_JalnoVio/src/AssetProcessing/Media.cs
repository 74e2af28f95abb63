using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Xml.Linq;
using JalnoVio.Authentication;
using JalnoVio.Globals;
using JalnoVio.RecordKeeping;
using Microsoft.Win32;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace JalnoVio.AssetProcessing
{
    /// <summary>
    /// One file in the media store. FileName is the stored name, "id~display name"; MediaId is
    /// the id before the '~'.
    /// </summary>
    public class AssetMedia
    {
        public string FileName { get; set; }
        public string MediaId { get; set; }
    }

    /// <summary>
    /// Keeps asset media in the WebDAV media store named by the mediastoreurl setting, reached with
    /// the stored media store user name and password. Every file sits in the store as
    /// "id~display name", and the asset row lists the ids of its files in linkedmedia as a comma
    /// list. Store and database work runs on a background worker; the events are raised back on
    /// the thread that made the call, so the form's handlers may touch its controls.
    /// </summary>
    internal class Media
    {
        #region Enums and Events
        public enum MediaType
        {
            Image,
            Text,
            Document,
            Archive,
            Unsupported
        }

        /// <summary>
        /// The extensions of each media type, as offered by the asset form's upload dialog.
        /// </summary>
        private static readonly Dictionary<MediaType, string[]> MediaExtensions = new Dictionary<MediaType, string[]>
        {
            {MediaType.Image, new[] {".jpg"}},
            {MediaType.Text, new[] {".txt", ".csv"}},
            {MediaType.Document, new[] {".doc", ".docx", ".xls", ".xlsx"}},
            {MediaType.Archive, new[] {".zip", ".rar"}}
        };

        public delegate void AssetMediaCollected(List<AssetMedia> assetMediaList, EventArgs e);

        /// <summary>
        /// Raised by CollectMediaForAsset with the asset's media, or with null when the store could
        /// not be read.
        /// </summary>
        public event AssetMediaCollected assetMedia;

        public delegate void TempAssetMediaDownloaded(string fileLocation, EventArgs e);

        /// <summary>
        /// Raised by PreviewImageInGui with the local path of the downloaded copy.
        /// </summary>
        public event TempAssetMediaDownloaded DownloadedTempAssetMedia;

        public delegate void StoreInteractionComplete();

        /// <summary>
        /// Raised after an upload or delete once the store has answered and the asset row is
        /// updated.
        /// </summary>
        public event StoreInteractionComplete MediaStoreInteractionComplete;
        #endregion

        #region Media Types
        /// <summary>
        /// The media type of a file, by its extension; Unsupported when no type takes it.
        /// </summary>
        public MediaType WhatIsMediaType(string fileName)
        {
            var extension = Path.GetExtension(fileName ?? string.Empty).ToLowerInvariant();

            foreach (var mediaExtension in MediaExtensions)
            {
                if (mediaExtension.Value.Contains(extension)) return mediaExtension.Key;
            }

            return MediaType.Unsupported;
        }

        public bool IsMediaTypeValid(MediaType mediaType, string fileName)
        {
            return mediaType != MediaType.Unsupported && WhatIsMediaType(fileName) == mediaType;
        }
        #endregion

        #region Collect, Upload and Delete
        /// <summary>
        /// Lists the stored files whose ids the asset row holds, in the order of its list. An asset
        /// with no media, or no store address set, gives an empty list without asking the store.
        /// </summary>
        public void CollectMediaForAsset(int assetId)
        {
            var worker = new BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {
                var storeUri = AFWideSettings.MediaStoreUri;
                var linkedMedia = assetId <= 0 ? null : new Data().CollectOneAsset(assetId).AssetItems?.AssetMedia;

                e.Result = string.IsNullOrWhiteSpace(storeUri) || LinkedMediaIds(linkedMedia).Count == 0
                    ? new List<AssetMedia>()
                    : MatchMediaToIds(linkedMedia, ListMedia(storeUri, StoreCredential()));
            };
            worker.RunWorkerCompleted += (sender, e) =>
            {
                if (e.Error != null) ShowStoreError("The media for this asset could not be listed", e.Error);

                assetMedia?.Invoke(e.Error == null ? (List<AssetMedia>) e.Result : null, EventArgs.Empty);
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Stores the file under the next free id and adds that id to the asset's linkedmedia.
        /// </summary>
        public void Upload(MediaType mediaType, string fileName, AssetItem asset, User user)
        {
            if (!IsMediaTypeValid(mediaType, fileName))
            {
                MessageBox.Show("This type of file can not be stored as media", "Upload",
                    MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            var storeUri = AFWideSettings.MediaStoreUri;
            var credential = StoreCredential();
            string storedName = null;

            var worker = new BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {
                var mediaId = NextMediaId(ListMedia(storeUri, credential));
                storedName = mediaId + "~" + Path.GetFileName(fileName);

                using (var file = File.OpenRead(fileName))
                {
                    PutMedia(storeUri, credential, storedName, file);
                }

                var ids = LinkedMediaIds(new Data().CollectOneAsset(asset.AssetId).AssetItems?.AssetMedia);
                ids.Add(mediaId);
                e.Result = SaveLinkedMedia(asset.AssetId, ids);
            };
            worker.RunWorkerCompleted += (sender, e) =>
                StoreChangeComplete(e, asset, user, "Uploaded media " + storedName + " to asset " + asset.AssetId,
                    "The file could not be uploaded");
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// After the user confirms, removes the stored file and its id from the asset's linkedmedia.
        /// </summary>
        public void DeleteMediaItem(AssetItem asset, User user, string fileName)
        {
            if (MessageBox.Show("Are you sure you want to delete the selected media?", "Confirm Deletion",
                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
            {
                return;
            }

            var storeUri = AFWideSettings.MediaStoreUri;
            var credential = StoreCredential();

            var worker = new BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {
                DeleteMedia(storeUri, credential, fileName);

                var ids = LinkedMediaIds(new Data().CollectOneAsset(asset.AssetId).AssetItems?.AssetMedia);
                ids.Remove(MediaIdOf(fileName));
                e.Result = SaveLinkedMedia(asset.AssetId, ids);
            };
            worker.RunWorkerCompleted += (sender, e) =>
                StoreChangeComplete(e, asset, user, "Deleted media " + fileName + " from asset " + asset.AssetId,
                    "The media could not be deleted");
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on the calling thread once an upload or delete worker ends: keeps the caller's asset
        /// in step with the saved id list, records the change and raises MediaStoreInteractionComplete.
        /// </summary>
        private void StoreChangeComplete(RunWorkerCompletedEventArgs e, AssetItem asset, User user, string action, string failure)
        {
            if (e.Error != null)
            {
                ShowStoreError(failure, e.Error);
                return;
            }

            asset.AssetMedia = (string) e.Result;

            UserActions.RecordUserHistoryAction(new UserActions
            {
                AfUser = user.Id,
                RecordedAction = action
            });
            UserActions.RecordDatabaseContact(new UserActions
            {
                AfRecordId = asset.AssetId,
                AfTable = "Assets",
                AfUser = user.Id,
                ChangeType = "Update",
                NewData = "linked media " + asset.AssetMedia
            });

            MediaStoreInteractionComplete?.Invoke();
        }

        /// <summary>
        /// Writes the id list to the asset row; an empty list is stored as NULL. Returns what was
        /// stored.
        /// </summary>
        private static string SaveLinkedMedia(int assetId, List<string> ids)
        {
            var linkedMedia = ids.Count == 0 ? null : string.Join(",", ids);

            using (var dbConnection = new SqlConnection(AFWideSettings.SqlConnectionString))
            {
                dbConnection.Open();
                using (var dbCommand = new SqlCommand("UPDATE Assets SET linkedmedia = @linkedmedia WHERE assetid = @assetid", dbConnection))
                {
                    dbCommand.Parameters.AddWithValue("linkedmedia", (object) linkedMedia ?? DBNull.Value);
                    dbCommand.Parameters.AddWithValue("assetid", assetId);
                    dbCommand.ExecuteNonQuery();
                }
                dbConnection.Close();
            }

            return linkedMedia;
        }
        #endregion

        #region Preview and Download
        /// <summary>
        /// Downloads the stored file to the temporary folder and hands its path on through
        /// DownloadedTempAssetMedia. The same file always lands on the same temporary path.
        /// </summary>
        public void PreviewImageInGui(string fileName)
        {
            var storeUri = AFWideSettings.MediaStoreUri;
            var credential = StoreCredential();
            var tempFile = Path.Combine(Path.GetTempPath(), fileName);

            var worker = new BackgroundWorker();
            worker.DoWork += (sender, e) => GetMedia(storeUri, credential, fileName, tempFile);
            worker.RunWorkerCompleted += (sender, e) =>
            {
                if (e.Error != null)
                {
                    ShowStoreError("The image could not be previewed", e.Error);
                    return;
                }

                DownloadedTempAssetMedia?.Invoke(tempFile, EventArgs.Empty);
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Asks where to save the stored file, under its display name, and downloads it there.
        /// </summary>
        public void DownloadMediaLocally(string fileName)
        {
            var dlg = new SaveFileDialog
            {
                FileName = fileName.Substring(fileName.IndexOf('~') + 1),
                DefaultExt = Path.GetExtension(fileName),
                Filter = "All Files (*.*)|*.*"
            };

            if (dlg.ShowDialog(GUI.AfMainWindow.MainWindow) != true) return;

            var storeUri = AFWideSettings.MediaStoreUri;
            var credential = StoreCredential();
            var localFile = dlg.FileName;

            var worker = new BackgroundWorker();
            worker.DoWork += (sender, e) => GetMedia(storeUri, credential, fileName, localFile);
            worker.RunWorkerCompleted += (sender, e) =>
            {
                if (e.Error != null)
                {
                    ShowStoreError("The media could not be downloaded", e.Error);
                    return;
                }

                MessageBox.Show("Saved to " + localFile, "Download", MessageBoxButton.OK, MessageBoxImage.Information);
            };
            worker.RunWorkerAsync();
        }
        #endregion

        #region Test Store
        /// <summary>
        /// True when the store at the address takes a small file from this user and lets it be
        /// removed again.
        /// </summary>
        public bool TestWebDavPut(string storeUri, string userName, string password)
        {
            var credential = new NetworkCredential(userName, password);
            var testName = "JalnoVioTest" + Guid.NewGuid().ToString("N") + ".txt";

            try
            {
                using (var content = new MemoryStream(Encoding.UTF8.GetBytes("JalnoVio media store test")))
                {
                    PutMedia(storeUri, credential, testName, content);
                }
                DeleteMedia(storeUri, credential, testName);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion

        #region Store and Id Helpers
        private static NetworkCredential StoreCredential()
        {
            var credentials = AFWideSettings.MediaStoreCredentials;

            return new NetworkCredential(credentials["Username"], credentials["Password"]);
        }

        private static void ShowStoreError(string failure, Exception error)
        {
            MessageBox.Show(failure + "\n\n" + error.Message, "JalnoVio Error", MessageBoxButton.OK,
                MessageBoxImage.Error, MessageBoxResult.OK);
        }

        /// <summary>
        /// A request for one stored name, or for the store itself when the name is empty.
        /// </summary>
        private static HttpWebRequest StoreRequest(string storeUri, NetworkCredential credential, string storedName, string method)
        {
            var request = (HttpWebRequest) WebRequest.Create(storeUri.TrimEnd('/') + "/" + Uri.EscapeDataString(storedName));
            request.Method = method;
            // Credentials go out when the store asks for them. With PreAuthenticate, Mono (which
            // runs the tests) now and then fails a DELETE with "Error writing headers".
            request.Credentials = credential;

            return request;
        }

        /// <summary>
        /// The stored names of the files (not folders) in the store, read with PROPFIND.
        /// </summary>
        internal static List<string> ListMedia(string storeUri, NetworkCredential credential)
        {
            XNamespace dav = "DAV:";
            var request = StoreRequest(storeUri, credential, string.Empty, "PROPFIND");
            request.Headers.Add("Depth", "1");
            request.ContentType = "text/xml";

            var body = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><D:propfind xmlns:D=\"DAV:\"><D:prop><D:resourcetype/></D:prop></D:propfind>");
            // The length is given outright: without it some HTTP stacks send a PROPFIND body with no
            // Content-Length, and the server then reads that body as a request of its own.
            request.ContentLength = body.Length;
            using (var requestStream = request.GetRequestStream())
            {
                requestStream.Write(body, 0, body.Length);
            }

            using (var response = request.GetResponse())
            using (var responseStream = response.GetResponseStream())
            {
                return XDocument.Load(responseStream).Descendants(dav + "response")
                    .Where(r => !r.Descendants(dav + "collection").Any())
                    .Select(r => Uri.UnescapeDataString(((string) r.Element(dav + "href")).TrimEnd('/').Split('/').Last()))
                    .ToList();
            }
        }

        internal static void PutMedia(string storeUri, NetworkCredential credential, string storedName, Stream content)
        {
            var request = StoreRequest(storeUri, credential, storedName, "PUT");
            request.ContentType = "application/octet-stream";

            using (var requestStream = request.GetRequestStream())
            {
                content.CopyTo(requestStream);
            }

            using (request.GetResponse())
            {
            }
        }

        internal static void GetMedia(string storeUri, NetworkCredential credential, string storedName, string localFile)
        {
            var request = StoreRequest(storeUri, credential, storedName, "GET");

            using (var response = request.GetResponse())
            using (var responseStream = response.GetResponseStream())
            using (var file = File.Create(localFile))
            {
                responseStream.CopyTo(file);
            }
        }

        internal static void DeleteMedia(string storeUri, NetworkCredential credential, string storedName)
        {
            using (StoreRequest(storeUri, credential, storedName, "DELETE").GetResponse())
            {
            }
        }

        /// <summary>
        /// The ids in a linkedmedia value, a comma list.
        /// </summary>
        private static List<string> LinkedMediaIds(string linkedMedia)
        {
            return (linkedMedia ?? string.Empty).Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries)
                .Distinct().ToList();
        }

        private static string MediaIdOf(string storedName)
        {
            var separator = storedName.IndexOf('~');

            return separator <= 0 ? null : storedName.Substring(0, separator);
        }

        /// <summary>
        /// For each id in the linkedmedia value, in order, the stored file with that id. Ids with no
        /// stored file are left out.
        /// </summary>
        internal static List<AssetMedia> MatchMediaToIds(string linkedMedia, List<string> storedNames)
        {
            return LinkedMediaIds(linkedMedia)
                .Select(id => storedNames.FirstOrDefault(name => MediaIdOf(name) == id))
                .Where(name => name != null)
                .Select(name => new AssetMedia {FileName = name, MediaId = MediaIdOf(name)})
                .ToList();
        }

        /// <summary>
        /// One more than the highest numeric id in the store, or 1 for an empty store.
        /// </summary>
        internal static string NextMediaId(List<string> storedNames)
        {
            var highest = 0;

            foreach (var storedName in storedNames)
            {
                if (int.TryParse(MediaIdOf(storedName), out var id) && id > highest) highest = id;
            }

            return (highest + 1).ToString();
        }
        #endregion
    }
}
