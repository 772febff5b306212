/*
 * Runs a web-based single sign-on inside an Android activity. OnCreate sets up a WebView, wipes
 * its cache, history, form data and cookies, loads the view model's start URL and shows a spinning
 * indicator. AuthViewWebClient reports each page start and navigation URI to the view model. On a
 * load error it shows a bundled error page, and it swaps the indicator and web view as pages load.
 * When a finished URL contains the view model's finish marker, the page's token field is read by
 * script. StringCallback turns that callback into a Task whose value goes to TokenLoadedCommand.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Webkit;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Chat.Core.ViewModels;
using System;
using Android.Content;
using System.Net.Http;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using Android.Text;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Runtime;
using Java.Lang;

namespace Chat.Droid.Views
{
    public class AuthSSOView : BaseActivity
    {
        private WebView _authWebView;
        private View _activityIndicator;
        /// <summary>
        /// Read once from the view model in OnCreate and handed to the web client, which also uses
        /// it for the error page.
        /// </summary>
        private string _authStartUrl;
    
        /// <summary>
        /// Base is not called, so the default back handling does not run; back only tries
        /// DisableSSOCommand.
        /// </summary>
        public override void OnBackPressed()
        {
            DisableSSO();
        }


        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Android requires window features to be requested before SetContentView.
            RequestWindowFeature(WindowFeatures.ActionBar);

            SetContentView(Resource.Layout.AuthSSOView);

            ActionBar.SetCustomView(Resource.Layout.CustomActionBar_BackView);
            ActionBar.SetDisplayShowCustomEnabled(true);
            ActionBar.SetDisplayShowTitleEnabled(false);
            ActionBar.SetDisplayHomeAsUpEnabled(false);
            ActionBar.SetDisplayShowHomeEnabled(false);


            ActionBar.CustomView.FindViewById<Button>(Resource.Id.BackButton).Click += OnBackClick;


            _authWebView = FindViewById<WebView>(Resource.Id.AuthView);
            _activityIndicator = FindViewById<View>(Resource.Id.AuthViewActivityIndicator);

            _authStartUrl = TypedViewModel<AuthSSOViewModel>().AuthStartUrl;

            if (_authWebView != null)
            {
                _authWebView.Settings.JavaScriptEnabled = true;
                _authWebView.Settings.DomStorageEnabled = true;
                _authWebView.Settings.LoadWithOverviewMode = true;
                _authWebView.Settings.UseWideViewPort = true;
                _authWebView.Settings.BuiltInZoomControls = true;
                _authWebView.SetWebViewClient(new AuthViewWebClient(this, this.ViewModel, _authStartUrl));
                _authWebView.SetWebChromeClient(new WebChromeClient());

                // Cleared so the sign-in starts without cookies, cached pages or form data left
                // from an earlier session.
                _authWebView.ClearCache(true);
                _authWebView.ClearHistory();
                _authWebView.ClearFormData();

                CookieManager.Instance.RemoveAllCookie();

                _authWebView.LoadUrl(_authStartUrl);
            }

            // Starts with the indicator showing; the web client calls SwitchToWebView when the
            // first page finishes.
            SwitchFromWebView();
        }

        private void OnBackClick (object sender, EventArgs e)
        {
            DisableSSO();
        }

        /// <summary>
        /// Does nothing if the view model is not an AuthSSOViewModel or the command cannot execute.
        /// </summary>
        private void DisableSSO ()
        {
            var viewModel = ViewModel as AuthSSOViewModel;

            if (viewModel != null)
            {
                if (viewModel.DisableSSOCommand.CanExecute())
                {
                    viewModel.DisableSSOCommand.Execute();
                }
            }
        }

        internal void SwitchToWebView()
        {
            _activityIndicator.ClearAnimation();
            _activityIndicator.Visibility = ViewStates.Gone;

            _authWebView.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Also called by the web client when navigation reaches the finish URL, so that page is
        /// hidden behind the indicator.
        /// </summary>
        internal void SwitchFromWebView()
        {
            _activityIndicator.Visibility = ViewStates.Visible;

            var animation = Android.Views.Animations.AnimationUtils.LoadAnimation(this, Resource.Animation.rotation);
            _activityIndicator.StartAnimation(animation);

            _authWebView.Visibility = ViewStates.Gone;
        }
    }

    /// <summary>
    /// One-shot adapter: a second OnReceiveValue would make SetResult throw, since a
    /// TaskCompletionSource completes only once.
    /// </summary>
    public class StringCallback : Java.Lang.Object, IValueCallback
    {
        TaskCompletionSource<string> source = new TaskCompletionSource<string>();
        public Task<string> Task => source.Task;

        public void OnReceiveValue(Java.Lang.Object result)
        {
            source.SetResult(result.ToString());
        }
    }

    public class AuthViewWebClient : WebViewClient
    {
        private readonly AuthSSOView _masterView;
        private readonly IMvxViewModel _viewModel;
        /// <summary>
        /// Makes SwitchToWebView run only for the first finished page this client sees.
        /// </summary>
        private bool _initialLoadCompleted;
        private string _authStartUrl;

        private AuthSSOViewModel ViewModelInstance
        {
            get
            {
                // Throws InvalidCastException if the view model is of another type.
                return (AuthSSOViewModel) _viewModel;
            }
        }

        private string _errorUrl = "file:///android_asset/weberror.html";

        public AuthViewWebClient(AuthSSOView masterView, IMvxViewModel viewModel, string authStartUrl)
        {
            _masterView = masterView;
            _viewModel = viewModel;
            _authStartUrl = authStartUrl;
        }

        public override void OnReceivedSslError(WebView view, SslErrorHandler handler, Android.Net.Http.SslError error)
        {
            Mvx.Trace("AuthView: Page ReceivedSslError");
            // Aborts the load instead of proceeding past the certificate error.
            handler.Cancel();
        }

        public override void OnPageStarted(WebView view, string url, Android.Graphics.Bitmap favicon)
        {
            Mvx.Trace("AuthView: Page Started: {0}", url);

            base.OnPageStarted(view, url, favicon);
            // new Uri throws UriFormatException for a URL that is not absolute.
            ViewModelInstance.StartProcessingCommand.Execute(new Uri(url));
        }

        public override void OnPageFinished(WebView view, string url)
        {
            Mvx.Trace("AuthView: Page Finished: {0}", url);

            if (!_initialLoadCompleted)
            {
                _initialLoadCompleted = true;
                _masterView.SwitchToWebView();
            }

            if (url == _errorUrl)
            {
                // Hands the start URL to the error page's storeUrl script; the URL is placed raw
                // between double quotes.
                view.LoadUrl("javascript:storeUrl(\"" + _authStartUrl + "\")");
            }

            // Matched on the lowercased url, as in ShouldOverrideUrlLoading, so a finish url that
            // hides the web view there also has its token read here.
            if (url.ToLowerInvariant().Contains(ViewModelInstance.AuthFinish))
            {
                var callback = new StringCallback();
                view.EvaluateJavascript("document.getElementById('jwtToken').value", callback);

                // Waits off the UI thread, so TokenLoadedCommand runs on a thread-pool thread.
                Task.Run(async () =>
                {
                    var result = await callback.Task;
                    ViewModelInstance.TokenLoadedCommand.Execute(result);
                });
            }

            base.OnPageFinished(view, url);
        }

        public override bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            Mvx.Trace("AuthView: Page OverrideUrlLoading, URL: {0}", url);

            // Hides the web view as soon as navigation heads for the finish URL, before that page
            // loads.
            if (!string.IsNullOrWhiteSpace(url) && url.ToLowerInvariant().Contains(ViewModelInstance.AuthFinish))
            {
                _masterView.SwitchFromWebView();
            }

            // Returning false lets the WebView load the URL itself.
            bool load = false;
            load = base.ShouldOverrideUrlLoading(view, url);

            if (url == _authStartUrl)
            {
                Mvx.Trace("AuthView: Overriding AppStartUrl");
            }

            try
            {
                Uri result;
                // With RelativeOrAbsolute most strings parse; if parsing fails, nothing is
                // reported to the view model.
                if (Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out result))
                {
                    ViewModelInstance.UriLoadedCommand.Execute(result);
                }
            }
            catch (UriFormatException e)
            {
                // Rethrown with the offending URL in the message, keeping the original as inner
                // exception.
                throw new UriFormatException(
                    string.Format("Couldn't create uri for [{0}] string value",url),e);
            }

            return load;
        }

        public override void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl)
        {
            Mvx.Trace("AuthView: Page Error: {0}", description);

            base.OnReceivedError(view, errorCode, description, failingUrl);

            // Loading the error page next fires OnPageStarted and OnPageFinished for it, and
            // OnPageFinished then runs the storeUrl script.
            ViewModelInstance.NavigationFailedCommand.Execute();
            view.LoadUrl(_errorUrl);
        }
    }
}
