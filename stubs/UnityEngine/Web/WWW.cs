// Stand-in for UnityEngine.WWW (Unity 4 API), headless: the request runs over HttpClient (file:// URLs read the local file) on the thread pool, and isDone turns true when it has ended.
using System;
using System.Collections;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        private const string UrlForbidden = "@&;:<>=?\"'/\\!#%+$,{}|^[]`";
        private const string HexChars = "0123456789ABCDEF";

        private static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseCookies = false });

        private readonly string requestUrl;
        private readonly CancellationTokenSource cancel = new CancellationTokenSource();
        private volatile bool done;
        private float downloadProgress;
        private byte[] data;
        private string failure;
        private Encoding textEncoding;
        private AssetBundle bundle;
        private bool bundleMade;
        private bool disposed;

        public WWW(string url)
        {
            requestUrl = url;
            Start(null, null);
        }

        public WWW(string url, WWWForm form)
        {
            requestUrl = url;
            string contentType = null;
            if (form != null)
            {
                Hashtable headers = form.headers;
                contentType = headers["Content-Type"] as string;
            }
            Start(form != null ? form.data : new byte[0], contentType);
        }

        public string url
        {
            get { return requestUrl; }
        }

        public bool isDone
        {
            get { return done; }
        }

        public float progress
        {
            get { return done ? 1f : Volatile.Read(ref downloadProgress); }
        }

        public string error
        {
            get { return done ? failure : null; }
        }

        public byte[] bytes
        {
            get { return done && data != null ? data : new byte[0]; }
        }

        public string text
        {
            get
            {
                byte[] b = bytes;
                return (textEncoding ?? Encoding.UTF8).GetString(b, 0, b.Length);
            }
        }

        public Texture2D texture
        {
            get
            {
                Texture2D t = new Texture2D(2, 2);
                t.LoadImage(bytes);
                return t;
            }
        }

        /// <summary>
        /// This returns the same readable texture as texture, whereas Unity's textureNonReadable
        /// gives a texture whose pixels cannot be read back from script.
        /// </summary>
        public Texture2D textureNonReadable
        {
            get { return texture; }
        }

        public AssetBundle assetBundle
        {
            get
            {
                if (!bundleMade && done)
                {
                    bundleMade = true;
                    if (failure == null)
                    {
                        bundle = AssetBundle.FromBytes(data);
                        if (bundle == null)
                        {
                            Debug.LogError("The AssetBundle '" + requestUrl + "' can't be loaded because it was not built with the right version or build target.");
                        }
                    }
                }
                return bundle;
            }
        }

        public void LoadImageIntoTexture(Texture2D tex)
        {
            if (tex != null)
            {
                tex.LoadImage(bytes);
            }
        }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            if (!done)
            {
                cancel.Cancel();
            }
        }

        public static string EscapeURL(string s)
        {
            if (s == null)
            {
                return null;
            }
            StringBuilder sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(s))
            {
                if (b == (byte)' ')
                {
                    sb.Append('+');
                }
                else if (b < 32 || b > 126 || UrlForbidden.IndexOf((char)b) >= 0)
                {
                    sb.Append('%').Append(HexChars[b >> 4]).Append(HexChars[b & 15]);
                }
                else
                {
                    sb.Append((char)b);
                }
            }
            return sb.ToString();
        }

        public static string UnEscapeURL(string s)
        {
            if (s == null)
            {
                return null;
            }
            MemoryStream decoded = new MemoryStream();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                int hi, lo;
                if (c == '+')
                {
                    decoded.WriteByte((byte)' ');
                }
                else if (c == '%' && i + 2 < s.Length && (hi = HexValue(s[i + 1])) >= 0 && (lo = HexValue(s[i + 2])) >= 0)
                {
                    decoded.WriteByte((byte)(hi * 16 + lo));
                    i += 2;
                }
                else
                {
                    byte[] raw = Encoding.UTF8.GetBytes(c.ToString());
                    decoded.Write(raw, 0, raw.Length);
                }
            }
            return Encoding.UTF8.GetString(decoded.ToArray());
        }

        private static int HexValue(char c)
        {
            if (c >= '0' && c <= '9')
            {
                return c - '0';
            }
            if (c >= 'a' && c <= 'f')
            {
                return c - 'a' + 10;
            }
            if (c >= 'A' && c <= 'F')
            {
                return c - 'A' + 10;
            }
            return -1;
        }

        private void Start(byte[] postData, string contentType)
        {
            CancellationToken token = cancel.Token;
            Task.Run(async () =>
            {
                try
                {
                    await Fetch(postData, contentType, token).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    failure = Describe(e);
                }
                finally
                {
                    done = true;
                }
            });
        }

        private async Task Fetch(byte[] postData, string contentType, CancellationToken token)
        {
            Uri uri;
            if (requestUrl == null || !Uri.TryCreate(requestUrl, UriKind.Absolute, out uri))
            {
                failure = "Malformed URL";
                return;
            }
            if (uri.IsFile)
            {
                string path = LocalPath(requestUrl);
                if (!File.Exists(path))
                {
                    failure = "Couldn't open file " + path;
                    return;
                }
                data = File.ReadAllBytes(path);
                return;
            }
            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
            {
                failure = "Unsupported protocol";
                return;
            }

            HttpRequestMessage request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, uri);
            if (postData != null)
            {
                ByteArrayContent content = new ByteArrayContent(postData);
                if (contentType != null)
                {
                    content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                }
                request.Content = content;
            }
            using (request)
            using (HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false))
            {
                string charset = response.Content.Headers.ContentType != null ? response.Content.Headers.ContentType.CharSet : null;
                if (!string.IsNullOrEmpty(charset))
                {
                    try
                    {
                        textEncoding = Encoding.GetEncoding(charset.Trim('"'));
                    }
                    catch (ArgumentException)
                    {
                        textEncoding = null;
                    }
                }
                long? length = response.Content.Headers.ContentLength;
                using (Stream body = await response.Content.ReadAsStreamAsync(token).ConfigureAwait(false))
                using (MemoryStream received = new MemoryStream())
                {
                    byte[] buffer = new byte[81920];
                    int read;
                    while ((read = await body.ReadAsync(buffer, 0, buffer.Length, token).ConfigureAwait(false)) > 0)
                    {
                        received.Write(buffer, 0, read);
                        if (length.HasValue && length.Value > 0)
                        {
                            Volatile.Write(ref downloadProgress, Math.Min(1f, (float)received.Length / length.Value));
                        }
                    }
                    data = received.ToArray();
                }
                if (!response.IsSuccessStatusCode)
                {
                    failure = (int)response.StatusCode + " " + (response.ReasonPhrase ?? response.StatusCode.ToString());
                }
            }
        }

        private static string LocalPath(string fileUrl)
        {
            string path = fileUrl.Substring("file://".Length);
            path = Uri.UnescapeDataString(path);
            if (path.Length >= 3 && path[0] == '/' && char.IsLetter(path[1]) && path[2] == ':')
            {
                path = path.Substring(1);
            }
            return path;
        }

        private string Describe(Exception e)
        {
            if (e is OperationCanceledException)
            {
                return cancel.IsCancellationRequested ? "Request aborted" : "Operation timed out";
            }
            for (Exception inner = e; inner != null; inner = inner.InnerException)
            {
                SocketException socket = inner as SocketException;
                if (socket != null)
                {
                    switch (socket.SocketErrorCode)
                    {
                        case SocketError.HostNotFound:
                        case SocketError.NoData:
                        case SocketError.TryAgain:
                            return "Couldn't resolve host '" + new Uri(requestUrl).Host + "'";
                        default:
                            return "couldn't connect to host";
                    }
                }
            }
            return e.Message;
        }
    }
}
