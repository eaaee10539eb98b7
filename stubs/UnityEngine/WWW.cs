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
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }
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

        public bool isDone { get { Wait(); return true; } }
        public float progress { get { Wait(); return 1f; } }
        public float uploadProgress { get { Wait(); return 1f; } }
        public string error { get { Wait(); return err; } }
        public byte[] bytes { get { Wait(); return body; } }
        public int bytesDownloaded { get { Wait(); return body.Length; } }
        public string text { get { Wait(); return new UTF8Encoding(false).GetString(body).TrimStart('\uFEFF'); } }
        public Dictionary<string, string> responseHeaders { get { Wait(); return headers; } }
        public Texture2D texture { get { Wait(); return new Texture2D(2, 2) { name = Path.GetFileName(url) }; } }
        public Texture2D textureNonReadable { get { return texture; } }
        public AudioClip audioClip { get { return GetAudioClip(false); } }
        public AudioClip GetAudioClip(bool threeD) { Wait(); return new AudioClip { name = Path.GetFileNameWithoutExtension(url) }; }
        public AudioClip GetAudioClip(bool threeD, bool stream) { return GetAudioClip(threeD); }
        public void LoadImageIntoTexture(Texture2D tex) { Wait(); }
        public AssetBundle assetBundle
        {
            get
            {
                Wait();
                if (bundle == null && err == null) bundle = AssetBundle.CreateFromMemoryImmediate(body);
                return bundle;
            }
        }
        public void Dispose() { }

        public static string EscapeURL(string s) { return Uri.EscapeDataString(s ?? "").Replace("%20", "+"); }
        public static string UnEscapeURL(string s) { return Uri.UnescapeDataString((s ?? "").Replace("+", " ")); }
        public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }
        public static WWW LoadFromCacheOrDownload(string url, int version, uint crc) { return new WWW(url); }
    }

    public sealed class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
        public void AddField(string fieldName, int value) { AddField(fieldName, value.ToString()); }
        public void AddBinaryData(string fieldName, byte[] contents) { AddField(fieldName, Convert.ToBase64String(contents)); }
        public Dictionary<string, string> headers
        {
            get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
        }
        public byte[] data
        {
            get
            {
                List<string> parts = new List<string>();
                foreach (var kv in fields) parts.Add(Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value));
                return Encoding.UTF8.GetBytes(string.Join("&", parts));
            }
        }
    }
}
