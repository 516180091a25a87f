// Stand-in for the Unity engine: UnityWebRequest over HttpClient. Requests for the game's own
// server hosts (*.example) go to GAME_SERVER_URL (path and query kept); with no setting, or for any
// other host, a request fails at once as offline. No request leaves the machine otherwise.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        public byte[] data { get; internal set; } = new byte[0];
        public string text => Encoding.UTF8.GetString(this.data);

        public void Dispose() { }
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        // The image is not decoded: a blank texture of the PNG's size (1 x 1 for other formats).
        public static Texture2D GetContent(UnityWebRequest www)
        {
            byte[] d = www.downloadHandler.data;
            bool png = d.Length >= 24 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G';
            return png
                ? new Texture2D(d[16] << 24 | d[17] << 16 | d[18] << 8 | d[19], d[20] << 24 | d[21] << 16 | d[22] << 8 | d[23])
                : new Texture2D(1, 1);
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri)
        {
            return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerTexture() };
        }
    }

    // Done once the HTTP call has finished (or failed).
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class UnityWebRequest : IDisposable
    {
        private static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        private readonly string url;
        private readonly string method;
        private Dictionary<string, string> form;
        private Dictionary<string, string> responseHeaders;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        /// <summary>
        /// A request from the two-argument constructor already has a plain DownloadHandler here,
        /// unlike Unity, where that constructor attaches no download handler.
        /// </summary>
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }
        public bool isDone { get; private set; }
        public long responseCode { get; private set; }
        // Seconds; 0 waits without limit.
        public int timeout { get; set; }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, "GET"); }

        // Sends the fields URL-encoded, as Unity does for a plain form.
        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            return new UnityWebRequest(uri, "POST") { form = formFields };
        }

        public Dictionary<string, string> GetResponseHeaders() { return this.responseHeaders; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation();
            Uri target = Route(this.url);
            if (target == null)
            {
                this.Fail("Cannot resolve destination host");
                this.isDone = true;
                op.isDone = true;
            }
            else
            {
                Task.Run(async () =>
                {
                    await this.Send(target);
                    Thread.MemoryBarrier();
                    this.isDone = true;
                    op.isDone = true;
                });
            }
            return op;
        }

        // The game's own hosts end in ".example"; they are served at GAME_SERVER_URL when it is set.
        private static Uri Route(string url)
        {
            string server = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
            if (string.IsNullOrEmpty(server) || !Uri.TryCreate(url, UriKind.Absolute, out Uri uri) || !uri.Host.EndsWith(".example"))
            {
                return null;
            }
            return new Uri(server.TrimEnd('/') + uri.PathAndQuery);
        }

        private async Task Send(Uri target)
        {
            using var message = new HttpRequestMessage(new HttpMethod(this.method), target);
            if (this.form != null)
            {
                message.Content = new FormUrlEncodedContent(this.form);
            }
            using var cancel = this.timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(this.timeout)) : new CancellationTokenSource();
            try
            {
                using HttpResponseMessage response = await client.SendAsync(message, cancel.Token);
                this.downloadHandler.data = await response.Content.ReadAsByteArrayAsync(cancel.Token);
                this.responseCode = (long)response.StatusCode;
                this.responseHeaders = response.Headers.Concat(response.Content.Headers)
                    .ToDictionary(h => h.Key, h => string.Join(", ", h.Value));
                if (this.responseCode >= 400)
                {
                    this.isHttpError = true;
                    this.error = "HTTP/1.1 " + this.responseCode + " " + response.ReasonPhrase;
                }
            }
            catch (OperationCanceledException)
            {
                this.Fail("Request timeout");
            }
            catch (HttpRequestException)
            {
                this.Fail("Cannot connect to destination host");
            }
        }

        private void Fail(string message)
        {
            this.isNetworkError = true;
            this.error = message;
        }

        /// <summary>
        /// Dispose does nothing here, unlike Unity, which by default also disposes the attached
        /// download handler and frees the native request.
        /// </summary>
        public void Dispose() { }
    }
}
