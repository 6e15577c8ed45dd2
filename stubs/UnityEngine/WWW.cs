// Stand-in for Unity's WWW: real HTTP through HttpClient (GET, or POST when a body is given), usable as a
// yield instruction. A URL whose host ends in ".example" goes to the setting GAME_SERVER (default
// http://127.0.0.1:5080) with the same path and query; no other host than the local one is reached.
// The body of a finished request is taken as an asset bundle of blank assets (assetBundle).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// The constructor starts Send at once, and isDone follows that task. error, text and
    /// responseHeaders give results only after the task has finished. Response header names are
    /// upper-cased, several values of one header are joined with commas, and STATUS holds the
    /// status line.
    /// </summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private static readonly HttpClient client = new HttpClient();

        private readonly Task task;
        private string failure;
        private byte[] body = new byte[0];
        private Dictionary<string, string> headers;

        public WWW(string url) : this(url, null, null)
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            task = Send(url, postData, headers);
        }

        public bool isDone
        {
            get { return task.IsCompleted; }
        }

        public override bool keepWaiting
        {
            get { return !isDone; }
        }

        public string error
        {
            get { return isDone ? failure : null; }
        }

        public string text
        {
            get { return isDone ? Encoding.UTF8.GetString(body) : string.Empty; }
        }

        public Dictionary<string, string> responseHeaders
        {
            get { return isDone && headers != null ? headers : new Dictionary<string, string>(); }
        }

        public Texture2D texture
        {
            // Always a new blank Texture2D, whatever was downloaded; Unity's texture decodes the
            // image in the body.
            get { return new Texture2D(); }
        }

        public AssetBundle assetBundle
        {
            get { return isDone && failure == null ? new AssetBundle() : null; }
        }

        public void Dispose()
        {
        }

        private async Task Send(string url, byte[] postData, Dictionary<string, string> requestHeaders)
        {
            try
            {
                var uri = new Uri(url);
                if (uri.Host.EndsWith(".example", StringComparison.OrdinalIgnoreCase))
                {
                    var server = Environment.GetEnvironmentVariable("GAME_SERVER");
                    uri = new Uri(new Uri(string.IsNullOrEmpty(server) ? "http://127.0.0.1:5080" : server), uri.PathAndQuery);
                }
                else if (!uri.IsLoopback)
                {
                    failure = "Cannot resolve destination host";
                    return;
                }
                var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, uri);
                if (postData != null) request.Content = new ByteArrayContent(postData);
                foreach (var header in requestHeaders ?? new Dictionary<string, string>())
                {
                    if (header.Key == "Content-Length" || request.Headers.TryAddWithoutValidation(header.Key, header.Value)) continue;
                    request.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                using (var response = await client.SendAsync(request).ConfigureAwait(false))
                {
                    body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    var all = response.Headers.Concat(response.Content.Headers)
                        .ToDictionary(h => h.Key.ToUpperInvariant(), h => string.Join(", ", h.Value));
                    all["STATUS"] = string.Format("HTTP/{0} {1} {2}", response.Version, (int)response.StatusCode, response.ReasonPhrase);
                    headers = all;
                    if (!response.IsSuccessStatusCode) failure = string.Format("{0} {1}", (int)response.StatusCode, response.ReasonPhrase);
                }
            }
            catch (Exception e)
            {
                failure = e.InnerException != null ? e.InnerException.Message : e.Message;
            }
        }
    }
}
