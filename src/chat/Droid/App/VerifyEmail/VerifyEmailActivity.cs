/*
 * Lets the user enter an emailed verification code, or ask for it to be resent, through
 * EmailVerificationVm. The layout is put together in code from a header, a code-entry section and
 * a footer with a verify button. Tapping verify passes the typed code to the view model. Success
 * comes back on the WhenVerified stream: the activity then returns Result.Ok with an
 * "EmailVerified" extra to its caller and finishes. A failed verification leaves the screen open.
 * The subscription is disposed in OnDestroy.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using Android.App;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;
using chat.Droid.App.Common.Extensions;
using chat.Droid.Framework;
using chat.Shared.ViewModels;
using CalraRen.Chat;
using CalraRen.Chat.Utils;

using AColor = Android.Graphics.Color;

namespace chat.Droid.App.VerifyEmail
{
    [Activity(Label = "VerifyEmailActivity", Theme = "@style/DraneNexTheme", WindowSoftInputMode = SoftInput.AdjustResize)]
    public class VerifyEmailActivity : Common.EvdavanBaseActivity
    {
        CompositeDisposable disposables = new CompositeDisposable();

        WeakReference<EmailVerificationVm> emailVerificationVmWR;
        EmailVerificationVm emailVerificationVm;

        TextView tvHeader;
        TextView tvEmail;
        TextView tvResend;
        TextInputLayout tilCode;
        EditText etCode;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            emailVerificationVm = new EmailVerificationVm(ChatApp.Instance.AccountManager);
            emailVerificationVmWR = new WeakReference<EmailVerificationVm>(emailVerificationVm);

            // Subscribed before the views exist. ObserveOn runs the handler on the UI thread
            // captured here, so SetResult and Finish are called from that thread.
            emailVerificationVm.WhenVerified
                .ObserveOn(SynchronizationContext.Current)
                .Subscribe(success =>
                {
                    // A false result is ignored here, so the user stays on the screen to try
                    // again.
                    if (success)
                    {
                        var intent = new Android.Content.Intent();
                        intent.PutExtra("EmailVerified", success);
                        SetResult(Result.Ok, intent);
                        Finish();
                    }
                })
                .AddToDisposable(disposables);

            var containerLayout = new RelativeLayout(this)
            {
                LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
            };

            var headerView = LayoutInflater.Inflate(Resource.Layout.header_resetpassword, null);
            // The header is inflated without a parent, so it has no layout params until AddView
            // supplies RelativeLayout defaults. That is why the cast on the next line only works
            // after adding.
            containerLayout.AddView(headerView);
            (headerView.LayoutParameters as RelativeLayout.LayoutParams).Width = ViewGroup.LayoutParams.MatchParent;

            var containerView = LayoutInflater.Inflate(Resource.Layout.layout_2facode, null);

            if (containerView is ViewGroup vg)
            {
                ThemeHelper.ApplyForegroundColors(vg, ThemeHelper.GetColor(ApplicationUtilities.GetInstance(this).CurrentTheme.TextColor), false);
            }

            containerLayout.AddView(containerView);
            (containerView.LayoutParameters as RelativeLayout.LayoutParams).AddRule(LayoutRules.Below, Resource.Id.appBar);
            (containerView.LayoutParameters as RelativeLayout.LayoutParams).Width = ViewGroup.LayoutParams.MatchParent;


            var footerView = LayoutInflater.Inflate(Resource.Layout.footer_resetpassword, null);
            containerLayout.AddView(footerView);
            (footerView.LayoutParameters as RelativeLayout.LayoutParams).AddRule(LayoutRules.AlignParentBottom);

            SetContentView(containerLayout);

            this.SetupToolbar(emailVerificationVm.Title, showToolbar: true);

            Common.Extensions.ThemeHelper.ApplyBackgroundImage(containerLayout, this, ApplicationUtilities.GetInstance(this).CurrentTheme);

            tvHeader = FindViewById<TextView>(Resource.Id.tvInstructions);
            tvHeader.Text = "enterprise_invited_verification_code".Tr("Please enter the verification code sent to your email:*");

            tvEmail = FindViewById<TextView>(Resource.Id.tvEmail);
            tvEmail.Text = emailVerificationVm.Email;

            tvResend = FindViewById<TextView>(Resource.Id.tvResendCode);
            tvResend.Click += (sender, e) =>
            {
                emailVerificationVm.ResendCode();
            };

            tilCode = FindViewById<TextInputLayout>(Resource.Id.tvCode);
            etCode = FindViewById<EditText>(Resource.Id.etCode);
            tilCode.SetHintTextAppearance(Resource.Style.TextAppearanceMaterialEditTextColoredAction);

            // One action color is used for the field tints, the text highlight and the resend
            // link, so they all match the current theme.
            var color = ThemeHelper.GetColor(ApplicationUtilities.GetInstance(this).CurrentTheme.ActionBackgroundColor);
            var csl = Android.Content.Res.ColorStateList.ValueOf(color);
            tilCode.BackgroundTintList = csl;
            etCode.BackgroundTintList = csl;
            etCode.SetHighlightColor(color);
            tvResend.SetTextColor(color);

            var tvNext = footerView.FindViewById<TextView>(Resource.Id.tvNext);
            tvNext.Text = "verify".Tr();
            tvNext.Click += (sender, e) =>
            {
                // The typed code is copied into the view model just before Verify. The result is
                // not returned here but arrives through WhenVerified.
                emailVerificationVm.VerificationCode = etCode.Text;
                emailVerificationVm.Verify();
            };
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
            }
            return base.OnOptionsItemSelected(item);
        }

        protected override void OnDestroy()
        {
            // Disposing stops the WhenVerified handler, so a late result cannot call SetResult or
            // Finish on a destroyed activity.
            disposables.Dispose();
            base.OnDestroy();
        }
    }
}
