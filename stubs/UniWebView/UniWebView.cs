// Stand-in for UniWebView 2, headless: loads its pages over HTTP and draws nothing; a navigation to an added url scheme becomes a message, as on the device.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using UnityEngine;

public class UniWebView : MonoBehaviour
{
    public delegate void LoadCompleteDelegate(UniWebView webView, bool success, string errorMessage);
    public delegate void ReceivedMessageDelegate(UniWebView webView, UniWebViewMessage message);
    public delegate void EvalJavaScriptFinishedDelegate(UniWebView webView, string result);
    public delegate bool WebViewShouldCloseDelegate(UniWebView webView);
    public delegate UniWebViewEdgeInsets InsetsForScreenOreitationDelegate(UniWebView webView, UniWebViewOrientation orientation);

    public event LoadCompleteDelegate OnLoadComplete;
    public event ReceivedMessageDelegate OnReceivedMessage;
    public event EvalJavaScriptFinishedDelegate OnEvalJavaScriptFinished;
    /// <summary>
    /// Never raised in this stub, since nothing can close the view; UniWebView raises it when the
    /// user asks to close the view.
    /// </summary>
    public event WebViewShouldCloseDelegate OnWebViewShouldClose;
    public event InsetsForScreenOreitationDelegate InsetsForScreenOreitation;

    public string url;
    public bool loadOnStart;
    public bool autoShowWhenLoadComplete;

    private const int MaxRedirects = 10;
    private static readonly HttpClient client = CreateClient();
    private static string userAgent;

    private readonly HashSet<string> schemes = new HashSet<string>();
    private readonly ConcurrentQueue<Action> mainThreadQueue = new ConcurrentQueue<Action>();
    private int loadSerial;

    /// <summary>
    /// Only stored here; UniWebView passes it to the native view to allow pinch zoom, and nothing
    /// in this stub reads it.
    /// </summary>
    public bool zoomEnable { get; set; }

    /// <summary>
    /// Only stored here; on Android, UniWebView uses it to let the device's back button go back in
    /// the view.
    /// </summary>
    public bool backButtonEnable { get; set; }

    public string currentUrl { get; private set; }

    public string pageTitle { get; private set; }

    public string pageHtml { get; private set; }

    public bool isShown { get; private set; }

    public UniWebViewEdgeInsets insets { get; private set; }

    public static void SetUserAgent(string value)
    {
        userAgent = value;
    }

    public void Load()
    {
        Navigate(url);
    }

    public void Load(string aUrl)
    {
        Navigate(aUrl);
    }

    /// <summary>
    /// A navigation, as when the user taps a link in the page: a url whose scheme was added with
    /// AddUrlScheme comes back as OnReceivedMessage, any other is loaded (relative to the page).
    /// </summary>
    public void Navigate(string link)
    {
        if (string.IsNullOrEmpty(link))
        {
            return;
        }

        if (IsAddedScheme(link, schemes))
        {
            string raw = link;
            mainThreadQueue.Enqueue(() => RaiseMessage(raw));
            return;
        }

        Uri target = null;
        Uri page;
        if (HasScheme(link))
        {
            Uri.TryCreate(link, UriKind.Absolute, out target);
        }
        else if (currentUrl != null && Uri.TryCreate(currentUrl, UriKind.Absolute, out page))
        {
            Uri.TryCreate(page, link, out target);
        }

        int serial = ++loadSerial;
        if (target == null)
        {
            string error = "Invalid url: " + link;
            mainThreadQueue.Enqueue(() => FinishLoad(serial, new PageResult { error = error }));
            return;
        }

        HashSet<string> schemesNow = new HashSet<string>(schemes);
        string agent = userAgent;
        Task.Run(async () =>
        {
            PageResult result = await Fetch(target, schemesNow, agent);
            mainThreadQueue.Enqueue(() => FinishLoad(serial, result));
        });
    }

    public void Show()
    {
        isShown = true;
        InsetsForScreenOreitationDelegate handler = InsetsForScreenOreitation;
        if (handler != null)
        {
            UniWebViewOrientation orientation = Screen.width > Screen.height ? UniWebViewOrientation.LandScape : UniWebViewOrientation.Portrait;
            insets = handler(this, orientation);
        }
    }

    public void Hide()
    {
        isShown = false;
    }

    public void AddUrlScheme(string scheme)
    {
        if (!string.IsNullOrEmpty(scheme))
        {
            schemes.Add(scheme.ToLowerInvariant());
        }
    }

    public void RemoveUrlScheme(string scheme)
    {
        if (!string.IsNullOrEmpty(scheme))
        {
            schemes.Remove(scheme.ToLowerInvariant());
        }
    }

    /// <summary>
    /// Does nothing here, unlike UniWebView, which clears the web view's cache.
    /// </summary>
    public void CleanCache()
    {
    }

    /// <summary>
    /// The script is never run: on the next Update, OnEvalJavaScriptFinished always gets an empty
    /// string, where UniWebView passes the script's result.
    /// </summary>
    public void EvaluatingJavaScript(string javaScript)
    {
        mainThreadQueue.Enqueue(() =>
        {
            EvalJavaScriptFinishedDelegate handler = OnEvalJavaScriptFinished;
            if (handler != null)
            {
                handler(this, string.Empty);
            }
        });
    }

    private void Start()
    {
        if (loadOnStart)
        {
            Load();
        }
    }

    private void Update()
    {
        Action action;
        while (mainThreadQueue.TryDequeue(out action))
        {
            action();
        }
    }

    private void OnDestroy()
    {
        loadSerial++;
    }

    private void RaiseMessage(string raw)
    {
        ReceivedMessageDelegate handler = OnReceivedMessage;
        if (handler != null)
        {
            handler(this, new UniWebViewMessage(raw));
        }
    }

    private void FinishLoad(int serial, PageResult result)
    {
        if (serial != loadSerial)
        {
            return;
        }

        if (result.message != null)
        {
            RaiseMessage(result.message);
            return;
        }

        if (result.error == null)
        {
            currentUrl = result.url;
            pageHtml = result.html;
            pageTitle = ExtractTitle(result.html);
        }

        LoadCompleteDelegate handler = OnLoadComplete;
        if (handler != null)
        {
            handler(this, result.error == null, result.error);
        }

        if (result.error == null && autoShowWhenLoadComplete)
        {
            Show();
        }
    }

    private static async Task<PageResult> Fetch(Uri target, HashSet<string> schemesNow, string agent)
    {
        try
        {
            Uri uri = target;
            for (int i = 0; i <= MaxRedirects; i++)
            {
                using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, uri))
                {
                    if (!string.IsNullOrEmpty(agent))
                    {
                        request.Headers.TryAddWithoutValidation("User-Agent", agent);
                    }

                    using (HttpResponseMessage response = await client.SendAsync(request).ConfigureAwait(false))
                    {
                        int code = (int)response.StatusCode;
                        Uri location = response.Headers.Location;
                        if (code >= 300 && code < 400 && location != null)
                        {
                            if (IsAddedScheme(location.OriginalString, schemesNow))
                            {
                                return new PageResult { message = location.OriginalString };
                            }
                            uri = HasScheme(location.OriginalString) ? location : new Uri(uri, location.OriginalString);
                            continue;
                        }

                        string html = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        return new PageResult { url = uri.AbsoluteUri, html = html };
                    }
                }
            }
            return new PageResult { error = "Too many redirects: " + target.AbsoluteUri };
        }
        catch (Exception e)
        {
            return new PageResult { error = e.Message };
        }
    }

    private static bool HasScheme(string link)
    {
        return Regex.IsMatch(link, @"^[A-Za-z][A-Za-z0-9+.\-]*:");
    }

    private static bool IsAddedScheme(string link, HashSet<string> schemesNow)
    {
        int end = link.IndexOf("://", StringComparison.Ordinal);
        return end > 0 && schemesNow.Contains(link.Substring(0, end).ToLowerInvariant());
    }

    private static string ExtractTitle(string html)
    {
        if (html == null)
        {
            return null;
        }

        Match m = Regex.Match(html, @"<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        if (!m.Success)
        {
            return null;
        }
        return Regex.Replace(WebUtility.HtmlDecode(m.Groups[1].Value), @"\s+", " ").Trim();
    }

    private static HttpClient CreateClient()
    {
        HttpClientHandler handler = new HttpClientHandler();
        handler.AllowAutoRedirect = false;
        handler.UseCookies = true;
        handler.CookieContainer = new CookieContainer();
        HttpClient c = new HttpClient(handler);
        c.Timeout = TimeSpan.FromSeconds(30);
        return c;
    }

    private class PageResult
    {
        public string url;
        public string html;
        public string error;
        public string message;
    }
}
