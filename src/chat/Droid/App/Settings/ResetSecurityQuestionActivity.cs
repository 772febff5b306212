/*
 * Lets the user replace their security question and answer, with the current master password, by
 * hosting a SecurityQAFragment that shares one SecurityQuestionVM with the activity. The VM is
 * parked in the application object across recreation. OnStart attaches the button and text
 * handlers plus a WhenBackupCreated subscription that closes the activity, and OnStop disposes all
 * of them, so each start-stop pair leaves no handlers behind. Save runs local checks, copies the
 * fields into the VM and calls OnResetSecurityQuestion.
 */
using System;
using System.Reactive.Disposables;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Views;
using Android.Widget;
using chat.Droid.App.Common;
using chat.Droid.App.Common.SharedScreens;
using chat.Droid.Framework;
using CalraRen.Chat;
using CalraRen.Chat.UI.Login;
using CalraRen.Chat.Utils;

namespace chat.Droid.App.Settings
{
    [Activity(Label = "ChangeEmailActivity", WindowSoftInputMode = Android.Views.SoftInput.AdjustResize, Theme = "@style/DraneNexTheme")]
    public class ResetSecurityQuestionActivity : EvdavanBaseActivity
    {
        // Views

        Button btnCancel;
        Button btnSave;
        EditText etSecurityAnswer, etConfirmSecurityAnswer, etCurrentMasterPassword;

        /// <summary>
        /// The fragment container; used as the Snackbar anchor and searched for the question field.
        /// </summary>
        ViewGroup flSecurityQuestionsContent;

        // Controller
        CompositeDisposable disposables;
        /// <summary>
        /// Shared with the fragment; rebuilt from the application object on recreation so entered
        /// values survive.
        /// </summary>
        public SecurityQuestionVM resetSecurityQuestionVM { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if (IsFinishing)
            {
                return;
            }

            RequestWindowFeature(WindowFeatures.NoTitle);

            this.SetContentView(Resource.Layout.fragment_confirm_security_question);

            if (savedInstanceState != null)
            {
                resetSecurityQuestionVM = (Application as DraneNex)?.RetrieveObject<SecurityQuestionVM>(Guid.Parse(savedInstanceState.GetString("resetSecurityQuestionVM")));
            }
            else
            {
                 // First creation builds the VM from the current account's authorization and data
                 // key, plus the standard error and progress observers.
                 resetSecurityQuestionVM = new SecurityQuestionVM(ChatApp.Instance.AccountManager.CurrentAccount.Authorization, ChatApp.Instance.EvdavanApp, 
                    ChatApp.Instance.AccountManager.CurrentAccount.KeyChain.DataKey, DialogHelper.StandardErrorObserver, DialogHelper.StandardProgressObserver, true);
            }

            // Looking up the fragment by tag "main" avoids adding a second copy after recreation,
            // when the fragment manager has already restored it; only a new fragment gets the VM
            // and an argument naming this activity.
            var problemsFrag = (this.SupportFragmentManager.FindFragmentByTag("main") as SecurityQAFragment);
            if (problemsFrag == null)
            {
                problemsFrag = new SecurityQAFragment { Vm = resetSecurityQuestionVM };
                problemsFrag.Arguments = new Bundle();
                problemsFrag.Arguments.PutString(GetString(Resource.String.fragment_tag), (typeof(ResetSecurityQuestionActivity).FullName));
                this.SupportFragmentManager.BeginTransaction().Replace(Resource.Id.flSecurityQuestionsMainView, problemsFrag, "main").Commit();
            }


        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            outState.PutString("resetSecurityQuestionVM", (this.Application as DraneNex)?.StoreObject(this.resetSecurityQuestionVM).ToString());
        }

        protected override void OnStart()
        {
            base.OnStart();
            // A new set is made on each start, since OnStop disposed the previous one and a
            // disposed CompositeDisposable would dispose anything added to it at once.
            this.disposables = new CompositeDisposable();

            // The activity closes only when the VM reports the backup created, not directly after
            // Save.
            this.resetSecurityQuestionVM.WhenBackupCreated
                .Subscribe(_ =>
                {
                    this.Finish();
                })
                .AddToDisposable(this.disposables);

            etCurrentMasterPassword = FindViewById<EditText>(Resource.Id.etCurrentMasterPassword);
            etSecurityAnswer = FindViewById<EditText>(Resource.Id.etSecurityAnswer);
            etConfirmSecurityAnswer = FindViewById<EditText>(Resource.Id.etConfirmSecurityAnswer);
            flSecurityQuestionsContent = FindViewById<ViewGroup>(Resource.Id.flSecurityQuestionsMainView);

            // Both buttons get a minimum width of 37.5% of the screen, e.g. 405 px on a 1080 px
            // wide display.
            var buttonwidth = this.Resources.DisplayMetrics.WidthPixels * 0.375f;
            btnCancel = FindViewById<Button>(Resource.Id.btnCancel);
            btnCancel.SetMinWidth((int)buttonwidth);
            btnCancel.Click += (sender, args) => this.OnBackPressed();
            btnSave = FindViewById<Button>(Resource.Id.btnSave);
            btnSave.SetMinWidth((int)buttonwidth); 
            btnSave.Click += SaveClicked;
            etSecurityAnswer.TextChanged += TextChanged;
            etConfirmSecurityAnswer.TextChanged += TextChanged;
            etCurrentMasterPassword.TextChanged += TextChanged;
            // Save starts disabled; TextChanged re-enables it once the answers match.
            btnSave.Enabled = false;
            // Detaches the handlers on stop so the next OnStart does not attach them a second
            // time.
            Disposable.Create(() =>
            {
                btnSave.Click -= SaveClicked;
                etSecurityAnswer.TextChanged -= TextChanged;
                etConfirmSecurityAnswer.TextChanged -= TextChanged;
                etCurrentMasterPassword.TextChanged -= TextChanged;
            }).AddToDisposable(this.disposables);
        }

        private void SaveClicked(object sender, EventArgs e)
        {
             SetupControls(flSecurityQuestionsContent, etSecurityAnswer, etConfirmSecurityAnswer, etCurrentMasterPassword);
        }

        /// <summary>
        /// Runs on each keystroke in any of the three fields: updates Save's enabled state, then
        /// copies all three texts into the VM.
        /// </summary>
        private void TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            CheckAnswers(btnSave, etSecurityAnswer, etConfirmSecurityAnswer);
            resetSecurityQuestionVM.CurrentMasterPassword = etCurrentMasterPassword.Text;
            resetSecurityQuestionVM.SecurityAnswer = this.etSecurityAnswer.Text;
            resetSecurityQuestionVM.SecurityAnswerConfirm= etConfirmSecurityAnswer.Text;
        }

        protected override void OnStop()
        {
            base.OnStop();
            this.disposables.Dispose();
        }

        void CheckAnswers(Button bSave, EditText et1, EditText et2)
        {
            // Enabled only for equal, non-empty answers: "x" and "x" enables it, while "x" and "y"
            // or two empty fields do not; the master password is not considered.
            bSave.Enabled = (et1.Text == et2.Text) && !string.IsNullOrEmpty(et1.Text) && !string.IsNullOrEmpty(et2.Text);
        }

        void SetupControls(View mainView, EditText etAnswer, EditText etConfirmAnswer, EditText etCurrentMasterPassword)
        {
            // Shows a message and returns, so nothing is saved.
            if (string.IsNullOrEmpty(etCurrentMasterPassword.Text) || string.IsNullOrEmpty(etConfirmAnswer.Text))
            {
                Snackbar.Make(mainView, "Text cannot be empty", Android.Support.Design.Widget.Snackbar.LengthShort).Show();
                return;
            }

            if (string.IsNullOrEmpty(etAnswer.Text) || string.IsNullOrEmpty(etConfirmAnswer.Text))
            {
                Snackbar.Make(mainView, "Text cannot be empty", Android.Support.Design.Widget.Snackbar.LengthShort).Show();
                return;
            }
            if (etAnswer.Text != etConfirmAnswer.Text)
            {
                Snackbar.Make(mainView, "Answers must match!", Android.Support.Design.Widget.Snackbar.LengthShort).Show();
                return;
            }

            // The question text comes from the fragment's field inside the container, not from the
            // activity's own views.
            var userMessage = mainView.FindViewById<EditText>(Resource.Id.etCreateSecurityQuestion);
            resetSecurityQuestionVM.CurrentMasterPassword = etCurrentMasterPassword.Text;
            resetSecurityQuestionVM.SecurityQuestion = userMessage.Text;
            resetSecurityQuestionVM.SecurityAnswer = etAnswer.Text;
            resetSecurityQuestionVM.SecurityAnswerConfirm = etConfirmAnswer.Text;

            // An empty question stops the save without any message, after the VM has already
            // received the other values.
            if (string.IsNullOrEmpty(resetSecurityQuestionVM.SecurityQuestion))
            {
                return;
            }
            SaveSecurityQuestion();
        }

        /// <summary>
        /// Only starts the reset in the VM; closing follows through the WhenBackupCreated
        /// subscription.
        /// </summary>
        public void SaveSecurityQuestion()
        {
            resetSecurityQuestionVM.OnResetSecurityQuestion();
        }
    }
}
