/*
 * Shows the view model's start address in a WebView. The WebView's clients report page starts,
 * finishes, failures and titles to the view model. The activity listens to the view model's
 * property changes, putting the title in the action bar and switching between a spinner and the
 * page. The spinner only covers loads until the first one finishes. Failures load a bundled error
 * page, which gets the start address through a script call once it finishes. mailto links open the
 * email composer, and PDF links are downloaded in the background, saved and opened through the
 * view model.
 */
using System;
using Android.App;
using Android.OS;
using Android.Webkit;
using Cirrious.CrossCore;
using Chat.Core.Interfaces;
using Chat.Core.Services;
using Android.Graphics;
using Chat.Core.ViewModels;
using Cirrious.CrossCore.WeakSubscription;
using System.ComponentModel;
using Android.Net.Http;
using Android.Views;
using Android.Views.Animations;
using System.Net.Http;
using System.Threading.Tasks;
using System.Linq;
using Cirrious.CrossCore.Platform;


namespace Chat.Droid.Views
{
    [Activity]
    public class InAppWebView : BaseActivity
	{
        private WebView _authWebView;
        private View _activityIndicator;
        private InAppWebViewModel _context;

        private bool _initialLoadCompleted = false;

        private MvxNotifyPropertyChangedEventSubscription _propertyChangedToken;

		protected override void OnCreate(Bundle bundle)
		{
            base.OnCreate(bundle);

            _context = TypedViewModel<InAppWebViewModel> ();

            RequestWindowFeature (WindowFeatures.ActionBar);
            SetContentView (Resource.Layout.WebView);
            ActionBar.NavigationMode = ActionBarNavigationMode.Standard;
            ActionBar.SetTitle (Resource.String.Loading);
            ActionBar.SetDisplayHomeAsUpEnabled(true);   

            _authWebView = FindViewById<WebView>(Resource.Id.auth_web_view); 
            _activityIndicator = FindViewById<View>(Resource.Id.view_activity_indicator);

            // When the layout has no such view, nothing is loaded and no clients are attached.
            if ( _authWebView != null )
            {
                _authWebView.Settings.JavaScriptEnabled = true;
                _authWebView.Settings.LoadWithOverviewMode = true;
                _authWebView.Settings.UseWideViewPort = true;
                _authWebView.Settings.BuiltInZoomControls = true;

                _authWebView.SetWebViewClient(new InAppWebClient(_context, _context.StartAddress));
                _authWebView.SetWebChromeClient(new InAppWebChromeClient(_context));
                _authWebView.LoadUrl(_context.StartAddress);
            }

            if (this._propertyChangedToken == null)
            {
                // The token is held in a field because a weak subscription ends once its token is
                // collected; the null check subscribes only once.
                this._propertyChangedToken = _context.WeakSubscribe(HandlePropertyChanged);
            }
        }

        private void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName) 
            {
            case "WebTitle":
                if ( this.ActionBar != null )
                {
                    this.ActionBar.Title = this._context.WebTitle;
                }
                break;
            case "PageLoadingIsInProgress":
                if (this._context.PageLoadingIsInProgress)
                {
                    this.SwitchFromWebView();
                }
                else
                {
                    this.SwitchToWebView();
                }
                break;
            }
        }

        void SwitchToWebView()
        {
            // Set on the first finished load, which stops SwitchFromWebView from ever hiding the
            // page again.
            this._initialLoadCompleted = true;

            _activityIndicator.ClearAnimation();
            _activityIndicator.Visibility = ViewStates.Gone;
            _authWebView.Visibility = ViewStates.Visible;

        }

        void SwitchFromWebView()
        {
            // After the first completed load, later loads keep the page visible and show no
            // spinner.
            if ( this._initialLoadCompleted )
            {
                return;
            }

            _activityIndicator.Visibility = ViewStates.Visible;
            Animation anim = AnimationUtils.LoadAnimation(this, Resource.Animation.progress_indeterminate_anim);
            _activityIndicator.StartAnimation(anim);

            _authWebView.Visibility = ViewStates.Gone;
        }
	}

    public class InAppWebChromeClient : WebChromeClient
    {
        public InAppWebChromeClient(InAppWebViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        public override void OnReceivedTitle(WebView view, string title)
        {
            base.OnReceivedTitle(view, title);
            // Passes the page title to the view model, whose WebTitle change the activity puts
            // into the action bar.
            this._viewModel.WebTitle = title;
        }

        private readonly InAppWebViewModel _viewModel;
    }

    public class InAppWebClient : WebViewClient
    {
        public InAppWebClient(InAppWebViewModel viewModel, string startUrl)
        {
            _viewModel = viewModel;
            _startUrl = startUrl;
        }

        public override void OnReceivedSslError(WebView view, SslErrorHandler handler, SslError error)
        {
            Mvx.Trace ("InAppWebClient: Page ReceivedSslError");
            // Pages with certificate errors are always cancelled, never shown.
            handler.Cancel();
        }

        public override void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
            _viewModel.OnStartLoadingPage.Execute(url);
            base.OnPageStarted(view, url, favicon);
        }

        public override void OnPageFinished(WebView view, string url)
        {
            // Finishes for URLs ending in pdf, compared without case (for example report.PDF), do
            // not report that loading stopped.
            if ( url.EndsWith("pdf", StringComparison.OrdinalIgnoreCase ))
                return;
            
            _viewModel.OnStopLoadingPage.Execute();

            if ( url == _errorUrl )
            {
                // Once the bundled error page has loaded, its storeUrl script receives the start
                // address.
                view.LoadUrl("javascript:storeUrl(\""+_startUrl+"\")");
            }

            base.OnPageFinished(view, url);
        }

        public override void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl)
        {
            _viewModel.OnFailedLoadingPage.Execute();

            base.OnReceivedError(view, errorCode, description, failingUrl);

            // The view model hears of the failure first, and then the WebView switches to the
            // bundled error page.
            view.LoadUrl(_errorUrl);
        }

        public override bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            if ( url.StartsWith("mailto:") )
            {
                Android.Net.MailTo mailTo = Android.Net.MailTo.Parse(url);
                // Only the subject and a single recipient from the mailto link are passed on.
                Mvx.Resolve<Core.IComposeEmailService>().ComposeEmail(mailTo.Subject, null, new string[]{mailTo.To}, null);
                view.Reload(); // back to page view state
                return true;
            }

            //Opening a PDF document needs to be handled explicitly, or it will just show a blank screen
            if (url.EndsWith("pdf", StringComparison.OrdinalIgnoreCase))
            {
                // The download runs on a worker thread, and this method still returns false for
                // PDF links, so the WebView also goes on with the URL.
                Task.Run(() =>
                {
                    try
                    {
                        var fileName = url.Split('/').Last();

                        using (var httpClient = HttpClientFactory.Instance.GetHttpClient(null))
                        {
                            // Do the actual request and await the response
                            var httpResponse = httpClient.GetAsync(new Uri(url)).Result;

                            // If the response contains content we want to read it!
                            if (!httpResponse.IsSuccessStatusCode)
                            {
                                MvxTrace.TaggedTrace(MvxTraceLevel.Diagnostic, "[InAppWebView]", "downloading {0}, FAILED", url);
                                // The lambda's true or false becomes the task's result, which
                                // nothing here reads.
                                return false;
                            }

                            var PDFByteContent = httpResponse.Content.ReadAsByteArrayAsync().Result;

                            MvxTrace.TaggedTrace(MvxTraceLevel.Diagnostic, "[InAppWebView]", "downloading {0}, saving", url);

                            Mvx.Resolve<Cirrious.MvvmCross.Plugins.File.IMvxFileStore>().WriteFile(fileName, PDFByteContent);
                        }

                        // OpenFile and NavigateBack run on the worker thread once the file has
                        // been written.
                        _viewModel.OpenFile(fileName);
                        _viewModel.NavigateBack.Execute(null);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        // Post moves the error-page load onto the UI thread, where WebView calls
                        // must run.
                        view.Post(() => view.LoadUrl(_errorUrl));
                        return true;
                    }
                });
            }
            return false;
        }

        private readonly InAppWebViewModel _viewModel;
        private string _startUrl;
        /// <summary>
        /// Bundled asset page loaded on any load error or failed PDF download.
        /// </summary>
        private string _errorUrl = "file:///android_asset/weberror.html";
    }
}
