/*
 * Holds the views of one contact row and binds either a chat contact or a device contact into
 * them. The constructor looks up the child views, optionally adds an enterprise marker, and can
 * wrap the row in a stealth blur wrapper, which replaces ItemView with the wrapper. The two
 * SetContact overloads differ in what they show: chat contacts get name, status text and online
 * indicator; device contacts get name, an "Invite" label, email and phone, with the indicator
 * hidden. Selection highlighting is applied only when isSelected is true.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using chat.Droid.App.Common.Extensions;
using chat.Droid.App.Common.Helpers;
using chat.Droid.Framework;
using CalraRen.Chat.Logging;
using CalraRen.Chat.Model;
using ViewClickListener = chat.Droid.Framework.ViewClickListener;

namespace chat.Droid.App.Common.Holders
{
    class ContactViewHolder : ListItemHolder
    {
        private static readonly Logger Log = new Logger(typeof(ContactViewHolder));

        internal readonly TextView ContactName;
        internal readonly TextView ContactStatusMessage;
        internal readonly TextView ContactPhone;
        internal readonly TextView ContactEmail;
        internal readonly ImageView ContactAcceptedInvite;
        internal readonly ImageView ContactAvatar;
        internal readonly ImageView IvMore;
        internal readonly ImageView IvEnterprise;
        internal readonly View VDivider;
        internal readonly RelativeLayout Container;
        private readonly Context context;
        internal StealthModeRecyclerViewHolderExtensions StealthModeExt;

        /// <summary>
        /// Child lookups happen before any stealth wrapping, so the fields point into the original
        /// row view.
        /// </summary>
        public ContactViewHolder(Context context, View contactView, bool showEnterprise = false,
            bool setStealth = false) : base(contactView)
        {
            this.context = context;
            ContactName = contactView.FindViewById<TextView>(Resource.Id.item_name);
            ContactPhone = contactView.FindViewById<TextView>(Resource.Id.tv_phone);
            ContactEmail = contactView.FindViewById<TextView>(Resource.Id.tv_email);
            ContactStatusMessage = contactView.FindViewById<TextView>(Resource.Id.status_message);
            ContactAvatar = contactView.FindViewById<ImageView>(Resource.Id.item_avatar);
            ContactAcceptedInvite = contactView.FindViewById<ImageView>(Resource.Id.online_status);
            IvMore = contactView.FindViewById<ImageView>(Resource.Id.iv_more);
            VDivider = contactView.FindViewById(Resource.Id.v_divider);
            Container = contactView.FindViewById<RelativeLayout>(Resource.Id.rl_container);

            if (showEnterprise)
            {
                IvEnterprise =
                    ApplicationUtilities.ShowEnterpriseContacts(context, Container, IvMore);
            }

            // After this, ItemView is the wrapper returned by GetView, with the original row
            // inside it; callers must add ItemView, not contactView, to the list.
            if (setStealth)
            {
                StealthModeExt = new StealthModeRecyclerViewHolderExtensions(contactView);
                ItemView = StealthModeExt.GetView();
            }
        }

        /// <summary>
        /// Shows the overflow icon and routes its taps to the given action.
        /// </summary>
        public void SetClickListener(Action action)
        {
            IvMore.Visibility = ViewStates.Visible;
            IvMore.SetOnClickListener(new ViewClickListener(action));
        }

        public void SetContact(ChatContact contact, bool isSelected)
        {
            // Falls back to Email when DisplayName is null or empty.
            ContactName.Text = !string.IsNullOrEmpty(contact.DisplayName) ? contact.DisplayName : contact.Email;
            ContactStatusMessage.Text = contact.ContactStatusString;
            // Searching ItemView still finds the name and status views when the row is
            // stealth-wrapped, because FindViewById also searches descendants.
            new ContactHelper().VerticalCenterName(ItemView, contact.ContactStatusString);
            // Invisible rather than Gone keeps the indicator's space, so the row's layout does not
            // shift with online state.
            ContactAcceptedInvite.Visibility = contact.IsOnline ? ViewStates.Visible : ViewStates.Invisible;

            ApplicationUtilities.SetAvatar(ContactAvatar, contact);
            // Highlighting is only applied when isSelected is true; nothing here clears it when
            // false.
            if (isSelected)
                ApplicationUtilities.SetupContentItemView(context, Container, "cm", contact.FullName, false,
                    ApplicationUtilities.GetInstance(context).CurrentTheme.ActionBackgroundColor,
                    ApplicationUtilities.SemiTransparentBlackThemeColor, true);
        }

        public void SetContact(NativeContact contact, bool isSelected, bool shouldObscureFields = false)
        {
            // A null contact leaves the row exactly as it was last bound.
            if (contact == null)
                return;

            ContactName.Text = contact.FullName;
            // When fields are obscured, the status line and email row are hidden instead of
            // filled.
            if (shouldObscureFields)
            {
                ContactStatusMessage.Visibility = ViewStates.Gone;
            }
            else
            {
                ContactStatusMessage.Text = "Invite";
            }

            if (!shouldObscureFields)
            {
                SetInfo(ContactEmail, contact.Email);
            }
            else
            {
                ContactEmail.Visibility = ViewStates.Gone;
            }

            // The phone row falls back to Email when Phone is null or empty; with both empty it is
            // hidden.
            SetInfo(ContactPhone, contact.Phone);
            if (string.IsNullOrEmpty(contact.Phone))
            {
                SetInfo(ContactPhone, contact.Email);
            }

            ApplicationUtilities.SetAvatar(ContactAvatar, contact);
            if (isSelected)
                ApplicationUtilities.SetupContentItemView(context, Container, "cm", contact.FullName, false,
                    ApplicationUtilities.GetInstance(context).CurrentTheme.ActionBackgroundColor,
                    ApplicationUtilities.SemiTransparentBlackThemeColor, true);
            // Device contacts have no online state, so the indicator is hidden entirely.
            ContactAcceptedInvite.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Null or empty info hides the view (Gone); otherwise it is shown with the text.
        /// </summary>
        private static void SetInfo(TextView tv, string info)
        {
            if (!string.IsNullOrEmpty(info))
            {
                tv.Visibility = ViewStates.Visible;
                tv.Text = info;
            }
            else
            {
                tv.Visibility = ViewStates.Gone;
            }
        }
    }
}
