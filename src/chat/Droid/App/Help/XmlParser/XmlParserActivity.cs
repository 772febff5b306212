/*
 * Shows a title and an HTML message passed in intent extras, either loaded into a WebView or
 * flattened to plain text in a scroll view. The UseWebView flag picks the layout, so it is
 * resolved before SetContentView: from saved state on recreation, otherwise from the intent
 * extras. It is saved again in OnSaveInstanceState so the same layout is used after recreation.
 * The background comes from the current theme, or from the login theme when there is none.
 */
using System;
using Android.App;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V7.App;
using Android.Text;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using chat.Droid.App.Common.Extensions;
using chat.Droid.Framework;
using CalraRen.Chat;

namespace chat.Droid.App.Help.XmlParser
{
    [Activity(Label = "XmlParserActivity", Theme = "@style/DraneNexTheme")]
    public class XmlParserActivity : AppCompatActivity
    {
        /// <summary>
        /// Stays false when neither saved state nor extras supply the flag.
        /// </summary>
        private bool useWebView = false;
        public const string UseWebViewKey = "UseWebView";
        private CoordinatorLayout clContainer;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            RequestWindowFeature(WindowFeatures.NoTitle);
            // Saved state wins over the intent, so a recreated activity keeps the mode it was
            // launched with.
            if (savedInstanceState != null)
            {
                useWebView = savedInstanceState.GetBoolean(XmlParserActivity.UseWebViewKey);
            }
            else if (Intent.Extras != null)
            {
                useWebView = Intent.GetBooleanExtra(XmlParserActivity.UseWebViewKey, false);
            }

            if (useWebView)
            {
                SetContentView(Resource.Layout.activity_xmlparser_webview);
            }
            else
            {
                SetContentView(Resource.Layout.activity_xmlparser);
            }

            clContainer = FindViewById<CoordinatorLayout>(Resource.Id.cl_container);
            var theme = ChatApp.Instance.ThemeManager?.CurrentTheme;
            if (theme != null)
            {
                clContainer.ApplyBackgroundImage(this, theme);
            }
            else
            {
                clContainer.ApplyBackgroundImage(this, ApplicationUtilities.GetInstance(this).BlueLoginTheme);
            }

            // The extra keys are themselves string resources, so the caller must put the title and
            // message under those same resource strings.
            var title = Intent.GetStringExtra(this.Resources.GetString(Resource.String.keyTitle));
            this.SetupToolbar(title);
            var message = Intent.GetStringExtra(this.Resources.GetString(Resource.String.keyMessage));
            if (useWebView)
            {
                var wvMessageBody = this.FindViewById<WebView>(Resource.Id.wv_message_body);
                // The chat base URL lets relative references in the HTML resolve. The transparent
                // background lets the themed container show through.
                wvMessageBody.LoadDataWithBaseURL(ChatApp.Instance.EvdavanApp.ChatBaseUrl, message, "text/html", "UTF-8", null);
                wvMessageBody.SetBackgroundColor(Android.Graphics.Color.Transparent);
            }
            else
            {
                var svContent = this.FindViewById<ScrollView>(Resource.Id.sv_content);
                // Legacy-mode HTML parsing followed by ToString drops all spans, so only the plain
                // text is shown.
                var textView = new TextView(this) { Text = Html.FromHtml(message, FromHtmlOptions.ModeLegacy).ToString() };
                svContent.AddView(textView);
                if (theme != null)
                {
                    // Text colour is themed only in text mode and only when a theme exists.
                    svContent.ApplyForegroundColors(Common.Extensions.ThemeHelper.GetColor(theme.NavigationForegroundColor));
                }
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
            }
            // The base handler still runs after OnBackPressed for the Home item.
            return base.OnOptionsItemSelected(item);
        }
        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            // Read back in OnCreate so the same layout is chosen after recreation.
            outState.PutBoolean(XmlParserActivity.UseWebViewKey, useWebView);
        }
    }
}
