// Part of the Android host stand-in: Android.Webkit. A WebView fetches the page it loads (nothing is rendered) and reports to its clients.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Webkit
{
    public interface IValueCallback : IJavaObject
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public interface IWebResourceRequest : IJavaObject
    {
        Android.Net.Uri Url { get; }
        bool IsForMainFrame { get; }
        string Method { get; }
        IDictionary<string, string> RequestHeaders { get; }
    }

    internal sealed class WebResourceRequest : Java.Lang.Object, IWebResourceRequest
    {
        public WebResourceRequest(string url)
        {
            Url = Android.Net.Uri.Parse(url);
        }

        public Android.Net.Uri Url { get; }
        public bool IsForMainFrame => true;
        public string Method => "GET";
        /// <summary>
        /// Always empty here, even when LoadUrl was given extra headers; on Android this holds the
        /// headers the request was actually sent with.
        /// </summary>
        public IDictionary<string, string> RequestHeaders { get; } = new Dictionary<string, string>();
    }

    public enum ClientError
    {
        Unknown = -1,
        HostLookup = -2,
        Connect = -6,
        Timeout = -8,
        BadUrl = -12,
    }

    public class WebResourceError : Java.Lang.Object
    {
        internal WebResourceError(ClientError code, string description)
        {
            ErrorCode = code;
            Description = description;
        }

        public ClientError ErrorCode { get; }

        public string Description { get; }

        public Java.Lang.ICharSequence DescriptionFormatted => new Java.Lang.String(Description);
    }

    public class WebResourceResponse : Java.Lang.Object
    {
        public WebResourceResponse(string mimeType, string encoding, System.IO.Stream data)
        {
            MimeType = mimeType;
            Encoding = encoding;
            Data = data;
        }

        internal WebResourceResponse(int statusCode, string reason)
        {
            StatusCode = statusCode;
            ReasonPhrase = reason;
        }

        public string MimeType { get; }
        public string Encoding { get; }
        public System.IO.Stream Data { get; }
        public int StatusCode { get; }
        public string ReasonPhrase { get; }
    }

    public class SslErrorHandler : Java.Lang.Object
    {
        public bool Proceeded { get; private set; }

        public void Cancel() => Proceeded = false;

        public void Proceed() => Proceeded = true;
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;

        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => ShouldOverrideUrlLoading(view, request.Url.ToString());

        public virtual void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
        }

        public virtual void OnPageFinished(WebView view, string url)
        {
        }

        public virtual void OnPageCommitVisible(WebView view, string url)
        {
        }

        public virtual void OnLoadResource(WebView view, string url)
        {
        }

        public virtual void OnReceivedError(WebView view, [GeneratedEnum] ClientError errorCode, string description, string failingUrl)
        {
        }

        public virtual void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error) => OnReceivedError(view, error.ErrorCode, error.Description, request.Url.ToString());

        public virtual void OnReceivedHttpError(WebView view, IWebResourceRequest request, WebResourceResponse errorResponse)
        {
        }

        public virtual void OnReceivedSslError(WebView view, SslErrorHandler handler, Android.Net.Http.SslError error) => handler.Cancel();

        public virtual void OnScaleChanged(WebView view, float oldScale, float newScale)
        {
        }
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual void OnProgressChanged(WebView view, int newProgress)
        {
        }

        public virtual void OnReceivedTitle(WebView view, string title)
        {
        }
    }

    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
        public bool JavaScriptCanOpenWindowsAutomatically { get; set; }
        public bool DomStorageEnabled { get; set; }
        public bool BuiltInZoomControls { get; set; }
        public bool DisplayZoomControls { get; set; } = true;
        public bool LoadWithOverviewMode { get; set; }
        public bool UseWideViewPort { get; set; }
        public bool MediaPlaybackRequiresUserGesture { get; set; } = true;
        public bool AllowFileAccess { get; set; } = true;
        public bool SaveFormData { get; set; }
        /// <summary>
        /// A fixed string here, and LoadUrl never sends it; on Android the default is the device's
        /// WebView user agent, and a value set here goes out with each request.
        /// </summary>
        public string UserAgentString { get; set; } = "Mozilla/5.0 (Linux; Android 9) StandIn";
        /// <summary>
        /// Starts as Normal (0) here because nothing sets it; on Android a new WebSettings starts
        /// at LOAD_DEFAULT, which is Default (-1) in this enum.
        /// </summary>
        public CacheModes CacheMode { get; set; }
        public PluginState PluginStateValue { get; private set; } = PluginState.Off;
        public bool SupportZoom { get; private set; } = true;
        public bool AppCacheEnabled { get; private set; }

        public void SetPluginState(PluginState state) => PluginStateValue = state;

        public void SetSupportZoom(bool support) => SupportZoom = support;

        public void SetAppCacheEnabled(bool flag) => AppCacheEnabled = flag;

        public enum PluginState
        {
            On = 0,
            OnDemand = 1,
            Off = 2,
        }
    }

    public enum CacheModes
    {
        Default = -1,
        Normal = 0,
        CacheElseNetwork = 1,
        NoCache = 2,
        CacheOnly = 3,
    }

    /// <summary>
    /// A web view: LoadUrl fetches the page (http/https/file) on a worker thread and reports OnPageStarted,
    /// OnPageFinished or OnReceivedError to its client on the UI thread. Pages are not rendered and run no script.
    /// </summary>
    public class WebView : AbsoluteLayout
    {
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private const string AssetPrefix = "file:///android_asset/";
        private WebViewClient client = new WebViewClient();
        private WebChromeClient chromeClient = new WebChromeClient();
        private readonly List<string> history = new List<string>();
        private int loadGeneration;

        public WebView(Context context) : base(context) { }
        public WebView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public WebView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected WebView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public WebSettings Settings { get; } = new WebSettings();

        public string Url { get; private set; }

        public string OriginalUrl { get; private set; }

        public string Title { get; private set; }

        public int Progress { get; private set; }

        /// <summary>The body of the last page loaded (host listings and tests).</summary>
        public string Content { get; private set; }

        private string contentType;

        /// <summary>The text a reader sees on the page (no markup, scripts or styles); null for a picture or no page.</summary>
        internal string PageText
        {
            get
            {
                if (Content == null || !(contentType ?? "text/html").StartsWith("text/"))
                {
                    return null;
                }
                var options = System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline;
                var text = System.Text.RegularExpressions.Regex.Replace(Content, "<(script|style|head)[^>]*>.*?</\\1>|<[^>]*>", " ", options);
                return System.Text.RegularExpressions.Regex.Replace(System.Net.WebUtility.HtmlDecode(text), "\\s+", " ").Trim();
            }
        }

        public float Scale { get; private set; } = 1f;

        public bool CanGoBack() => history.Count > 1;

        public void GoBack()
        {
            if (history.Count > 1)
            {
                history.RemoveAt(history.Count - 1);
                LoadUrl(history[history.Count - 1]);
                history.RemoveAt(history.Count - 1);
            }
        }

        public void SetWebViewClient(WebViewClient client) => this.client = client ?? new WebViewClient();

        public void SetWebChromeClient(WebChromeClient client) => chromeClient = client ?? new WebChromeClient();

        /// <summary>
        /// Zero gives a Scale of 0 here; on Android an initial scale of 0 means the default scale
        /// is used.
        /// </summary>
        public void SetInitialScale(int scaleInPercent) => Scale = scaleInPercent / 100f;

        /// <summary>
        /// Does nothing here; on Android PauseTimers and ResumeTimers pause and resume layout,
        /// parsing and JavaScript timers for every WebView in the process.
        /// </summary>
        public void ResumeTimers()
        {
        }

        public void PauseTimers()
        {
        }

        public void OnResume()
        {
        }

        public void OnPause()
        {
        }

        /// <summary>
        /// Does nothing here; on Android this clears the resource cache, and the disk files as well
        /// when includeDiskFiles is true.
        /// </summary>
        public void ClearCache(bool includeDiskFiles)
        {
        }

        public void ClearHistory() => history.Clear();

        public void ClearFormData()
        {
        }

        public void StopLoading() => loadGeneration++;

        /// <summary>
        /// Only drops a load still in flight, so the view keeps working; on Android a destroyed
        /// WebView frees its state and must not be called again.
        /// </summary>
        public void Destroy() => loadGeneration++;

        public void Reload()
        {
            if (Url != null)
            {
                LoadUrl(Url);
            }
        }

        public void LoadUrl(string url) => LoadUrl(url, null);

        public void LoadUrl(string url, IDictionary<string, string> additionalHttpHeaders)
        {
            // A javascript: address runs in the page shown, as a phone does.
            if (url.StartsWith("javascript:", StringComparison.Ordinal))
            {
                EvaluateJavascript(url.Substring("javascript:".Length), null);
                return;
            }
            var generation = ++loadGeneration;
            Url = url;
            OriginalUrl = url;
            history.Add(url);
            Progress = 0;
            client.OnPageStarted(this, url, null);
            Task.Run(async () =>
            {
                string body = null;
                string type = null;
                WebResourceError error = null;
                WebResourceResponse httpError = null;
                try
                {
                    var uri = new Uri(url);
                    if (url.StartsWith(AssetPrefix, StringComparison.Ordinal))
                    {
                        using (var asset = new System.IO.StreamReader(Context.Assets.Open(url.Substring(AssetPrefix.Length))))
                        {
                            body = asset.ReadToEnd();
                        }
                    }
                    else if (uri.IsFile)
                    {
                        body = System.IO.File.ReadAllText(uri.LocalPath);
                        type = MimeTypeMap.Singleton.GetMimeTypeFromExtension(MimeTypeMap.GetFileExtensionFromUrl(url));
                    }
                    else if (uri.Scheme == "http" || uri.Scheme == "https")
                    {
                        using (var request = new HttpRequestMessage(HttpMethod.Get, uri))
                        {
                            if (additionalHttpHeaders != null)
                            {
                                foreach (var h in additionalHttpHeaders)
                                {
                                    request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                                }
                            }
                            using (var response = await Http.SendAsync(request))
                            {
                                type = response.Content.Headers.ContentType?.MediaType;
                                body = await response.Content.ReadAsStringAsync();
                                if (!response.IsSuccessStatusCode)
                                {
                                    httpError = new WebResourceResponse((int)response.StatusCode, response.ReasonPhrase);
                                }
                            }
                        }
                    }
                    else
                    {
                        error = new WebResourceError(ClientError.BadUrl, "net::ERR_UNKNOWN_URL_SCHEME");
                    }
                }
                catch (HttpRequestException e)
                {
                    error = new WebResourceError(ClientError.Connect, "net::ERR_CONNECTION_REFUSED " + e.Message);
                }
                catch (TaskCanceledException)
                {
                    error = new WebResourceError(ClientError.Timeout, "net::ERR_TIMED_OUT");
                }
                catch (Exception e) when (e is UriFormatException || e is System.IO.IOException || e is Java.IO.IOException)
                {
                    error = new WebResourceError(ClientError.BadUrl, e.Message);
                }
                Looper.MainLooper.Post(() => Finish(generation, url, body, type, error, httpError));
            });
        }

        private void Finish(int generation, string url, string body, string type, WebResourceError error, WebResourceResponse httpError)
        {
            if (generation != loadGeneration)
            {
                return;
            }
            var request = new WebResourceRequest(url);
            if (error != null)
            {
                client.OnReceivedError(this, request, error);
            }
            if (httpError != null)
            {
                client.OnReceivedHttpError(this, request, httpError);
            }
            Content = body;
            contentType = type;
            var title = body == null ? null : System.Text.RegularExpressions.Regex.Match(body, "<title>(.*?)</title>", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline).Groups[1].Value;
            if (!string.IsNullOrEmpty(title))
            {
                title = System.Net.WebUtility.HtmlDecode(title);
                Title = title;
                chromeClient.OnReceivedTitle(this, title);
            }
            Progress = 100;
            chromeClient.OnProgressChanged(this, 100);
            client.OnPageCommitVisible(this, url);
            client.OnPageFinished(this, url);
        }

        public void LoadData(string data, string mimeType, string encoding) => LoadDataWithBaseURL(null, data, mimeType, encoding, null);

        /// <summary>Shows the given markup: the page finishes on the UI thread's next turn.</summary>
        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            var generation = ++loadGeneration;
            Url = baseUrl ?? "about:blank";
            history.Add(Url);
            client.OnPageStarted(this, Url, null);
            var url = Url;
            Looper.MainLooper.Post(() => Finish(generation, url, data, mimeType, null, null));
        }

        /// <summary>
        /// Runs the page's inline scripts, then the given script, in Jint (document.getElementById gives an element's
        /// value); the callback gets the result as JSON ("null" for undefined or an error) on the UI thread's next
        /// turn, as a phone gives it.
        /// </summary>
        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            var engine = new Jint.Engine();
            // The page's elements that have an id, each with its value attribute.
            var elements = new Dictionary<string, Dictionary<string, string>>();
            foreach (System.Text.RegularExpressions.Match tag in System.Text.RegularExpressions.Regex.Matches(Content ?? "", "<[a-z]+\\b[^>]*\\bid=\"([^\"]*)\"[^>]*>", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            {
                var value = System.Text.RegularExpressions.Regex.Match(tag.Value, "\\bvalue=\"([^\"]*)\"");
                elements[tag.Groups[1].Value] = new Dictionary<string, string> { ["value"] = System.Net.WebUtility.HtmlDecode(value.Groups[1].Value) };
            }
            engine.Execute("var document = { elements: " + System.Text.Json.JsonSerializer.Serialize(elements)
                + ", getElementById: function (id) { return this.elements[id] || null; } };");
            foreach (System.Text.RegularExpressions.Match page in System.Text.RegularExpressions.Regex.Matches(Content ?? "",
                "<script[^>]*>(.*?)</script>", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline))
            {
                engine.Execute(page.Groups[1].Value);
            }
            var json = "null";
            try
            {
                var result = engine.Evaluate("JSON.stringify(" + script + ")");
                json = result.Type == Jint.Runtime.Types.String ? result.ToString() : "null";
            }
            catch (Jint.Runtime.JavaScriptException)
            {
            }
            Looper.MainLooper.Post(() => resultCallback?.OnReceiveValue(new Java.Lang.String(json)));
        }

        /// <summary>
        /// Does nothing here, so page scripts run by EvaluateJavascript cannot see the object; on
        /// Android it is injected into the page's JavaScript under interfaceName.
        /// </summary>
        public void AddJavascriptInterface(Java.Lang.Object obj, string interfaceName)
        {
        }
    }

    public class MimeTypeMap : Java.Lang.Object
    {
        /// <summary>
        /// Only these extensions are known here; any other type gives null, where Android's table
        /// knows many more.
        /// </summary>
        private static readonly Dictionary<string, string> Types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["jpg"] = "image/jpeg", ["jpeg"] = "image/jpeg", ["png"] = "image/png", ["gif"] = "image/gif", ["webp"] = "image/webp",
            ["bmp"] = "image/bmp", ["heic"] = "image/heic", ["mp4"] = "video/mp4", ["3gp"] = "video/3gpp", ["webm"] = "video/webm",
            ["mov"] = "video/quicktime", ["mp3"] = "audio/mpeg", ["m4a"] = "audio/mp4", ["aac"] = "audio/aac", ["wav"] = "audio/x-wav",
            ["ogg"] = "audio/ogg", ["pdf"] = "application/pdf", ["txt"] = "text/plain", ["html"] = "text/html", ["htm"] = "text/html",
            ["json"] = "application/json", ["zip"] = "application/zip", ["doc"] = "application/msword",
            ["docx"] = "application/vnd.openxmlformats-officedocument.wordprocessingml.document", ["xls"] = "application/vnd.ms-excel",
            ["xlsx"] = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", ["csv"] = "text/comma-separated-values",
            ["vcf"] = "text/x-vcard",
        };

        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

        public string GetMimeTypeFromExtension(string extension) => extension != null && Types.TryGetValue(extension, out var t) ? t : null;

        public string GetExtensionFromMimeType(string mimeType)
        {
            foreach (var pair in Types)
            {
                if (pair.Value == mimeType)
                {
                    return pair.Key;
                }
            }
            return null;
        }

        public bool HasExtension(string extension) => extension != null && Types.ContainsKey(extension);

        public static string GetFileExtensionFromUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return "";
            }
            var end = url.IndexOfAny(new[] { '?', '#' });
            var path = end < 0 ? url : url.Substring(0, end);
            var slash = path.LastIndexOf('/');
            var name = slash < 0 ? path : path.Substring(slash + 1);
            var dot = name.LastIndexOf('.');
            return dot < 0 ? "" : name.Substring(dot + 1);
        }
    }

    public class CookieManager : Java.Lang.Object
    {
        public static CookieManager Instance { get; } = new CookieManager();

        /// <summary>
        /// Does nothing here, and no cookies are kept; on Android this removes every cookie.
        /// </summary>
        public void RemoveAllCookie()
        {
        }

        /// <summary>
        /// Does nothing and never calls back here; on Android the callback, if not null, gets a
        /// Boolean telling whether any cookies were removed.
        /// </summary>
        public void RemoveAllCookies(IValueCallback callback)
        {
        }

        /// <summary>
        /// Does nothing here; on Android this writes the cookies held in memory to persistent
        /// storage.
        /// </summary>
        public void Flush()
        {
        }
    }
}

namespace Android.Widget
{
    public class AbsoluteLayout : ViewGroup
    {
        public AbsoluteLayout(Context context) : base(context) { }
        public AbsoluteLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public AbsoluteLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected AbsoluteLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }
}
