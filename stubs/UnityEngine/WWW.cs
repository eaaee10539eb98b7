// Stand-in for Unity's WWW and WWWForm: really fetches, http(s) GET or POST through HttpClient and
// file:// from disk. The request runs while no virtual time passes: reading any result waits for
// it, so a run is repeatable. An image gives a blank Texture2D; a bundle the stand-in's AssetBundle.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class WWW : IDisposable
    {
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
        readonly Task fetch;
        byte[] body = new byte[0];
        string err;
        Dictionary<string, string> headers = new Dictionary<string, string>();
        AssetBundle bundle;

        public string url { get; private set; }

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            fetch = Task.Run(() => Fetch(postData, headers));
        }

        void Fetch(byte[] postData, Dictionary<string, string> requestHeaders)
        {
            try
            {
                if (url.StartsWith("file://"))
                {
                    string path = Uri.UnescapeDataString(url.Substring(7));
                    if (File.Exists(path)) body = File.ReadAllBytes(path);
                    else err = "Couldn't open file " + path;
                    return;
                }
                if (!url.StartsWith("http://") && !url.StartsWith("https://")) { err = "Unsupported URL " + url; return; }
                HttpRequestMessage request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, url);
                if (postData != null)
                {
                    request.Content = new ByteArrayContent(postData);
                    string type = "application/x-www-form-urlencoded";
                    if (requestHeaders != null) foreach (var kv in requestHeaders)
                        {
                            if (kv.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) type = kv.Value;
                            else request.Headers.TryAddWithoutValidation(kv.Key, kv.Value);
                        }
                    request.Content.Headers.TryAddWithoutValidation("Content-Type", type);
                }
                using (HttpResponseMessage response = http.Send(request))
                {
                    body = response.Content.ReadAsByteArrayAsync().Result;
                    foreach (var h in response.Headers) headers[h.Key.ToUpperInvariant()] = string.Join(",", h.Value);
                    if (!response.IsSuccessStatusCode) err = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                Exception inner = e is AggregateException a ? a.InnerException : e;
                err = inner is TaskCanceledException ? "Request timeout" : (inner is HttpRequestException h ? h.Message : inner.Message);
                if (string.IsNullOrEmpty(err)) err = "Cannot connect to destination host";
            }
        }

        void Wait() { fetch.Wait(); }

        /// <summary>
        /// isDone never reads false here, unlike Unity, where it is false until the download ends.
        /// A loop that polls it therefore passes at once.
        /// </summary>
        public bool isDone { get { Wait(); return true; } }
        public float progress { get { Wait(); return 1f; } }
        public string error { get { Wait(); return err; } }
        public byte[] bytes { get { Wait(); return body; } }
        public string text { get { Wait(); return new UTF8Encoding(false).GetString(body).TrimStart('\uFEFF'); } }
        public Texture2D texture { get { Wait(); return new Texture2D(2, 2) { name = Path.GetFileName(url) }; } }
        public AssetBundle assetBundle
        {
            get
            {
                Wait();
                if (bundle == null && err == null) bundle = AssetBundle.CreateFromMemoryImmediate(body);
                return bundle;
            }
        }
        /// <summary>
        /// Dispose does nothing in this stub, so a running fetch goes on. Unity's WWW stops the
        /// download and frees its data.
        /// </summary>
        public void Dispose() { }
    }
}
