// Stand-in for Intel's web servers (the support site's DSA configuration files version.json and os-list.json, and
// the download center's record and product look-ups (DownloadCenterLookups.cs) and payload files), which cannot be
// reached from here. It serves the files of a local data
// folder on http://127.0.0.1:<port>/: the URL path is the path under the folder. DSA is pointed at it by its own
// DataSourceDirectory setting (a web address instead of a folder) and by the download URLs in the data.
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace DsaWebServer
{
    /// <summary>
    /// Serves the files of a folder over HTTP on 127.0.0.1.
    /// </summary>
    public sealed class WebServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _dataFolder;

        public WebServer(int port, string dataFolder)
        {
            _dataFolder = Path.GetFullPath(dataFolder);
            Prefix = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(Prefix);
            _listener.Start();
            Task.Run(() => Serve());
        }

        public string Prefix { get; }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                string lookup = DownloadCenterLookups.Answer(context.Request, _dataFolder);
                if (lookup != null)
                {
                    byte[] body = System.Text.Encoding.UTF8.GetBytes(lookup);
                    response.ContentType = "application/json";
                    response.ContentLength64 = body.Length;
                    response.OutputStream.Write(body, 0, body.Length);
                    return;
                }

                string file = Path.GetFullPath(Path.Combine(_dataFolder, Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/')));
                if (!file.StartsWith(_dataFolder + Path.DirectorySeparatorChar, StringComparison.Ordinal) || !File.Exists(file))
                {
                    response.StatusCode = 404;
                    return;
                }

                DateTime lastModified = File.GetLastWriteTimeUtc(file);
                string since = context.Request.Headers["If-Modified-Since"];
                if (since != null && DateTime.Parse(since).ToUniversalTime() >= lastModified.AddSeconds(-1))
                {
                    response.StatusCode = 304;
                    return;
                }

                response.ContentType = file.EndsWith(".json", StringComparison.OrdinalIgnoreCase) ? "application/json"
                    : file.EndsWith(".xml", StringComparison.OrdinalIgnoreCase) ? "application/xml" : "application/octet-stream";
                response.Headers["Last-Modified"] = lastModified.ToString("R");
                using (var stream = File.OpenRead(file))
                {
                    response.ContentLength64 = stream.Length;
                    if (context.Request.HttpMethod != "HEAD")
                    {
                        stream.CopyTo(response.OutputStream);
                    }
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"{context.Request.Url}: {e.Message}");
                response.StatusCode = 500;
            }
            finally
            {
                Console.WriteLine($"{context.Request.HttpMethod} {context.Request.Url.PathAndQuery} {response.StatusCode}");
                try
                {
                    response.Close();
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
