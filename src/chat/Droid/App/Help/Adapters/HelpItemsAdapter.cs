/*
 * Feeds the help screen's list from a snapshot of the view model's help items with the Terms entry
 * removed, binding each row's icon, caption and theme tint. Row taps are handled by item type. A
 * tap on the privacy row opens the privacy page. A tap on the support row builds an email intent
 * with the app version in the subject and starts it through the owning fragment, so the fragment's
 * result callback receives the request code. A long press on the support row shows a message
 * dialog and sends the account's log messages when the dialog's observable emits.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.PlatformServices;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using chat.Droid.App.Common;
using chat.Droid.App.Common.Extensions;
using chat.Droid.App.Common.SharedScreens;
using chat.Droid.App.Main;
using chat.Droid.App.UpgradeAccount;
using chat.Droid.Framework;
using CalraRen.Chat;
using CalraRen.Chat.Model;
using CalraRen.Chat.UI.Contacts;
using CalraRen.Chat.Utils;
using Plugin.CurrentActivity;
using chat.Droid.App.Help.Fragments;
using chat.UI.Help;
using ApplicationUtilities=chat.Droid.Framework.ApplicationUtilities;

namespace chat.Droid.App.Help.Adapters
{
    internal class HelpItemsAdapter : BaseAdapter<HelpItem>
    {
        /// <summary>
        /// Owning fragment: its Activity is used for inflating rows and opening pages, and it is
        /// the target of StartActivityForResult so the result comes back to it.
        /// </summary>
        private readonly HelpContentBodyFragment helpContentBodyFragment;
        /// <summary>
        /// Guards the log-sending long press; it is only ever set to true, so after the first long
        /// press on the Support row, later ones do nothing for this adapter's lifetime.
        /// </summary>
        private bool logsAreSending;
        private HelpVM HelpVM { get; }
        /// <summary>
        /// Filtered copy taken once in the constructor; Count, the indexer and GetView read only
        /// this array, so later changes to HelpVM.HelpItems are not shown.
        /// </summary>
        private readonly HelpItem[] helpItems;

        /// <summary>
        /// When there is no theme manager or no current theme, the colours are left untouched, so a
        /// recycled row keeps whatever tint it already had.
        /// </summary>
        private void ApplyTheme(HelpAdapterViewHolder viewHolder)
        {
            var selectedTheme = ChatApp.Instance.ThemeManager?.CurrentTheme;
            if (selectedTheme != null)
            {
                viewHolder.IvHelpIcon.SetColorFilter(Common.Extensions.ThemeHelper.GetColor(selectedTheme.NavigationForegroundColor));
                viewHolder.TvHelpMessage.SetTextColor(Common.Extensions.ThemeHelper.GetColor(selectedTheme.NavigationForegroundColor));
            }
        }

        public HelpItemsAdapter(HelpContentBodyFragment helpContentBodyFragment, HelpVM helpVM)
        {
            this.helpContentBodyFragment = helpContentBodyFragment;
            HelpVM = helpVM;
            // Example: view model items PrivacyPolicy, Terms, Support give a two-element array,
            // and the list shows two rows.
            helpItems = HelpVM.HelpItems.Where(x => x.Type != HelpItemType.Terms).ToArray();

        }

        /// <summary>
        /// Returns the position boxed as a Java object, not the HelpItem; use the indexer to get
        /// the item itself.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            return position;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            HelpAdapterViewHolder viewHolder = null;
            // The type is read before the recycle check; a position outside the filtered array
            // throws here.
            var helpItemType = helpItems[position].Type;

            if (view != null)
            {
                // A Tag that is missing or of another type gives null through `as`, which falls
                // through to inflating a fresh row.
                viewHolder = view.Tag as HelpAdapterViewHolder;
            }

            if (viewHolder == null)
            {
                viewHolder = new HelpAdapterViewHolder();
                // Inflated against the parent for layout params, but not attached, because the
                // ListView adds the returned view itself.
                view = LayoutInflater.From(helpContentBodyFragment.Activity)
                    .Inflate(Resource.Layout.help_item, parent, false);

                // Handlers are attached only when a row is first inflated. They read the item
                // type from the row's holder, which is updated each time the row is bound.
                var holder = viewHolder;
                view.Click += (sender, e) => HandleClicks(holder.ItemType);
                view.LongClick += (sender, e) => HandleLongClicks(holder.ItemType);

                viewHolder.IvHelpIcon = view.FindViewById<ImageView>(Resource.Id.iv_header_icon);
                viewHolder.TvHelpMessage = view.FindViewById<TextView>(Resource.Id.tv_header_body);
                view.Tag = viewHolder;
            }
            // Must be set on every bind, including reused rows, because the click handlers read
            // ItemType from the holder when they fire.
            viewHolder.ItemType = helpItemType;
            SetIcons(helpItemType, viewHolder);
            viewHolder.TvHelpMessage.Text = helpItems[position].Caption;
            ApplyTheme(viewHolder);
            return view;
        }

        /// <summary>
        /// Only PrivacyPolicy and Support set an image; any other type leaves the icon from
        /// whatever row was recycled.
        /// </summary>
        private void SetIcons(HelpItemType helpItemType, HelpAdapterViewHolder helpAdapterViewHolder)
        {
            switch (helpItemType)
            {
                case HelpItemType.PrivacyPolicy:
                    helpAdapterViewHolder.IvHelpIcon.SetImageResource(Resource.Drawable.ic_privacy_policy);
                    break;

                case HelpItemType.Support:
                    helpAdapterViewHolder.IvHelpIcon.SetImageResource(Resource.Drawable.ic_support);
                    break;
            }
        }

        private void HandleClicks(HelpItemType helpItemType)
        {
            switch (helpItemType)
            {
                case HelpItemType.PrivacyPolicy:
                    ApplicationUtilities.LaunchTermsOrPrivacyActivity(helpContentBodyFragment.Activity, ApplicationUtilities.PrivacyPolicyType, 0);
                    break;

                case HelpItemType.Support:
                    // Version values come from the package manager. For example, VersionName "2.3"
                    // and VersionCode 45 give a subject ending "v2.3.45".
                    var packageInfo = ((Context)helpContentBodyFragment.Activity).PackageManager
                        .GetPackageInfo(((Context)helpContentBodyFragment.Activity).PackageName, 0);

                    var emailSupport = new Intent(Intent.ActionSend);
                    emailSupport.SetAction(Intent.ActionSend);
                    emailSupport.PutExtra(Intent.ExtraEmail, new[] {"support@messenger.example"});
                    emailSupport.PutExtra(Intent.ExtraSubject, $@"DraneNex Android v{packageInfo.VersionName}.{packageInfo.VersionCode}");
                    // The message/rfc822 type limits the matching activities to mail handlers.
                    emailSupport.SetType("message/rfc822");
                    try
                    {
                        // Started through the fragment with LaunchedSupport, so
                        // HelpContentBodyFragment.OnActivityResult sees this request code.
                        helpContentBodyFragment.StartActivityForResult(emailSupport, HelpContentBodyFragment.LaunchedSupport);
                    }
                    catch (ActivityNotFoundException)
                    {
                        // If no activity matches and the start throws ActivityNotFoundException, a
                        // chooser wrapping the same intent is started with the same request code.
                        helpContentBodyFragment.StartActivityForResult(Intent.CreateChooser(emailSupport, @"Send email using:"), HelpContentBodyFragment.LaunchedSupport);
                    }
                    break;
            }
        }

        private void HandleLongClicks(HelpItemType helpItemType)
        {
            if (helpItemType == HelpItemType.Support)
            {
                // The flag is set before the dialog appears, so a second long press while the
                // dialog is open is ignored too.
                if (this.logsAreSending) return;
                this.logsAreSending = true;

                // The dialog is shown on the current foreground activity from
                // CrossCurrentActivity, not on the fragment's activity. The logs are sent in the
                // subscription, only when the dialog observable emits.
                DialogHelper
                       .MessageDialog(CrossCurrentActivity.Current.Activity, "Success".Tr("Success"), "ChatSendLogSuccess".Tr(
                           "Debug log has been sent to DraneNex Support"))
                       .Subscribe(_ => { ChatApp.Instance.AccountManager.CurrentAccount.SendLogMessages(); });
            }
        }

        /// <summary>
        /// Falls back to 0 rows if the array is null.
        /// </summary>
        public override int Count => helpItems?.Length ?? 0;

        public override HelpItem this[int position] => helpItems[position];
    }

    /// <summary>
    /// Derives from Java.Lang.Object so it can be stored in View.Tag. It holds the row's views and
    /// the item type that the row's click handlers read.
    /// </summary>
    internal class HelpAdapterViewHolder : Java.Lang.Object
    {
        public ImageView IvHelpIcon { set; get; }
        public TextView TvHelpMessage { get; set; }
        public HelpItemType ItemType { get; set; }
    }
}
