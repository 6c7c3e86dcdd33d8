// Stand-in for UnityEngine.Networking.UnityWebRequest and UnityEngine.WWW; only loopback hosts and file:// URLs are reachable.
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Stubs;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text { get; internal set; } = "";
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class UnityWebRequest
    {
        readonly string url, method;
        public string error { get; private set; }
        public bool isDone { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();
        readonly byte[] body;
        readonly System.Collections.Generic.List<(string, string)> headers = new System.Collections.Generic.List<(string, string)>();

        UnityWebRequest(string url, string method, byte[] body) { this.url = url; this.method = method; this.body = body; }

        // Like Unity, the string is URL-encoded and sent as a form body.
        public static UnityWebRequest Post(string uri, string postData) =>
            new UnityWebRequest(uri, "POST", Encoding.UTF8.GetBytes(WebUtility.UrlEncode(postData ?? "")));

        public void SetRequestHeader(string name, string value) => headers.Add((name, value));

        // Holds nothing native to release.
        public void Dispose() { }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation();
            var w = World.Require();
            var task = Loopback.Fetch(url, () =>
            {
                var m = new HttpRequestMessage(new HttpMethod(method), url);
                if (body != null)
                {
                    m.Content = new ByteArrayContent(body);
                    m.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                }
                foreach (var (n, v) in headers) if (!m.Headers.TryAddWithoutValidation(n, v)) m.Content?.Headers.TryAddWithoutValidation(n, v);
                return m;
            }).ContinueWith(t =>
            {
                var r = t.Result;
                error = r.error;
                downloadHandler.text = Encoding.UTF8.GetString(r.bytes ?? new byte[0]);
                isDone = true;
                op.done = true;
            }, TaskContinuationOptions.ExecuteSynchronously);
            w.Track(task);
            return op;
        }
    }

    internal static class Loopback
    {
        /// <summary>
        /// Every request gets a 30-second timeout, while a UnityWebRequest's default timeout is 0,
        /// which means none.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        internal static bool Allowed(Uri u) =>
            u.IsFile || ((u.Scheme == "http" || u.Scheme == "https") &&
                (u.Host == "localhost" || (IPAddress.TryParse(u.Host.Trim('[', ']'), out var ip) && IPAddress.IsLoopback(ip))));

        // Result of one request: status code, error (null on 2xx) and body bytes.
        internal static async Task<(long code, string error, byte[] bytes)> Fetch(string url, Func<HttpRequestMessage> build)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out var u)) return (0, "Malformed URL", null);
            if (!Allowed(u)) return (0, "Cannot connect to destination host", null);
            try
            {
                if (u.IsFile) return (200, null, await File.ReadAllBytesAsync(u.LocalPath));
                using var resp = await client.SendAsync(build());
                var bytes = await resp.Content.ReadAsByteArrayAsync();
                var ok = (int)resp.StatusCode >= 200 && (int)resp.StatusCode < 300;
                return ((int)resp.StatusCode, ok ? null : "HTTP/" + resp.Version + " " + (int)resp.StatusCode + " " + resp.ReasonPhrase, bytes);
            }
            catch (Exception e) { return (0, (e.InnerException ?? e).Message, null); }
        }
    }
}

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction
    {
        volatile bool done;
        public string error { get; private set; }
        public byte[] bytes { get; private set; } = new byte[0];
        public int bytesDownloaded => bytes.Length;
        public bool isDone => done;
        public override bool keepWaiting => !done;
        /// <summary>
        /// When FromPng gives null, this yields a new 8×8 texture; Unity's WWW gives an 8×8
        /// question-mark image for data it cannot decode.
        /// </summary>
        public Texture2D texture => Texture2D.FromPng(bytes) ?? new Texture2D(8, 8);

        // Holds nothing native to release.
        public void Dispose() { }

        public WWW(string url)
        {
            var task = Networking.Loopback.Fetch(url, () => new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, url)).ContinueWith(t =>
            {
                error = t.Result.error;
                bytes = t.Result.bytes ?? new byte[0];
                done = true;
            }, TaskContinuationOptions.ExecuteSynchronously);
            World.Require().Track(task);
        }
    }
}
