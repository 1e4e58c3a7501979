// Stand-in for the Unity engine (host program): WWW and WWWForm over HttpClient (real HTTP; file:// and plain paths read from disk), completing in the background; request URLs may be redirected by the setting UNITY_URL_MAP.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// GET (postData null) or POST (postData given), with headers; isDone flips on a background
    /// thread when the response is in. error: null on success, "&lt;code&gt; &lt;reason&gt;" for a non-2xx
    /// answer, the exception message when the request failed. responseHeaders are case-insensitive
    /// and carry "STATUS" (the status line), as Unity's. Dispose cancels the request.
    /// </summary>
    public partial class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient s_client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = true, UseCookies = false }) { Timeout = Timeout.InfiniteTimeSpan };
        static CancellationTokenSource s_all = new CancellationTokenSource();
        static int s_pending;

        /// <summary>Requests not finished yet (PlayerLoop's fast mode runs in real time while any is).</summary>
        public static int PendingCount { get { return Volatile.Read(ref s_pending); } }

        readonly CancellationTokenSource m_cts;
        volatile bool m_done;
        byte[] m_bytes = new byte[0];
        string m_error;
        Dictionary<string, string> m_headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Texture2D m_texture;

        public string url { get; }

        public WWW(string url) : this(url, (byte[])null, null) { }
        public WWW(string url, WWWForm form) : this(url, form != null ? form.data : null, form != null ? form.headers : null) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            m_cts = CancellationTokenSource.CreateLinkedTokenSource(s_all.Token);
            var hdrs = headers != null ? new Dictionary<string, string>(headers) : new Dictionary<string, string>();
            var body = postData != null ? (byte[])postData.Clone() : null;
            Interlocked.Increment(ref s_pending);
            Task.Run(() => Fetch(url, body, hdrs, m_cts.Token));
        }

        internal static void CancelAll()
        {
            var old = s_all;
            s_all = new CancellationTokenSource();
            old.Cancel();
        }

        /// <summary>
        /// The address a request goes to: setting UNITY_URL_MAP ("prefix=replacement;prefix2=replacement2")
        /// replaces the first listed prefix the URL starts with. The WWW's url stays as given.
        /// </summary>
        public static string MapUrl(string u)
        {
            var map = Environment.GetEnvironmentVariable("UNITY_URL_MAP");
            if (u == null || string.IsNullOrEmpty(map)) return u;
            foreach (var entry in map.Split(';'))
            {
                int eq = entry.IndexOf('=');
                if (eq <= 0) continue;
                var prefix = entry.Substring(0, eq);
                if (u.StartsWith(prefix, StringComparison.Ordinal)) return entry.Substring(eq + 1) + u.Substring(prefix.Length);
            }
            return u;
        }

        async Task Fetch(string u, byte[] body, Dictionary<string, string> headers, CancellationToken ct)
        {
            try
            {
                if (u == null) throw new ArgumentNullException("url");
                u = MapUrl(u);
                if (u.StartsWith("file://", StringComparison.OrdinalIgnoreCase) || (!u.Contains("://") && File.Exists(u)))
                {
                    var path = u.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? new Uri(u).LocalPath : u;
                    if (File.Exists(path)) m_bytes = File.ReadAllBytes(path);
                    else m_error = "Couldn't open file " + path;
                    return;
                }
                using (var req = new HttpRequestMessage(body != null ? HttpMethod.Post : HttpMethod.Get, u))
                {
                    if (body != null) req.Content = new ByteArrayContent(body);
                    bool hasContentType = false;
                    foreach (var h in headers)
                    {
                        if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                        {
                            hasContentType = true;
                            if (req.Content != null) req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                        else if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value) && req.Content != null)
                            req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                    if (req.Content != null && !hasContentType)
                        req.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                    using (var resp = await s_client.SendAsync(req, ct).ConfigureAwait(false))
                    {
                        var bytes = await resp.Content.ReadAsByteArrayAsync(ct).ConfigureAwait(false);
                        var hd = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        hd["STATUS"] = "HTTP/" + resp.Version.ToString(2) + " " + (int)resp.StatusCode + " " + resp.ReasonPhrase;
                        foreach (var h in resp.Headers.Concat(resp.Content.Headers)) hd[h.Key] = string.Join(", ", h.Value);
                        m_headers = hd;
                        m_bytes = bytes;
                        if (!resp.IsSuccessStatusCode) m_error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
                    }
                }
            }
            catch (OperationCanceledException) { m_error = "Request aborted"; }
            catch (Exception e) { m_error = e.InnerException != null ? e.Message + " (" + e.InnerException.Message + ")" : e.Message; }
            finally
            {
                m_done = true;
                Interlocked.Decrement(ref s_pending);
            }
        }

        public bool isDone { get { return m_done; } }
        public override bool keepWaiting { get { return !m_done; } }
        /// <summary>
        /// Unity's WWW reports progress between 0 and 1 while a download runs; this stub gives only
        /// 0 until done, then 1.
        /// </summary>
        public float progress { get { return m_done ? 1f : 0f; } }
        /// <summary>
        /// Unity counts bytes as they arrive; this stub reports 0 until the whole response is in.
        /// </summary>
        public int bytesDownloaded { get { return m_done ? m_bytes.Length : 0; } }
        public string error { get { return m_done ? m_error : null; } }
        public byte[] bytes { get { return m_done ? m_bytes : new byte[0]; } }
        public Dictionary<string, string> responseHeaders { get { return m_done ? m_headers : new Dictionary<string, string>(); } }

        public string text
        {
            get
            {
                if (!m_done) return "";
                var b = m_bytes;
                int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(b, skip, b.Length - skip);
            }
        }

        public Texture2D texture
        {
            get
            {
                // Unity allocates a new Texture2D on every read of texture; this stub keeps the
                // first one, so a read before the request is done leaves an unloaded 2x2 texture
                // for good.
                if (m_texture == null) { m_texture = new Texture2D(2, 2); if (m_done) m_texture.LoadImage(m_bytes); }
                return m_texture;
            }
        }

        public void Dispose()
        {
            if (!m_done) m_cts.Cancel();
        }

        /// <summary>Blocks until the request is done (for tests and tools).</summary>
        public bool WaitUntilDone(int timeoutMs = 30000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!m_done && DateTime.UtcNow < end) Thread.Sleep(2);
            return m_done;
        }

        // ---- URL escaping as Unity's WWW (space → '+', %XX upper-case hex, UTF-8) ----
        public static string EscapeURL(string s) { return EscapeURL(s, Encoding.UTF8); }

        public static string EscapeURL(string s, Encoding e)
        {
            if (s == null) return null;
            if (s.Length == 0) return "";
            var sb = new StringBuilder();
            foreach (var b in e.GetBytes(s))
            {
                char c = (char)b;
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.' || c == '*') sb.Append(c);
                else if (c == ' ') sb.Append('+');
                else sb.Append('%').Append(b.ToString("X2"));
            }
            return sb.ToString();
        }

        public static string UnEscapeURL(string s) { return UnEscapeURL(s, Encoding.UTF8); }

        public static string UnEscapeURL(string s, Encoding e)
        {
            if (s == null) return null;
            var bytes = new List<byte>();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '+') bytes.Add((byte)' ');
                else if (c == '%' && i + 2 < s.Length && IsHex(s[i + 1]) && IsHex(s[i + 2]))
                {
                    bytes.Add(Convert.ToByte(s.Substring(i + 1, 2), 16));
                    i += 2;
                }
                else bytes.AddRange(e.GetBytes(c.ToString()));
            }
            return e.GetString(bytes.ToArray());
        }

        static bool IsHex(char c) { return (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F'); }
    }

    /// <summary>Form fields; url-encoded, or multipart/form-data once binary data is added.</summary>
    public partial class WWWForm
    {
        readonly List<(string name, byte[] data, string fileName, string mime)> m_fields = new List<(string, byte[], string, string)>();
        bool m_multipart;
        readonly string m_boundary = "----UnityStandIn" + Guid.NewGuid().ToString("N").Substring(0, 16);

        public void AddField(string fieldName, string value) { AddField(fieldName, value, Encoding.UTF8); }
        public void AddField(string fieldName, string value, Encoding e) { m_fields.Add((fieldName, e.GetBytes(value ?? ""), null, null)); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            m_multipart = true;
            m_fields.Add((fieldName, contents ?? new byte[0], fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
        }

        public Dictionary<string, string> headers
        {
            get
            {
                return new Dictionary<string, string>
                {
                    { "Content-Type", m_multipart ? "multipart/form-data; boundary=\"" + m_boundary + "\"" : "application/x-www-form-urlencoded" }
                };
            }
        }

        public byte[] data
        {
            get
            {
                var ms = new MemoryStream();
                if (!m_multipart)
                {
                    var s = string.Join("&", m_fields.Select(f => WWW.EscapeURL(f.name) + "=" + WWW.EscapeURL(Encoding.UTF8.GetString(f.data))));
                    return Encoding.UTF8.GetBytes(s);
                }
                foreach (var f in m_fields)
                {
                    var head = "--" + m_boundary + "\r\nContent-Disposition: form-data; name=\"" + f.name + "\""
                        + (f.fileName != null ? "; filename=\"" + f.fileName + "\"\r\nContent-Type: " + f.mime : "\r\nContent-Type: text/plain; charset=\"utf-8\"")
                        + "\r\n\r\n";
                    var hb = Encoding.UTF8.GetBytes(head);
                    ms.Write(hb, 0, hb.Length);
                    ms.Write(f.data, 0, f.data.Length);
                    ms.Write(new byte[] { 13, 10 }, 0, 2);
                }
                var end = Encoding.UTF8.GetBytes("--" + m_boundary + "--\r\n");
                ms.Write(end, 0, end.Length);
                return ms.ToArray();
            }
        }
    }
}
