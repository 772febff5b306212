/*
 * Lets the user set a new master password, either from settings or as a forced step when the
 * intent extra CalledByEnforcements is true. In the forced case the current-password field is
 * removed and leaving logs the account out. Each field's TextChanged handler copies its text into
 * a ResetMasterPaswordVM, which holds the values and performs the save; the new-password handler
 * also drives a strength bar. The VM is parked in the application object across recreation, and
 * its progress stream toggles an overlay through a subscription disposed in OnDestroy. OnCreate
 * must build the VM before SetupControls and BuildSubscriptions, which both use it.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Views;
using Android.Widget;
using chat.Droid.App.Common;
using chat.Droid.App.Common.Extensions;
using chat.Droid.App.Common.Views;
using chat.Droid.Framework;
using CalraRen.Chat;
using CalraRen.Chat.Model;
using CalraRen.Chat.Utils;
using Plugin.CurrentActivity;
using AndroidX = Android.Support;
using static Android.App.ActivityOptions;
using Android.Support.Design.Widget;
using chat.UI.Settings;



namespace chat.Droid.App.Settings
{
    [Activity(Label = "ResetMasterPasswordActivity", WindowSoftInputMode = Android.Views.SoftInput.AdjustResize, Theme = "@style/DraneNexTheme")]
    public class ResetMasterPasswordActivity : EvdavanBaseActivity
    {
        /// <summary>
        /// Owns the entered passwords and the save; on recreation it is replaced by the stored
        /// instance, so typed values survive.
        /// </summary>
        private ResetMasterPaswordVM resetMasterPaswordVM;
        private EditText etCurrentMasterPassword;
        private EditText etNewMasterPassword;
        private EditText etConfirmMasterPassword;
        private Android.Support.Design.Widget.TextInputLayout tilCurrentMasterPassword;
        private Android.Support.Design.Widget.TextInputLayout tilNewMasterPassword;
        private Android.Support.Design.Widget.TextInputLayout tilConfirmMasterPassword;
        private TextView tvRevert;
        private TextView tvNextStep;
        private ProgressOverlay progressOverlay;
        /// <summary>
        /// Holds the progress subscription; BuildSubscriptions swaps it for a fresh set and
        /// OnDestroy disposes it.
        /// </summary>
        private CompositeDisposable subscriptions = new CompositeDisposable();
        /// <summary>
        /// True when the starting intent carried CalledByEnforcements; it hides the
        /// current-password field, drops the back arrow, disables Save until both new fields have
        /// text, and makes leaving log out.
        /// </summary>
        private bool calledByEnforcements;
        private void BuildSubscriptions()
        {
            // Disposing the old set before making a new one means a repeated call never leaves two
            // progress subscriptions running.
            subscriptions.Dispose();
            subscriptions = new CompositeDisposable();

            // Loading State
            this.resetMasterPaswordVM.WhenProgress
            .ObserveOn(SynchronizationContext.Current)
            .Subscribe(showProgress =>
            {
                // ObserveOn uses the synchronization context captured when this runs in OnCreate,
                // so the overlay is shown and hidden on the UI thread even if the VM raises
                // progress elsewhere.
                this.progressOverlay.Show(showProgress);
            }).AddToDisposable(this.subscriptions);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // If the activity is already finishing after base setup, no layout, VM or handlers are
            // created.
            if (IsFinishing)
            {
                return;
            }
            RequestWindowFeature(WindowFeatures.NoTitle);

            SetContentView(Resource.Layout.fragment_change_masterpassword);

            calledByEnforcements = Intent.GetBooleanExtra("CalledByEnforcements", false);

            // In enforced mode -1 is passed instead of the back-arrow drawable.
            this.SetupToolbar(TranslationExtensions.Tr("Reset_Master_Password"), calledByEnforcements ? -1 : Resource.Drawable.ic_arrow_back, true);

            var layout = FindViewById<RelativeLayout>(Resource.Id.clMain);
            layout.ApplyBackgroundImage(this, ApplicationUtilities.GetInstance(this).CurrentTheme);
            layout.ApplyForegroundColors(ThemeHelper.GetColor(ApplicationUtilities.GetInstance(this).CurrentTheme.TextColor), false);
            // On recreation the bundle holds only a Guid string; the VM itself is fetched from the
            // application object, where OnSaveInstanceState stored it.
            if (savedInstanceState != null)
            {
                resetMasterPaswordVM = (Application as DraneNex)?.RetrieveObject<ResetMasterPaswordVM>(Guid.Parse(savedInstanceState.GetString("resetMasterPaswordVM")));
            }
            else
            {
                var ca = ChatApp.Instance;
                // A fresh VM is built from the shared ChatApp services only on first creation.
                resetMasterPaswordVM = new ResetMasterPaswordVM(ca.AccountManager, ca.EvdavanApp, ca.Platform);
            }

            progressOverlay = FindViewById<ProgressOverlay>(Resource.Id.resetMasterPasswordprogressOverlay);

            tilCurrentMasterPassword = FindViewById<Android.Support.Design.Widget.TextInputLayout>(Resource.Id.tilCurrentMasterPassword);
            tilNewMasterPassword = FindViewById<Android.Support.Design.Widget.TextInputLayout>(Resource.Id.tilNewMasterPassword);
            tilConfirmMasterPassword = FindViewById<Android.Support.Design.Widget.TextInputLayout>(Resource.Id.tilConfirmMasterPassword);

            tilCurrentMasterPassword.Hint = TranslationExtensions.Tr("resetuseremail.curmaspassword");
            tilNewMasterPassword.Hint = TranslationExtensions.Tr("new_master_password");
            tilConfirmMasterPassword.Hint = TranslationExtensions.Tr("confirm_new_master_password"); 
            tilCurrentMasterPassword.SetAccentColor(ThemeHelper.GetColor(ApplicationUtilities.GetInstance(this).CurrentTheme.TextColor), ThemeHelper.GetColor(ApplicationUtilities.GetInstance(this).CurrentTheme.ActionBackgroundColor));
            tilNewMasterPassword.SetAccentColor(ThemeHelper.GetColor(ApplicationUtilities.GetInstance(this).CurrentTheme.TextColor), ThemeHelper.GetColor(ApplicationUtilities.GetInstance(this).CurrentTheme.ActionBackgroundColor));
            tilConfirmMasterPassword.SetAccentColor(ThemeHelper.GetColor(ApplicationUtilities.GetInstance(this).CurrentTheme.TextColor), ThemeHelper.GetColor(ApplicationUtilities.GetInstance(this).CurrentTheme.ActionBackgroundColor));
            tilCurrentMasterPassword.SetHintTextAppearance(Resource.Style.styleTextInputLayoutHint);
            tilNewMasterPassword.SetHintTextAppearance(Resource.Style.styleTextInputLayoutHint);
            tilConfirmMasterPassword.SetHintTextAppearance(Resource.Style.styleTextInputLayoutHint);


            // Order matters: SetupControls reads calledByEnforcements and the VM, and
            // BuildSubscriptions needs both the VM and progressOverlay assigned above.
            SetupControls();
            BuildSubscriptions();
        }

        private void SetupControls()
        {
            // One scorer is shared by every keystroke in the new-password field; its Value is
            // overwritten each time before Score and ScoreColor are read.
            var evdavanPassword = new EvdavanPassword();

            // etCurrentMasterPassword is only looked up here, so it stays null in enforced mode,
            // which OnSaveInstanceState checks for.
            if (!calledByEnforcements)
            {
                etCurrentMasterPassword = FindViewById<EditText>(Resource.Id.etCurrentMasterPassword);

                etCurrentMasterPassword.TextChanged += (sender, args) =>
                {
                    this.resetMasterPaswordVM.CurrentMasterPassword = etCurrentMasterPassword.Text;
                    this.tilCurrentMasterPassword.SetAccentColor(etCurrentMasterPassword.ToggleTILAccentColor(), ThemeHelper.GetColor(ApplicationUtilities.GetInstance(this).CurrentTheme.ActionBackgroundColor));
                    this.tilCurrentMasterPassword.SetHintTextAppearance(Resource.Style.styleTextInputLayoutHint);
                };
            }
            else
            {
                // In enforced mode the current-password layout is removed from the view tree, and
                // the VM is asked to fill in the current password itself through
                // SetCurrentMasterPasswordOnReset.
                var parent = (ViewGroup)FindViewById<LinearLayout>(Resource.Id.resetMasterPassworMainLayout);
                parent.RemoveView(tilCurrentMasterPassword);
                resetMasterPaswordVM.SetCurrentMasterPasswordOnReset();
            }

            etNewMasterPassword = FindViewById<EditText>(Resource.Id.etNewMasterPassword);
            etConfirmMasterPassword = FindViewById<EditText>(Resource.Id.etConfirmMasterPassword);
            var pbPasswordStrength = FindViewById<ProgressBar>(Resource.Id.pbPasswordStrength);

            etNewMasterPassword.TextChanged += (sender, args) =>
            {
                this.resetMasterPaswordVM.NewMasterPassword = etNewMasterPassword.Text;
                this.tilNewMasterPassword.SetAccentColor(etNewMasterPassword.ToggleTILAccentColor(), ThemeHelper.GetColor(ApplicationUtilities.GetInstance(this).CurrentTheme.ActionBackgroundColor));
                this.tilNewMasterPassword.SetHintTextAppearance(Resource.Style.styleTextInputLayoutHint);

                evdavanPassword.Value = this.resetMasterPaswordVM.NewMasterPassword;

                // Empty text resets the bar to 0 with a fixed tint instead of scoring an empty
                // value.
                if (!string.IsNullOrEmpty(etNewMasterPassword.Text))
                {
                    pbPasswordStrength.Progress = evdavanPassword.Score;
                    pbPasswordStrength.ProgressDrawable.SetColorFilter(ThemeHelper.GetColor(evdavanPassword.ScoreColor), PorterDuff.Mode.SrcAtop);
                }
                else
                {
                    pbPasswordStrength.Progress = 0;
                    pbPasswordStrength.ProgressDrawable.SetColorFilter(Color.ParseColor("#555555"), PorterDuff.Mode.SrcAtop);
                }
            };

            etConfirmMasterPassword.TextChanged += (sender, args) =>
            {
                this.resetMasterPaswordVM.ConfirmMasterPassword = etConfirmMasterPassword.Text;
                this.tilConfirmMasterPassword.SetAccentColor(etConfirmMasterPassword.ToggleTILAccentColor(), ThemeHelper.GetColor(ApplicationUtilities.GetInstance(this).CurrentTheme.ActionBackgroundColor));
                this.tilConfirmMasterPassword.SetHintTextAppearance(Resource.Style.styleTextInputLayoutHint);
            };

            tvNextStep = FindViewById<TextView>(Resource.Id.tvNextStep);
            tvNextStep.Text = TranslationExtensions.Tr("Save_and_login");

            // Hides the keyboard, then awaits the VM's Save. Only a true result shows the
            // confirmation toast and closes the activity; otherwise the screen stays open with the
            // typed values.
            tvNextStep.Click += async (sender, args) =>
            {
                var imm = (Android.Views.InputMethods.InputMethodManager)GetSystemService(Context.InputMethodService);
                imm.HideSoftInputFromWindow(Window.DecorView.RootView.WindowToken, Android.Views.InputMethods.HideSoftInputFlags.None);

                if (await this.resetMasterPaswordVM.Save())
                {
                    Android.Widget.Toast.MakeText(this, TranslationExtensions.Tr("EvdavanProfile.masterPasswordSet"), ToastLength.Long).Show();
                    this.Finish();
                }
            };

            tvRevert = FindViewById<TextView>(Resource.Id.tvRevert);

            // Outside enforced mode the second button is hidden and Save is always enabled.
            if (!calledByEnforcements)
            {
                tvRevert.Visibility = ViewStates.Gone;

                tvNextStep.SetTextColor(Color.ParseColor("#555555"));
            }
            else
            {
                tvNextStep.Enabled = false;
                tvNextStep.SetTextColor(Color.LightGray);

                tvRevert.Text = TranslationExtensions.Tr("Logout");
                tvRevert.SetTextColor(Color.ParseColor("#555555"));

                // Logs the account out before going back, so an enforced reset cannot be skipped
                // while staying signed in.
                tvRevert.Click += (sender, args) =>
                {
                    ChatApp.Instance.AccountManager.Logout();
                    this.OnBackPressed();
                };

                // These add a second TextChanged handler to each field, alongside the ones that
                // feed the VM.
                EnableSaveAction(etNewMasterPassword);
                EnableSaveAction(etConfirmMasterPassword);
            }
        }

        /// <summary>
        /// Re-evaluates Save on every change to either field: it is enabled only when both the new
        /// and confirm text are non-empty. For example, "a" and "" keeps it disabled; whether the
        /// two match is not checked here.
        /// </summary>
        private void EnableSaveAction(EditText editText)
        {
            editText.TextChanged += (sender, args) =>
            {
                var enableSave = !string.IsNullOrEmpty(etNewMasterPassword.Text) && !string.IsNullOrEmpty(etConfirmMasterPassword.Text);

                this.tvNextStep.Enabled = enableSave;
                this.tvNextStep.SetTextColor(enableSave ? Color.ParseColor("#555555") : Color.LightGray);
            };
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                // Toolbar home in enforced mode also logs out, matching the Logout button; the
                // item is still passed to the base class afterwards.
                if(this.calledByEnforcements)
                {
                    ChatApp.Instance.AccountManager.Logout();
                }
                this.OnBackPressed();
            }

            return base.OnOptionsItemSelected(item);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            this.subscriptions.Dispose();
        }

        /// <summary>
        /// Copies the current field texts into the VM, then stores the VM in the application
        /// object. Only the returned Guid is saved, as a string under resetMasterPaswordVM, which
        /// OnCreate parses back.
        /// </summary>
        protected override void OnSaveInstanceState(Bundle outState)
        {
            // Null when the current-password field was never looked up, as in enforced mode.
            if (this.etCurrentMasterPassword != null)
            {
                this.resetMasterPaswordVM.CurrentMasterPassword = this.etCurrentMasterPassword.Text;
            }
            this.resetMasterPaswordVM.NewMasterPassword = this.etNewMasterPassword.Text;
            this.resetMasterPaswordVM.ConfirmMasterPassword = this.etConfirmMasterPassword.Text;

            outState.PutString("resetMasterPaswordVM", (this.Application as DraneNex)?.StoreObject(this.resetMasterPaswordVM).ToString());

            base.OnSaveInstanceState(outState);
        }


    }
}
