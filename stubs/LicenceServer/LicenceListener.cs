// Stand-in for the licence server that JalnoVio's LicenseHandler asks (the LicenceServer element
// of the client's settings file). The real server cannot be had, so this one refuses every
// request with 403: no key is ever accepted.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace LicenceServer
{
    public class LicenceListener
    {
        private readonly HttpListener _listener = new HttpListener();
        private int _refused;

        /// <summary>How many requests have been refused so far.</summary>
        public int Refused
        {
            get { return _refused; }
        }

        public LicenceListener(string prefix)
        {
            _listener.Prefixes.Add(prefix);
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return; // the listener was closed
                }

                using (var reader = new StreamReader(context.Request.InputStream))
                {
                    reader.ReadToEnd();
                }
                Interlocked.Increment(ref _refused); // counted before the answer leaves, so a caller sees it
                byte[] body = Encoding.UTF8.GetBytes("Licence key refused");
                context.Response.StatusCode = 403;
                context.Response.ContentType = "text/plain";
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }

    public static class Program
    {
        /// <summary>Listens on http://127.0.0.1:8095/, or on the port given as the first argument, until ended.</summary>
        public static void Main(string[] args)
        {
            string port = args.Length > 0 ? args[0] : "8095";
            var listener = new LicenceListener("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("Licence server stand-in refusing every key at http://127.0.0.1:" + port + "/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
