/*
 * Shows a prompt asking the user to let the app find friends through their contacts, then either
 * moves on to contact invites or just closes. The launching intent carries only a string key, and
 * OnCreate uses it to fetch the IInviteFriends view model from ApplicationUtilities. Tapping
 * Invite checks the read-contacts permission and either calls SendToInviteContacts at once or
 * requests the permission, and the permission callback leads to the same method.
 * SendToInviteContacts tells the view model the user accepted, opens the invite-contacts screen
 * and closes this prompt. The privacy-policy line is a spannable text whose click span opens the
 * privacy screen.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Content.PM;
using chat.Droid.App.Common;
using chat.Droid.App.Common.SharedScreens;
using chat.Droid.Framework;
using CalraRen.Chat.UI.Popups;
using Android.Support.V4.Content;
using chat.Droid.App.Common.Extensions;
using CalraRen.Chat;
using Android.Content;
using static chat.Droid.Framework.ApplicationUtilities;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace chat.Droid.App.InvitePrompt {
    [Activity(Label = "InvitePromptActivity")]
    public class InvitePromptActivity : Activity
    {
        /// <summary>
        /// Name of the intent extra whose value is a lookup key for the view model, not the view
        /// model itself.
        /// </summary>
        public const string InviteFriendsVmKey = "InviteFriendsVm";
        IInviteFriends inviteFriendsVm;

        /// <summary>
        /// Passed to RequestPermissions and matched in OnRequestPermissionsResult to tell this
        /// request apart from others.
        /// </summary>
        const int ReadContactsRequestCode = 1000;
        View llBackground;

        TextView tvInfo;
        TextView tvPrivacyPolicy;
        TextView tvInvite;
        TextView tvRemind;

        /// <summary>
        /// Static initializers run once when the type is first used, so both strings keep the
        /// translation that was current at that moment.
        /// </summary>
        private static string verbiageString = TranslationExtensions.Tr("ChatInviteFriendsVerbiage", "DraneNex uses the phone numbers in your contact list to find your friends and coworkers.  This makes it easy for them to find you too.");
        private static string verbiageString2 = TranslationExtensions.Tr("ChatInviteFriendsVerbiage2", "When you invite someone to DraneNex, the invite is initiated and sent by you, not us.  We will not spam your contacts.");

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Window features have to be requested before any content is set, so this comes ahead
            // of base.OnCreate and SetContentView.
            RequestWindowFeature(WindowFeatures.NoTitle);
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.InvitePromptActivity);

            var key = Intent.GetStringExtra(InviteFriendsVmKey);
            // The view model fetched here is the one SendToInviteContacts later notifies through
            // UserAccepted.
            this.inviteFriendsVm = ApplicationUtilities.GetInstance(this).RetrieveObject<IInviteFriends>(key);
            llBackground = FindViewById<View>(Resource.Id.llBackground);

            tvInfo = FindViewById<TextView>(Resource.Id.tvInfo);
            tvPrivacyPolicy = FindViewById<TextView>(Resource.Id.tvPrivacyPolicy);
            tvInvite = FindViewById<TextView>(Resource.Id.tvInvite);
            tvRemind = FindViewById<TextView>(Resource.Id.tvRemind);

            tvInvite.SetTextColor(Color.Black);
            var tvInviteLP = tvInvite.LayoutParameters as LinearLayout.LayoutParams;
            // Both buttons get the same width: the screen width divided by 2.65. On a
            // 1080-pixel-wide screen that is 1080 / 2.65 ≈ 407.5, truncated to 407 pixels.
            tvInviteLP.Width = (int)(Resources.DisplayMetrics.WidthPixels / 2.65);
            // Assigning the params back makes the view lay itself out again with the new width.
            tvInvite.LayoutParameters = tvInviteLP;

            tvRemind.SetTextColor(Color.White);
            var tvRemindLP = tvRemind.LayoutParameters as LinearLayout.LayoutParams;
            tvRemindLP.Width = (int)(Resources.DisplayMetrics.WidthPixels / 2.65);
            tvRemind.LayoutParameters = tvRemindLP;

            // Joins the two paragraphs with a blank line between them.
            tvInfo.Text = verbiageString + "\n\n" + verbiageString2;

            ApplyBlueTheme();

            string text = TranslationExtensions.Tr("ChatSeeOurPP");
            string partToClick = TranslationExtensions.Tr("footer.new_privacy");
            var ss = new SpannableStringBuilder(text);

            var clickPartBuy = new TextClickSpan(()=> {
                ApplicationUtilities.LaunchTermsOrPrivacyActivity(this, (int) TermsPrivacyScreen.PrivacyPolicy, (int) TermsPrivacyScreenAccent.ChatScreen);
                });

            // Searches for the localized link phrase inside the localized sentence, ignoring case
            // under the current culture. For example, with "See our Privacy Policy" and "privacy
            // policy", index is 8 and the spans cover characters 8 to 22.
            int index = text.IndexOf(partToClick, System.StringComparison.CurrentCultureIgnoreCase);
            if (index >= 0)
            {
                //set click span
                ss.SetSpan(clickPartBuy, index, index + partToClick.Length, SpanTypes.ExclusiveExclusive);
                // Only a matched phrase gets the accent color.
                ss.SetSpan(new ForegroundColorSpan(Color.ParseColor("#CF9F24")), index, index + partToClick.Length, SpanTypes.ExclusiveExclusive);
            }
            else
            {
                // When the phrase is not found, for example because the two translations differ,
                // the whole sentence becomes clickable and keeps its normal color.
                ss.SetSpan(clickPartBuy, 0, text.Length, SpanTypes.ExclusiveExclusive);
            }

            tvPrivacyPolicy.SetText(ss, TextView.BufferType.Spannable);
            // LinkMovementMethod lets the text view pass taps on to clickable spans such as
            // clickPartBuy.
            tvPrivacyPolicy.MovementMethod = LinkMovementMethod.Instance;

            tvInvite.Click += (object sender, System.EventArgs args) =>
            {
                // Both sides are cast to int so the check result can be compared with the
                // Permission enum value.
                if ((int)ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.ReadContacts) == (int)Permission.Granted)
                {
                    SendToInviteContacts();
                }
                else
                {
                    // The answer arrives later, asynchronously, in OnRequestPermissionsResult with
                    // ReadContactsRequestCode.
                    RequestPermissions(new string[] { Android.Manifest.Permission.ReadContacts }, ReadContactsRequestCode);
                }
            };

            tvRemind.Click += (object sender, System.EventArgs args) =>
            {
                // Closes the prompt without telling the view model anything.
                Finish();
            };
        }

        void ApplyBlueTheme()
        {
            // The Invite button's fill comes from the current theme's action color, while the page
            // background comes from BlueLoginTheme.
            tvInvite.Background = new ColorDrawable(ThemeHelper.GetColor(ApplicationUtilities.GetInstance(this).CurrentTheme.ActionBackgroundColor));
            ThemeHelper.ApplyBackgroundImage(llBackground, this, ApplicationUtilities.GetInstance(this).BlueLoginTheme);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            // Only this activity's contacts request code is handled here; any other code goes to
            // the base implementation.
            if (requestCode == ReadContactsRequestCode)
            {
                SendToInviteContacts();
            }
            else
            {
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }
        }

        void SendToInviteContacts()
        {
            // The view model is notified first, then the invite screen is launched, and Finish
            // removes this prompt so it is not left underneath.
            inviteFriendsVm.UserAccepted();
            ContactsFragment.LaunchInviteContactsActivity();
            Finish();
        }
    }
}
