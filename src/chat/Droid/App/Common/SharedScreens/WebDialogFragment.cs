/*
 * Shows a full-screen WebView dialog that runs a single sign-on login or logout page and reports
 * the outcome on `Vm.OnToken`. `NavigateToUrl` records the host of the starting URL and loads it,
 * or holds the URL until the view exists. `SsoWebViewClient` passes page start, finish and error
 * events back to the fragment. After a page finishes on that same host, the fragment runs the
 * JavaScript `token` with itself as the callback, and `OnReceiveValue` turns the JSON result into
 * an `SsoLoginToken`. The shared `eventNo` counter lets delayed checks act only when no newer page
 * event has arrived since they were scheduled. Dismissing the dialog completes the token stream.
 */
using System;
using System.Reactive.Disposables;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using CalraRen.Chat.Logging;
using CalraRen.Chat.Model;
using CalraRen.Chat.UI.Login;
using Newtonsoft.Json.Linq;

namespace chat.Droid.App.Common.SharedScreens
{
    public class WebDialogFragment : DialogFragment, IValueCallback
    {
        /// <summary>
        /// Bundle keys used by `OnSaveInstanceState` and read back in `OnCreate`.
        /// </summary>
        private const string SsoWebviewVmKey = "SsoWebviewVm";
        private const string DoLogoutKey = "DoLogout";
        private const string RequestNewPasswordKey = "RequestNewPassword";

        public SsoTokenVM Vm { get; set; }
        public bool DoLogout { get; set; }
        public bool RequestNewPassword { get; set; }
        /// <summary>
        /// When true, the WebView starts fully transparent behind the progress overlay and is only
        /// shown once navigation has gone quiet (see `IncrementWatch`).
        /// </summary>
        public bool StartInvisible { get; set; }

        private WebView webView;
        private string navigateUrl;
        /// <summary>
        /// Bumped by every page event and every parsed token; a delayed callback compares it to a
        /// snapshot taken when it was scheduled.
        /// </summary>
        private int eventNo;
        
        public override void OnCreate(Bundle savedInstanceState)
        {
            SetStyle(DialogFragment.StyleNoFrame, Resource.Style.IxleTec);
            base.OnCreate(savedInstanceState);
            // The fragment instance is kept across configuration changes, so fields such as
            // `ssoHost` and `eventNo` survive while the view is rebuilt.
            RetainInstance = true;
            if (savedInstanceState != null)
            {
                var key = savedInstanceState.GetString(SsoWebviewVmKey);
                if (!string.IsNullOrEmpty(key))
                {
                    // The view model cannot go into a Bundle, so it is stored in the application's
                    // object store under a key. If the application is not a `DraneNex`, `Vm` is
                    // set to null here.
                    Vm = (Activity.Application as DraneNex)?.RetrieveObject<SsoTokenVM>(key, false);
                }
                DoLogout = savedInstanceState.GetBoolean(DoLogoutKey);
                RequestNewPassword = savedInstanceState.GetBoolean(RequestNewPasswordKey);
            }
        }
        
        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            if (Vm != null)
            {
                // If the application is not a `DraneNex` the key is null, and `OnCreate` then
                // skips the lookup because it checks `IsNullOrEmpty`.
                var key = (Activity.Application as DraneNex)?.SaveObject(Vm);
                outState.PutString(SsoWebviewVmKey, key);
            }
            outState.PutBoolean(DoLogoutKey, DoLogout);
            outState.PutBoolean(RequestNewPasswordKey, RequestNewPassword);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.sso_web_dlg, container, false);
            return view;
        }
        
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            if (Dialog != null)
            {
                Dialog.Window.SetLayout(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            }

            webView = view.FindViewById<WebView>(Resource.Id.webview);
            webView.Settings.JavaScriptEnabled = true;
            webView.SetWebChromeClient(new SsoChromeClient());
            webView.SetWebViewClient(new SsoWebViewClient(this));
            // While hidden, the progress overlay is shown, with `animated` false during logout.
            if (StartInvisible)
            {
                webView.Alpha = 0;
                SetProgress(!DoLogout);
            }
            else
            {
                SetProgress(false);
            }
            // Replays a URL requested before the view existed. It is cleared first so a later view
            // rebuild of the retained fragment does not load it again.
            if (!string.IsNullOrEmpty(navigateUrl))
            {
                var url = navigateUrl;
                navigateUrl = null;
                NavigateToUrl(url);
            }
        }

        public override void OnStart()
        {
            base.OnStart();
        }

        private string ssoHost;

        public void NavigateToUrl(string url)
        {
            if (webView == null)
            {
                navigateUrl = url;
                return;
            }
            // The host is recorded so that `DidFinishNavigation` only asks for the token once the
            // page is back on this same host.
            var ub = new UriBuilder(url);
            this.ssoHost = ub.Host;
            webView.LoadUrl(url);
        }
        
        #region IValueCallback

        /// <summary>
        /// Receives the result of `EvaluateJavascript`, which arrives as a JSON-encoded string. A
        /// JavaScript object parses to a `JObject` and is handled. A value of `null` or a plain
        /// string parses to another token type and is ignored, leaving the dialog open.
        /// </summary>
        public void OnReceiveValue(Java.Lang.Object value)
        {
            if (value == null) { return; }
            if (value is Java.Lang.String str)
            {
                try
                {
                    if (JToken.Parse(str.ToString()) is JObject result)
                    {
                        var response = new SsoLoginToken
                        {
                            Result = result.Value<string>("result"),
                            Message = result.Value<string>("message"),
                        };
                        // Invalidates any pending delayed check, so it cannot reveal the page or
                        // cancel after a token has arrived.
                        IncrementEvent();

                        // Credentials and session fields are copied only on a successful login; a
                        // logout or failure carries just `Result` and `Message`.
                        if (response.Result == "success" && !DoLogout)
                        {
                            response.Email = result.Value<string>("email");
                            response.Password = result.Value<string>("password");
                            response.NewPassword = result.Value<string>("new_password");
                            response.EnterpriseDomain = result.Value<string>("provider_name");
                            response.SessionId = result.Value<string>("session_id");
                        }
                        Vm?.OnToken.OnNext(response);
                        Dismiss();
                    }
                }
                catch (Exception e)
                {
                    // Unparsable JSON is only logged; no token is emitted and the dialog stays
                    // open.
                    Log.Error(e);
                }
            }
        }
        
        #endregion

        private static readonly ILogger Log = new Logger(typeof(WebDialogFragment));

        /// <summary>
        /// The overlay exists only on `LoginActivity`; under any other host activity this does
        /// nothing.
        /// </summary>
        private void SetProgress(bool animated)
        {
            if (Activity is chat.Droid.App.Login.LoginActivity activity)
            {
                activity.ProgressOverlay.Show(animated);
            }
        }

        public override void OnDismiss(IDialogInterface dialog)
        {
            base.OnDismiss(dialog);
            // Subscribers see completion after whichever `OnNext` came from `OnReceiveValue`,
            // `CancelSso` or `DismissWithError`.
            Vm?.OnToken.OnCompleted();
        }

        /// <summary>
        /// A null token signals cancellation to subscribers; the emit and dismiss are posted to the
        /// main looper.
        /// </summary>
        private void CancelSso()
        {
            new Handler(Looper.MainLooper).Post(() => {
                Vm?.OnToken.OnNext(null);
                Dismiss();
            });
        }
        
        internal void DidFinishNavigation()
        {
            var uri = new Java.Net.URL(webView.Url);
            if (ssoHost == uri.Host)
            {
                webView.EvaluateJavascript("token", this);
            }

            // Waits 0.5 s during logout and 0.1 s otherwise before the quiet-period check.
            IncrementWatch(DoLogout ? 0.5f : 0.1f);
        }

        internal void IncrementEvent()
        {
            eventNo++;
        }

        /// <summary>
        /// Debounces page events. For example, page start calls this with 2, so `eventNo` becomes 1
        /// and a 2 s check is scheduled. Page finish calls it with 0.1, so `eventNo` becomes 2 and
        /// a 100 ms check is scheduled. The 100 ms check sees 2 == 2 and reveals the page, or
        /// cancels during logout. The 2 s check later sees 2 != 1 and does nothing. No check is
        /// scheduled once the view is fully visible.
        /// </summary>
        internal void IncrementWatch(float delay)
        {
            eventNo++;
            if (webView.Alpha < 1)
            {
                var currentEventNo = eventNo;
                new Handler(Looper.MainLooper).PostDelayed(() => {
                    if (eventNo == currentEventNo)
                    {
                        if (DoLogout)
                        {
                            CancelSso();
                        }
                        else
                        {
                            webView.Alpha = 1;
                            SetProgress(false);
                        }
                    }
                }, (long)(delay * 1000));
            }
        }

        /// <summary>
        /// Sends an "error" token carrying the given text, then closes the dialog.
        /// </summary>
        internal void DismissWithError(string message)
        {
            var response = new SsoLoginToken
            {
                Result = "error",
                Message = message
            };
            Vm?.OnToken.OnNext(response);
            Dismiss();
        }
    }

    public class SsoChromeClient : WebChromeClient
    {
    }

    public class SsoWebViewClient : WebViewClient
    {
        private readonly WebDialogFragment fragment;

        public SsoWebViewClient(WebDialogFragment fragment)
        {
            this.fragment = fragment;
        }

        public override void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
            // If a started page never finishes, the 2 s check still reveals the page or cancels
            // the logout.
            fragment.IncrementWatch(2);
        }

        public override void OnPageFinished(WebView view, string url)
        {
            fragment.DidFinishNavigation();
        }

        public override void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error)
        {
            // Only failures of the main document abort the flow; errors in subresources such as
            // images are ignored.
            if (request.IsForMainFrame)
            {
                fragment.DismissWithError(error.Description);
            }
        }

        public override void OnReceivedHttpError(WebView view, IWebResourceRequest request, WebResourceResponse errorResponse)
        {
            if (request.IsForMainFrame)
            {
                fragment.DismissWithError($"HTTP error: {errorResponse.StatusCode}");
            }
        }

        public override void OnReceivedSslError(WebView view, SslErrorHandler handler, Android.Net.Http.SslError error)
        {
            // Certificate errors stop the load instead of proceeding.
            handler.Cancel();
        }
    }
}
