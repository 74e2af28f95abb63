/*
 * These tests run the static Media store calls against a live WebDAV share. The constructor
 * creates a fresh collection for each test with MKCOL, and Dispose deletes it with DELETE. Stored
 * files are named "id~original name". MatchMediaToIds selects the files for a comma-separated id
 * list, and NextMediaId picks the next id from a listing. The type checks work on file extensions
 * alone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using JalnoVio.AssetProcessing;
using Xunit;

namespace JalnoVio.Tests
{
    /// <summary>
    /// Media store tests against the WebDAV share that .ci/webdav starts (run it first). The address
    /// and account come from JALNOVIO_WEBDAV_URL, JALNOVIO_WEBDAV_USER and JALNOVIO_WEBDAV_PASS,
    /// whose defaults match the script. Each test works in its own new folder on the share.
    /// </summary>
    public class MediaTests : TemporarySettings
    {
        private static readonly string ShareUri = Environment.GetEnvironmentVariable("JALNOVIO_WEBDAV_URL") ?? "http://127.0.0.1:8096/media/";
        private static readonly NetworkCredential Account = new NetworkCredential(
            Environment.GetEnvironmentVariable("JALNOVIO_WEBDAV_USER") ?? "jalnovio",
            Environment.GetEnvironmentVariable("JALNOVIO_WEBDAV_PASS") ?? "jalnovio-test");

        private readonly string _storeUri;

        public MediaTests() : base("")
        {
            // TrimEnd lets the share address be set with or without its final slash. The "N"
            // format gives 32 hex digits with no hyphens, so each test gets its own URL-safe
            // folder. The trailing slash marks the address as a collection.
            _storeUri = ShareUri.TrimEnd('/') + "/test" + Guid.NewGuid().ToString("N") + "/";
            // GetResponse throws a WebException on an error status, so an unreachable share or a
            // wrong account fails the test here, before it runs.
            Share("MKCOL", _storeUri);
        }

        public override void Dispose()
        {
            // WebDAV DELETE on a collection also removes every file left inside it, so a test that
            // fails part-way still leaves nothing on the share.
            Share("DELETE", _storeUri);
            base.Dispose();
        }

        private static void Share(string method, string uri)
        {
            var request = (HttpWebRequest) WebRequest.Create(uri);
            request.Method = method;
            request.Credentials = Account;
            using (request.GetResponse()) { }
        }

        [Fact]
        public void TestWebDavPutNeedsTheRightAddressAndAccount()
        {
            var media = new Media();

            Assert.True(media.TestWebDavPut(_storeUri, Account.UserName, Account.Password));
            // Each of these three calls changes one thing from the passing call above: a folder
            // that does not exist, a port with nothing listening, and a wrong password.
            Assert.False(media.TestWebDavPut(_storeUri + "missing/", Account.UserName, Account.Password));
            Assert.False(media.TestWebDavPut("http://127.0.0.1:1/media/", Account.UserName, Account.Password));
            Assert.False(media.TestWebDavPut(_storeUri, Account.UserName, "wrong"));
            // The successful test put above must leave no file behind, because the folder still
            // lists empty afterwards.
            Assert.Empty(Media.ListMedia(_storeUri, Account));
        }

        [Fact]
        public void MediaRoundTripsThroughTheStore()
        {
            var local = Path.Combine(Dir, "photo 1.jpg");
            File.WriteAllBytes(local, new byte[] {1, 2, 3, 4});

            using (var other = new MemoryStream(new byte[] {9}))
                Media.PutMedia(_storeUri, Account, "7~other.txt", other);
            // The only stored id is 7, so the next id is 8, one more than the largest.
            var id = Media.NextMediaId(Media.ListMedia(_storeUri, Account));
            Assert.Equal("8", id);

            using (var file = File.OpenRead(local))
                Media.PutMedia(_storeUri, Account, id + "~photo 1.jpg", file);

            // The asset row lists 8 and a stale id 3; only 8 has a stored file.
            var collected = Media.MatchMediaToIds("3,8", Media.ListMedia(_storeUri, Account));
            // Id 3 has no stored file, so it is skipped without an error, and only the file for 8
            // is returned.
            Assert.Single(collected);
            Assert.Equal("8~photo 1.jpg", collected[0].FileName);
            Assert.Equal("8", collected[0].MediaId);

            var downloaded = Path.Combine(Dir, "downloaded.jpg");
            Media.GetMedia(_storeUri, Account, collected[0].FileName, downloaded);
            Assert.Equal(File.ReadAllBytes(local), File.ReadAllBytes(downloaded));

            Media.DeleteMedia(_storeUri, Account, collected[0].FileName);
            Assert.Equal(new List<string> {"7~other.txt"}, Media.ListMedia(_storeUri, Account));
            // Once the file is deleted, fetching it again throws a WebException instead of writing
            // an empty file.
            Assert.Throws<WebException>(() => Media.GetMedia(_storeUri, Account, collected[0].FileName, downloaded));
        }

        [Fact]
        public void LinkedIdsPickTheirFilesInListOrder()
        {
            // A swap that appends media to an asset with none leaves a leading comma.
            var stored = new List<string> {"readme.txt", "12~plan.doc", "4~a~b.jpg", "9~notes.txt"};

            // Worked trace: the leading empty entry is skipped, and results follow the order of
            // the id list (9, 4, 12). The repeated 9 yields its file once. "readme.txt" has no id
            // and is never matched. "4~a~b.jpg" shows that the id is the text before the first
            // tilde.
            var collected = Media.MatchMediaToIds(",9,4,12,9", stored);

            Assert.Equal(new[] {"9~notes.txt", "4~a~b.jpg", "12~plan.doc"}, collected.ConvertAll(m => m.FileName));
            Assert.Equal(new[] {"9", "4", "12"}, collected.ConvertAll(m => m.MediaId));
            Assert.Empty(Media.MatchMediaToIds(null, stored));
            // Ids compare as numbers: 12 beats 9, so the next id is 13. The file without an id is
            // ignored.
            Assert.Equal("13", Media.NextMediaId(stored));
        }

        [Fact]
        public void MediaTypesFollowTheUploadDialog()
        {
            var media = new Media();

            // Extensions match regardless of case, and a full path is accepted.
            Assert.Equal(Media.MediaType.Image, media.WhatIsMediaType(@"C:\pics\PHOTO.JPG"));
            Assert.Equal(Media.MediaType.Text, media.WhatIsMediaType("list.csv"));
            Assert.Equal(Media.MediaType.Document, media.WhatIsMediaType("sheet.xlsx"));
            Assert.Equal(Media.MediaType.Archive, media.WhatIsMediaType("backup.rar"));
            Assert.Equal(Media.MediaType.Unsupported, media.WhatIsMediaType("setup.exe"));

            Assert.True(media.IsMediaTypeValid(Media.MediaType.Image, "12~photo.jpg"));
            Assert.False(media.IsMediaTypeValid(Media.MediaType.Image, "3~notes.txt"));
            // An Unsupported type rejects the file even though its extension maps to Unsupported.
            Assert.False(media.IsMediaTypeValid(Media.MediaType.Unsupported, "setup.exe"));
        }
    }
}
