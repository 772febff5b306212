/*
 * Lets the user change the account e-mail address by typing the master password and the new
 * address twice. The submit button passes the three raw field texts to a ChangeEmailVM, which
 * checks and carries out the change. The activity listens to two streams from that view model: a
 * successful change closes the screen, and an error message opens an alert. The view model
 * outlives a configuration change: it is stored with the application object in OnSaveInstanceState
 * and fetched back by its Guid in OnCreate. Each input field recolours its floating label as its
 * text changes.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.Support.Design.Widget;
using Android.Text;
using Android.Views;
using Android.Widget;
using chat.Droid.App.Common;
using chat.Droid.App.Common.Extensions;
using chat.Droid.Framework;
using CalraRen.Chat;
using CalraRen.Chat.Utils;
using chat.UI.Settings;
using System.Reactive.Disposables;

namespace chat.Droid.App.Settings
{
    [Activity (
        Label = "ChangeEmailActivity", 
        Theme = "@style/DraneNexTheme",
        WindowSoftInputMode = SoftInput.AdjustResize
        )]
    public class ChangeEmailActivity : EvdavanBaseActivity
    {
        private ChangeEmailVM changeEmailVM;
        /// <summary>
        /// Holds the view model subscriptions so they can be dropped together in OnDestroy.
        /// </summary>
        private CompositeDisposable subscriptions;
        
        private TextInputLayout tilMasterPassword;
        private TextInputLayout tilNewEmail;
        private TextInputLayout tilNewEmail2;
        private EditText etMasterPassword;
        private EditText etNewEmail;
        private EditText etNewEmail2;

        private void BuildSubscriptions()
        {
            // Drops any earlier subscriptions first, so calling this again never leaves two
            // listeners on the same stream.
            subscriptions?.Dispose();
            subscriptions = new CompositeDisposable();

            // Any emission of a completed change closes the screen; its value is ignored.
            changeEmailVM.WhenChangeEmail.Subscribe(_ => Finish()).AddToDisposable(subscriptions);
            changeEmailVM.WhenError.Subscribe(ShowAlertDialog).AddToDisposable(subscriptions);
        }

        /// <summary>
        /// Back closes the screen without submitting.
        /// </summary>
        public override void OnBackPressed() => Finish();

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // When the activity is already finishing after the base set-up, the layout, view model
            // and listeners are not created.
            if (IsFinishing)
            {
                return;
            }

            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.ChangeEmailLayout);

            this.SetupToolbar(TranslationExtensions.Tr("email_change_title"), Resource.Drawable.arrow_left, true);

            var rootView = FindViewById<CoordinatorLayout>(Resource.Id.root_view);
            rootView.ApplyBackgroundImage(this, ApplicationUtilities.GetInstance(this).CurrentTheme);
            rootView.ApplyForegroundColors(ThemeHelper.GetColor(ApplicationUtilities.GetInstance(this).CurrentTheme.NavigationForegroundColor), false);

            // After a recreation, the saved string is parsed as a Guid and used to fetch the same
            // view model from the application object; a fresh view model is created only on a
            // first start.
            if (savedInstanceState != null)
            {
                changeEmailVM = (Application as DraneNex)?
                    .RetrieveObject<ChangeEmailVM>(Guid.Parse(savedInstanceState.GetString("changeEmailVM")));
            }
            else
            {
                changeEmailVM = new ChangeEmailVM();
            }

            etMasterPassword = FindViewById<EditText>(Resource.Id.input_master_password);
            etNewEmail = FindViewById<EditText>(Resource.Id.input_new_email);
            etNewEmail2 = FindViewById<EditText>(Resource.Id.input_new_email_2);
            var btnSubmitChanges = FindViewById<TextView>(Resource.Id.btn_submit_email_change);
            btnSubmitChanges.SetTextColor(Color.ParseColor("#555555"));
            // The handler reads the field texts when it is clicked, and the view model decides
            // what to do with empty or mismatched input.
            btnSubmitChanges.Click += (s,e) => changeEmailVM.Submit(etMasterPassword.Text, etNewEmail.Text, etNewEmail2.Text);

            // Subscriptions are built only once the view model is set, since they subscribe to its
            // streams.
            BuildSubscriptions();
            SetupTextDesign();
        }

        /// <summary>
        /// Must run after OnCreate has found the EditText fields, because the text listeners here
        /// are added to them.
        /// </summary>
        private void SetupTextDesign()
        {
            tilMasterPassword = FindViewById<TextInputLayout>(Resource.Id.input_layout_master_password);
            tilNewEmail = FindViewById<TextInputLayout>(Resource.Id.input_layout_new_email);
            tilNewEmail2 = FindViewById<TextInputLayout>(Resource.Id.input_layout_new_email_2);

            // All three labels start with the theme text colour and the theme action colour.
            tilMasterPassword.SetAccentColor(ThemeHelper.GetColor(ApplicationUtilities.GetInstance(this).CurrentTheme.TextColor), ThemeHelper.GetColor(ApplicationUtilities.GetInstance(this).CurrentTheme.ActionBackgroundColor));
            tilNewEmail.SetAccentColor(ThemeHelper.GetColor(ApplicationUtilities.GetInstance(this).CurrentTheme.TextColor), ThemeHelper.GetColor(ApplicationUtilities.GetInstance(this).CurrentTheme.ActionBackgroundColor));
            tilNewEmail2.SetAccentColor(ThemeHelper.GetColor(ApplicationUtilities.GetInstance(this).CurrentTheme.TextColor), ThemeHelper.GetColor(ApplicationUtilities.GetInstance(this).CurrentTheme.ActionBackgroundColor));
            tilMasterPassword.SetHintTextAppearance(Resource.Style.DarkTextHint);
            tilNewEmail.SetHintTextAppearance(Resource.Style.DarkTextHint);
            tilNewEmail2.SetHintTextAppearance(Resource.Style.DarkTextHint);

            // On each edit the accent colour is recomputed from the field's content and the hint
            // style is applied again.
            etMasterPassword.TextChanged += (sender, args) =>
            {
                tilMasterPassword.SetAccentColor(ApplicationUtilities.ToggleTILAccentColor(etMasterPassword), ThemeHelper.GetColor(ApplicationUtilities.GetInstance(this).CurrentTheme.ActionBackgroundColor));
                tilMasterPassword.SetHintTextAppearance(Resource.Style.DarkTextHint);
            };
            etNewEmail.TextChanged += (sender, args) =>
            {
                tilNewEmail.SetAccentColor(ApplicationUtilities.ToggleTILAccentColor(etNewEmail), ThemeHelper.GetColor(ApplicationUtilities.GetInstance(this).CurrentTheme.ActionBackgroundColor));
                tilNewEmail.SetHintTextAppearance(Resource.Style.DarkTextHint);
            };
            etNewEmail2.TextChanged += (sender, args) =>
            {
                tilNewEmail2.SetAccentColor(ApplicationUtilities.ToggleTILAccentColor(etNewEmail2), ThemeHelper.GetColor(ApplicationUtilities.GetInstance(this).CurrentTheme.ActionBackgroundColor));
                tilNewEmail2.SetHintTextAppearance(Resource.Style.DarkTextHint);
            };
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Disposing stops the view model from calling Finish or opening a dialog on a
            // destroyed activity.
            subscriptions?.Dispose();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The toolbar's up arrow behaves like the back key; the base handler still runs
            // afterwards.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
            }
            return base.OnOptionsItemSelected(item);
        }

        protected override void OnSaveInstanceState(Android.OS.Bundle outState)
        {
            // Stores the view model with the application object and saves its returned key, which
            // OnCreate parses back as a Guid.
            outState.PutString("changeEmailVM", (Application as DraneNex)?.StoreObject(changeEmailVM).ToString());
            base.OnSaveInstanceState(outState);
        }

        /// <summary>
        /// Shows the view model's error text in a plain alert with no buttons, closed by back or a
        /// tap outside.
        /// </summary>
        private void ShowAlertDialog(string message)
        {
            var builder = new AlertDialog.Builder(this)
            .SetMessage(message);

            builder.Create().Show();
        }
    }
}
