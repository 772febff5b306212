/*
 * Shows the login-flow screen where the user sets a security question and answer, with the current
 * master password where the account has one. `OnViewCreated` fills the header with a coloured span
 * from the view model, wires a "learn more" dialog with a tappable link, sets field hints and
 * restores typed text from `Vm`. `SetFields` copies the four text fields back into `Vm`; it runs
 * on state save and from `CommitEdit`, which also raises `IsAFieldEmpty` when a required field is
 * blank.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.Content;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using chat.Droid.App.Login;
using chat.Droid.Framework;
using CalraRen.Chat;
using CalraRen.Chat.UI.Login;
using Plugin.CurrentActivity;

namespace chat.Droid.App.Common.SharedScreens
{
    internal class SecurityQAFragment : LoginFragment<ILoginChooseSecurityQuestion>
    {
        /// <summary>
        /// Only `CommitEdit` writes this flag, and it only ever sets it to true.
        /// </summary>
        public bool IsAFieldEmpty = false;

        private EditText etCreateSecurityQuestion;
        private EditText etSecurityAnswer;
        private EditText etConfirmSecurityAnswer;
        private EditText etCurrentMasterPassword;

        /// <summary>
        /// Looked up again through the current-activity plugin on every access.
        /// </summary>
        private Activity curActivity => CrossCurrentActivity.Current.Activity;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_rapidstart_security, container, false);
            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // The header and learn-more helpers live on `SecurityQuestionVM`; the cast throws if
            // `Vm` is any other type.
            SecurityQuestionVM securityQA = (SecurityQuestionVM)Vm;

            // With no account or an SSO account there is no master password. The field gets fixed
            // text so the emptiness check in `CommitEdit` passes, and its layout is hidden;
            // `SetFields` will still copy that text into `Vm`.
            if (ChatApp.Instance.AccountManager.CurrentAccount == null || ChatApp.Instance.AccountManager.CurrentAccount.IsSsoUser)
            {
                view.FindViewById<EditText>(Resource.Id.etCurrentPassword).Text = "dummy_change";
                view.FindViewById(Resource.Id.ilCurrentMasterPassword).Visibility = ViewStates.Gone;
            }

            // `Mutate` gives this drawable its own state, so the colour filter does not tint other
            // uses of the same resource.
            Drawable drawable = ContextCompat.GetDrawable(curActivity, Resource.Drawable.ic_clear).Mutate();
            drawable.SetColorFilter(Color.Black, PorterDuff.Mode.SrcAtop);
            var ivClose = view.FindViewById<ImageView>(Resource.Id.ivClose);
            ivClose.SetImageDrawable(drawable);
            // Inside the login flow, closing goes through the login view model's back step;
            // elsewhere it acts as a system back press.
            ivClose.Click += delegate
            {
                if (curActivity is LoginActivity loginActivity)
                {
                    loginActivity.LoginVM.Back();
                }
                else 
                {
                    curActivity.OnBackPressed();
                }
            };

            // One span instance colours both the header range and the learn-more range.
            ForegroundColorSpan fcs = new ForegroundColorSpan(Color.ParseColor("#CF9F24"));
            
            etCurrentMasterPassword = view.FindViewById<EditText>(Resource.Id.etCurrentPassword);
            etCreateSecurityQuestion = view.FindViewById<EditText>(Resource.Id.etCreateSecurityQuestion);
            etSecurityAnswer= view.FindViewById<EditText>(Resource.Id.etSecurityAnswer);
            etConfirmSecurityAnswer = view.FindViewById<EditText>(Resource.Id.etConfirmSecurityAnswer);
            var tvHeader = view.FindViewById<TextView>(Resource.Id.tvHeaderTitle);
            tvHeader.Text = "rapidstart_sec_title".Tr();
         
            var tvHeaderContent = view.FindViewById<TextView>(Resource.Id.tvHeaderContent);
            // The helper returns the text plus a range; the span covers StartIndex up to, but not
            // including, EndIndex. For example, 10 and 20 colour characters 10 through 19.
            var headerCwi = securityQA.SecurityHeaderPlusColorIndices();
            var ssHtC = new SpannableStringBuilder(headerCwi.Content);
            ssHtC.SetSpan(fcs, headerCwi.StartIndex, headerCwi.EndIndex, SpanTypes.InclusiveExclusive);
            tvHeaderContent.SetText(ssHtC, TextView.BufferType.Spannable);

            tvHeaderContent.Click += (sender, args) =>
            {
                // The dialog view and its spans are rebuilt on each tap of the header.
                var learnMoreCwi = securityQA.LearnMoreContentPlusColorIndices();
                var inflater = LayoutInflater.From(Activity);
                var alertView = inflater.Inflate(Resource.Layout.view_webview_dialog, null);
                var tvLearnMore = alertView.FindViewById<TextView>(Resource.Id.tvLearnMore);
                var ss = new SpannableStringBuilder(learnMoreCwi.Content);
                var tcs = new TextClickSpan(() =>
                {
                    // The URL runs from StartIndex to the end of the content, not to EndIndex. For
                    // example, with 50 characters and StartIndex 30, characters 30 to 49 are
                    // opened.
                    var url = learnMoreCwi.Content.Substring(learnMoreCwi.StartIndex);
                    var i = new Intent(Intent.ActionView);
                    i.SetData(Android.Net.Uri.Parse(url));
                    curActivity.StartActivity(i);
                });
                ss.SetSpan(tcs, learnMoreCwi.StartIndex, learnMoreCwi.EndIndex, SpanTypes.InclusiveExclusive);
                ss.SetSpan(fcs, learnMoreCwi.StartIndex, learnMoreCwi.EndIndex, SpanTypes.InclusiveExclusive);
                tvLearnMore.SetText(ss, TextView.BufferType.Spannable);
                // Routes touches to the clickable span; without it the link would not respond.
                tvLearnMore.MovementMethod = LinkMovementMethod.Instance;
                var dlg = DialogHelper.MessageDialog(Activity, "NewSecurityQuestion.label".Tr(), null, "Close".Tr().ToUpper(), Typeface.Default, alertView);
                // Subscribes with no handlers, so the dialog's result is not used.
                dlg.Subscribe();
            };
            view.FindViewById<TextInputLayout>(Resource.Id.ilCurrentMasterPassword).Hint = "expired_master_password_current".Tr("Current Master Password");
            view.FindViewById<TextInputLayout>(Resource.Id.ilNewSecurityQuestion).Hint = "CreateYourQuestion".Tr("Create Your Question");
            view.FindViewById<TextInputLayout>(Resource.Id.ilSecurityAnswerConfirm).Hint ="NewSecurityAnswer.label".Tr();
            view.FindViewById<TextInputLayout>(Resource.Id.ilNewSecurityAnswerConfirm).Hint = "NewSecurityAnswerConfirm.label".Tr();

            // Restores text saved by `SetFields`, for example after the view is rebuilt; empty
            // values leave the layout's current text in place.
            if (Vm != null) 
            {
                if (!string.IsNullOrEmpty(Vm.CurrentMasterPassword)) 
                {
                    etCurrentMasterPassword.Text = Vm.CurrentMasterPassword;
                }
                if (!string.IsNullOrEmpty(Vm.SecurityQuestion))
                {
                    etCreateSecurityQuestion.Text = Vm.SecurityQuestion;
                }
                if (!string.IsNullOrEmpty(Vm.SecurityAnswer))
                {
                    etSecurityAnswer.Text = Vm.SecurityAnswer;
                }
                if (!string.IsNullOrEmpty(Vm.SecurityAnswerConfirm))
                {
                    etConfirmSecurityAnswer.Text = Vm.SecurityAnswerConfirm;
                }
            }
        }
        
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            int itemId = item.ItemId;
            if (itemId == Android.Resource.Id.Home)
            {
                // The toolbar Up button acts as a system back press.
                curActivity.OnBackPressed();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            // Keeps typed text in the view model so `OnViewCreated` can restore it.
            SetFields();
        }

        /// <summary>
        /// Needs a non-null `Vm` and the edit texts found in `OnViewCreated`.
        /// </summary>
        private void SetFields()
        {
            Vm.CurrentMasterPassword = etCurrentMasterPassword.Text;
            Vm.SecurityQuestion = etCreateSecurityQuestion.Text;
            Vm.SecurityAnswer = etSecurityAnswer.Text;
            Vm.SecurityAnswerConfirm = etConfirmSecurityAnswer.Text;
        }

        public override void CommitEdit()
        {
            // The master password is required only while the question field is visible; the
            // question, answer and confirmation are always required. Fields are still copied into
            // `Vm` even when one is empty.
            if ((etCreateSecurityQuestion.Visibility == ViewStates.Visible && string.IsNullOrEmpty(etCurrentMasterPassword.Text)) ||
                string.IsNullOrEmpty(etCreateSecurityQuestion.Text) ||
                string.IsNullOrEmpty(etSecurityAnswer.Text) ||
                string.IsNullOrEmpty(etConfirmSecurityAnswer.Text))
            {
                IsAFieldEmpty = true;
            }

            if (Vm != null)
            {
                SetFields();
            }
        }
    }
}
