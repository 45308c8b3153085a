// Stand-in for the Unity engine (UnityEngine): WWW and WWWForm over real HTTP (HttpClient) and
// Ping (AssetBundle is in AssetBundle.cs). Outside hosts can't be reached here: the setting UNITY_HOST_MAP
// ("host=127.0.0.1:port,other=127.0.0.1:port") points a named host at this machine, where the stand-ins
// speak plain HTTP (an https address is reached as http there); any other host that is not on this machine
// fails as it would offline.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class WWWForm
    {
        internal readonly List<(string name, string value, byte[] data, string fileName, string mime)> fields = new List<(string, string, byte[], string, string)>();
        public void AddField(string fieldName, string value) { fields.Add((fieldName, value, null, null, null)); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
        public void AddBinaryData(string fieldName, byte[] contents) { AddBinaryData(fieldName, contents, "file.dat", "application/octet-stream"); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName) { AddBinaryData(fieldName, contents, fileName, "application/octet-stream"); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType) { fields.Add((fieldName, null, contents, fileName, mimeType)); }
        /// <summary>
        /// This stub always returns a new empty dictionary, while Unity's WWWForm.headers holds the
        /// form's Content-Type.
        /// </summary>
        public Dictionary<string, string> headers { get { return new Dictionary<string, string>(); } }
    }

    public sealed class WWW : IDisposable
    {
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private volatile bool done;
        private byte[] data = new byte[0];
        private Texture2D textureValue;

        public string url { get; private set; }
        public string error { get; private set; }
        public bool isDone { get { return done; } }
        /// <summary>
        /// Only 0 or 1 here, while Unity reports progress between them as the download runs.
        /// </summary>
        public float progress { get { return done ? 1f : 0f; } }
        public Dictionary<string, string> responseHeaders { get; private set; } = new Dictionary<string, string>();
        public byte[] bytes { get { return data; } }
        public string text { get { return Encoding.UTF8.GetString(data); } }
        public Texture2D texture
        {
            get
            {
                // Decoded once, and the same texture is returned after that. Unity creates a new
                // Texture2D on each read of this property.
                if (textureValue == null) { textureValue = new Texture2D(8, 8); textureValue.LoadImage(data); }
                return textureValue;
            }
        }
        public AssetBundle assetBundle { get { return error == null ? AssetBundle.FromBytes(data) : null; } }

        public WWW(string url) : this(url, (HttpContent)null) { }
        public WWW(string url, WWWForm form) : this(url, Content(form)) { }
        public WWW(string url, byte[] postData) : this(url, new ByteArrayContent(postData ?? new byte[0])) { }

        private WWW(string url, HttpContent content)
        {
            // As in Unity, an address without a scheme is http.
            this.url = url.Contains("://") ? url : "http://" + url;
            FrameLoop.OperationStarted();
            Task.Run(() => Fetch(content));
        }

        /// <summary>
        /// The version is ignored and nothing is cached, so each call downloads again, unlike
        /// Unity.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }

        private async Task Fetch(HttpContent content)
        {
            try
            {
                var uri = new Uri(url);
                if (uri.IsFile)
                {
                    if (File.Exists(uri.LocalPath)) data = File.ReadAllBytes(uri.LocalPath);
                    else error = "Couldn't open file " + uri.LocalPath;
                    return;
                }
                uri = HostMap.Resolve(uri);
                if (uri == null) { error = "Couldn't resolve host '" + new Uri(url).Host + "'"; return; }
                using (HttpResponseMessage response = content == null ? await client.GetAsync(uri) : await client.PostAsync(uri, content))
                {
                    data = await response.Content.ReadAsByteArrayAsync();
                    var headers = new Dictionary<string, string>();
                    headers["STATUS"] = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
                    foreach (var h in response.Headers.Concat(response.Content.Headers)) headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                    responseHeaders = headers;
                    if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e) { error = e.InnerException?.Message ?? e.Message; }
            finally { done = true; FrameLoop.OperationEnded(); }
        }

        private static HttpContent Content(WWWForm form)
        {
            if (form.fields.All(f => f.data == null))
                return new FormUrlEncodedContent(form.fields.Select(f => new KeyValuePair<string, string>(f.name, f.value)));
            var multipart = new MultipartFormDataContent();
            foreach (var f in form.fields)
            {
                if (f.data == null) { multipart.Add(new StringContent(f.value), f.name); continue; }
                var file = new ByteArrayContent(f.data);
                file.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(f.mime);
                multipart.Add(file, f.name, f.fileName);
            }
            return multipart;
        }

        public static string EscapeURL(string s) { return s == null ? null : WebUtility.UrlEncode(s); }
        /// <summary>
        /// Does nothing here, while Unity's Dispose aborts a running download and frees it.
        /// </summary>
        public void Dispose() { }
    }

    /// <summary>The UNITY_HOST_MAP setting: which named outside hosts stand on this machine.</summary>
    public static class HostMap
    {
        /// <summary>The address to use for a URL: itself on this machine, the mapped one, or null (unreachable).</summary>
        public static Uri Resolve(Uri uri)
        {
            if (uri.IsLoopback) return uri;
            string map = Environment.GetEnvironmentVariable("UNITY_HOST_MAP") ?? "";
            foreach (string entry in map.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = entry.Split('=');
                if (kv.Length != 2 || !string.Equals(kv[0].Trim(), uri.Host, StringComparison.OrdinalIgnoreCase)) continue;
                var target = new UriBuilder(uri) { Scheme = Uri.UriSchemeHttp };
                string[] hostPort = kv[1].Trim().Split(':');
                target.Host = hostPort[0];
                if (hostPort.Length > 1) target.Port = int.Parse(hostPort[1]);
                return target.Uri;
            }
            return null;
        }
    }

    /// <summary>An ICMP ping: answered on this machine, and for hosts the host map points here; others time out.</summary>
    public sealed class Ping
    {
        public string ip { get; private set; }
        public bool isDone { get; private set; }
        public int time { get; private set; } = -1;

        public Ping(string address)
        {
            ip = address;
            Uri local = HostMap.Resolve(new Uri("http://" + address));
            if (local == null) return;
            FrameLoop.OperationStarted();
            Task.Run(async () =>
            {
                try
                {
                    using (var ping = new System.Net.NetworkInformation.Ping())
                    {
                        var reply = await ping.SendPingAsync(local.Host, 1000);
                        if (reply.Status == System.Net.NetworkInformation.IPStatus.Success) time = (int)reply.RoundtripTime;
                    }
                }
                catch (Exception) { }
                finally { isDone = true; FrameLoop.OperationEnded(); }
            });
        }
    }
}
