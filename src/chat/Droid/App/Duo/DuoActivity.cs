/*
 * Shows a screen where the user either asks for a second-factor request by push, text message or
 * call, or types a passcode and submits it. Both view models arrive as keys in the intent extras
 * and are restored in OnCreate. OnCreate then enables the mode buttons, applies theme colors,
 * attaches click handlers and subscribes to WhenSaved, each step using the views found just
 * before. Submitting passes the typed text to ITwoFactor.Save. The screen closes when WhenSaved
 * fires, when the user cancels or goes back, or when the enrollment request returns Canceled.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.Content;
using Android.Views;
using Android.Widget;
using chat.Droid.App.Common;
using chat.Droid.App.Common.Extensions;
using chat.Droid.Framework;
using CalraRen.API.Evdavan;
using CalraRen.Chat.Logging;
using CalraRen.Chat.Model;
using CalraRen.Chat.UI.Dna.TwoFactor;
using CalraRen.Chat.Utils;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace chat.Droid.App.Duo
{
    [Activity(Label = "DuoActivity", Theme = "@style/DraneNexTheme", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class DuoActivity : EvdavanBaseActivity
    {
        /// <summary>
        /// Callers put the SaveObject key of the IDuo2Fa view model under this extra name, and the
        /// key of the ITwoFactor view model under TwoFactorVmKey.
        /// </summary>
        public const string Duo2FaKey = "Duo2FaKey";
        public const string TwoFactorVmKey = "TwoFactorVmKey";

        private readonly CompositeDisposable disposables = new CompositeDisposable();

        private IDuo2Fa duo2Fa;
        private ITwoFactor twoFactorVm;

        private TwoFAModes availableModes;

        private TextView duoPush;
        private TextView duoTextMsg;
        private TextView duoCall;
        private TextView tvRevert;
        private TextView tvNextStep;
        private EditText etPasscode;
        private Button btnCancel;
        private Button btnSubmit;
        private RelativeLayout rlOtpToolbar;
        private bool noAvailableModes;

        /// <summary>
        /// Takes the view models saved under the intent's keys; Duo offers a push, a text message
        /// and a call.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The base class may already have finished the activity; in that case no layout, view
            // or view model is set up.
            if (IsFinishing)
                return;

            SetContentView(Resource.Layout.activity_duo);
            twoFactorVm = ApplicationUtilities.GetInstance(this).RetrieveObject<ITwoFactor>(Intent.GetStringExtra(TwoFactorVmKey));
            duo2Fa = ApplicationUtilities.GetInstance(this).RetrieveObject<IDuo2Fa>(Intent.GetStringExtra(Duo2FaKey));
            // All three flags are set here, so EnableModes enables every mode button and the check
            // in OnStart finds modes available.
            availableModes = TwoFAModes.TwoFA_Duo | TwoFAModes.TwoFA_Generic | TwoFAModes.TwoFA_RSA;

            duoPush = FindViewById<TextView>(Resource.Id.duoPush);
            duoTextMsg = FindViewById<TextView>(Resource.Id.duoTextMsg);
            duoCall = FindViewById<TextView>(Resource.Id.duoCall);
            etPasscode = FindViewById<EditText>(Resource.Id.etPasscode);
            btnCancel = FindViewById<Button>(Resource.Id.btnCancel);
            btnSubmit = FindViewById<Button>(Resource.Id.btnSubmit);
            tvRevert = FindViewById<TextView>(Resource.Id.two_factor_btn_cancel);
            tvNextStep = FindViewById<TextView>(Resource.Id.two_factor_btn_next_step);
            rlOtpToolbar = FindViewById<RelativeLayout>(Resource.Id.two_factor_keyboard_toolbar);

            EnableModes();
            SetStyles();
            SetupControls();
            BuildSubscriptions();
        }

        protected override void OnStart()
        {
            base.OnStart();

            // The flag is read before it is recomputed below, so a value set by one OnStart takes
            // effect on the following start. The activity then finishes behind an empty view with
            // no transition animation.
            if (noAvailableModes)
            {
                SetContentView(new View(this));
                Finish();
                OverridePendingTransition(0, 0);
            }

            noAvailableModes = !availableModes.HasFlag(TwoFAModes.TwoFA_Generic) &&
                                            !availableModes.HasFlag(TwoFAModes.TwoFA_Duo) &&
                                            !availableModes.HasFlag(TwoFAModes.TwoFA_RSA);
        }

        private void EnableModes()
        {
            // Each button's Enabled state follows one flag: push with TwoFA_Duo, text message with
            // TwoFA_Generic and call with TwoFA_RSA.
            duoPush.Enabled = availableModes.HasFlag(TwoFAModes.TwoFA_Duo);
            duoTextMsg.Enabled = availableModes.HasFlag(TwoFAModes.TwoFA_Generic);
            duoCall.Enabled = availableModes.HasFlag(TwoFAModes.TwoFA_RSA);
        }

        private void SetStyles()
        {
            FindViewById<LinearLayout>(Resource.Id.llContainer).ApplyForegroundColors(
                ThemeHelper.GetColor(
                    ApplicationUtilities.GetInstance(this).CurrentTheme.ActionBackgroundColor,
                    0),
                true);

            FindViewById<TextView>(Resource.Id.tvTitle).SetTextColor(ThemeHelper.GetColor(
                ApplicationUtilities.GetInstance(this).CurrentTheme.TextColor, 0));
            FindViewById<TextView>(Resource.Id.duoPush).SetTextColor(ThemeHelper.GetColor(
                ApplicationUtilities.GetInstance(this).CurrentTheme.TextColor, 0));
            FindViewById<TextView>(Resource.Id.duoTextMsg).SetTextColor(ThemeHelper.GetColor(
                ApplicationUtilities.GetInstance(this).CurrentTheme.TextColor, 0));

            FindViewById<TextInputLayout>(Resource.Id.tilEtPasscode).SetHintTextAppearance(Resource.Style.TextInputLayoutHintText);

            etPasscode.SetTextColor(ThemeHelper.GetColor(
                ApplicationUtilities.GetInstance(this).CurrentTheme.TextColor, 0));

            //set cancel btn styling:
            var drawable = ContextCompat.GetDrawable(this, Resource.Drawable.default_button_background_left);
            // SrcAtop paints the theme color only over the drawable's opaque pixels, so the button
            // keeps its shape while taking the action background color.
            drawable.SetColorFilter(ThemeHelper.GetColor(
                ApplicationUtilities.GetInstance(this).CurrentTheme.ActionBackgroundColor,
                0),
            Android.Graphics.PorterDuff.Mode.SrcAtop);

            btnCancel.Background = drawable;

            //set submit btn styling:
            drawable =
            ContextCompat.GetDrawable(this, Resource.Drawable.default_button_background);
            drawable.SetColorFilter(ThemeHelper.GetColor(
                ApplicationUtilities.GetInstance(this).CurrentTheme.ActionBackgroundColor,
                0),
            Android.Graphics.PorterDuff.Mode.SrcAtop);

            btnSubmit.Background = drawable;

            btnSubmit.SetTextColor(ThemeHelper.GetColor(
                ApplicationUtilities.GetInstance(this).CurrentTheme.ActionForegroundColor, 0));
        }

        private void BuildSubscriptions()
        {
            // The submit and next-step handlers call Save, and the activity closes when the view
            // model reports it saved. The subscription is added to the composite so OnDestroy ends
            // it, and Finish is not called after the activity is gone.
            twoFactorVm
               .WhenSaved
               .Subscribe(_ =>
               {
                   Finish();
               })
               .AddToDisposable(disposables);
        }


        private void SetupControls()
        {
            duoPush.Click += (sender, args) =>
            {
                duo2Fa.Send2FA(TwoFAMode.Push);
            };

            duoTextMsg.Click += (sender, args) =>
            {
                duo2Fa.Send2FA(TwoFAMode.TextMessage);
            };

            duoCall.Click += (sender, args) =>
            {
                duo2Fa.Send2FA(TwoFAMode.Call);
            };

            btnCancel.Click += (sender, args) =>
            {
                Finish();
            };

            tvRevert.Click += (sender, args) =>
            {
                Finish();
            };

            // Submit and next step do the same thing: the raw passcode text goes to Save, and this
            // screen waits for WhenSaved before closing.
            btnSubmit.Click += (sender, args) =>
            {
                twoFactorVm.Save(etPasscode.Text);
            };

            tvNextStep.Click += (sender, args) =>
            {
                twoFactorVm.Save(etPasscode.Text);
            };
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Only cancellation of request code EnrollClicked closes this screen; other results are ignored.
            if (resultCode == Result.Canceled && requestCode == AndroidPlatform.EnrollClicked)
            {
                Finish();
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The Home item finishes the activity, and the item is still passed to the base
            // implementation.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
            }

            return base.OnOptionsItemSelected(item);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            disposables.Dispose();
        }

        private void SetOtpToolbarVisibility(bool keyboardShowing)
        {
            // Invisible keeps the toolbar's space in the layout, so hiding it does not shift the
            // views around it.
            rlOtpToolbar.Visibility = keyboardShowing ? ViewStates.Visible : ViewStates.Invisible;
        }
    }
}
