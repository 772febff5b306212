/*
 * Lets the user pick one of three iteration settings (Thousand, TenK, HundredK) with radio buttons
 * and commits the pick to the advanced-settings view model only when Save is tapped. The pending
 * pick is kept in selectedIteration, separate from the view model's Selected. OnSaveInstanceState
 * stores both as strings, and OnCreate restores them. The checked button is tinted with the
 * theme's action color and the others with its navigation foreground color. The screen closes when
 * the view model's WhenUpdateResult emits true.
 */
using System;
using Android.App;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using CalraRen.Chat;
using CalraRen.Chat.UI.Settings;
using Android.Content.Res;
using chat.Droid.Framework;
using CalraRen.Chat.Logging;
using CalraRen.Chat.Model;
using chat.Droid.App.Common;
using System.Reactive.Disposables;
using chat.UI.Security;
using CalraRen.Chat.Utils;
using chat.Droid.App.Common.Extensions;
using Android.Content;
using Android.Graphics.Drawables;

namespace chat.Droid.App.Settings
{
    
    [Activity(
        Label = "ChangeEmailActivity",
        Theme = "@style/DraneNexTheme")]
    public class AdvancedSettingsActivity : EvdavanBaseActivity
    {
        /// <summary>
        /// Built fresh on first creation, or rebuilt from the saved-state string when the activity
        /// is recreated.
        /// </summary>
        private IAdvancedSettings advancedSettingsVM;
        /// <summary>
        /// The pending choice. Taps on the radio buttons change only this field, and it reaches the
        /// view model only through the Save handler.
        /// </summary>
        private EvdavanIterations selectedIteration;
        /// <summary>
        /// Holds the WhenUpdateResult subscription so OnDestroy can end it with the activity.
        /// </summary>
        private readonly CompositeDisposable subscriptions = new CompositeDisposable();
        private static readonly Logger Log = new Logger(typeof(AdvancedSettingsActivity));

        private RadioButton rb1000;
        private RadioButton rb10000;
        private RadioButton rb100000;

        private const string AdvancedSettingsVmKey = "AdvancedSettingsVmKey";
        private const string SelectedIterationsKey = "SelectedIterationsKey";

        /// <summary>
        /// Does nothing when ThemeManager or its CurrentTheme is null. OnCreate calls it last,
        /// after the layout and toolbar exist.
        /// </summary>
        public void ApplyTheme()
        {
            var theme = ChatApp.Instance.ThemeManager?.CurrentTheme;
            if (theme != null)
            {
                var container = FindViewById<LinearLayout>(Resource.Id.ll_main);
                container.ApplyBackgroundImage(this, theme);

                FindViewById<TextView>(Resource.Id.toolbarTitle).SetTextColor(ThemeHelper.GetColor(theme.NavigationForegroundColor));

                FindViewById<FrameLayout>(Resource.Id.toolbar_divider_container).SetBackgroundColor(Android.Graphics.Color.ParseColor("#AAAAAA"));
                FindViewById<TextView>(Resource.Id.tv_as_title).SetTextColor(ThemeHelper.GetColor(theme.NavigationForegroundColor));
            }
        }

        /// <summary>
        /// Closes without copying selectedIteration into the view model, so an unsaved choice is
        /// dropped.
        /// </summary>
        public override void OnBackPressed()
        {
            this.Finish();
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // If the base setup has already started finishing the activity, the rest of the setup
            // is skipped.
            if (IsFinishing) return;

            // Android requires window features to be requested before SetContentView.
            RequestWindowFeature(WindowFeatures.NoTitle);

            SetContentView(Resource.Layout.AdvancedSettingsActivity);
            this.SetupToolbar(CalraRen.Chat.TranslationExtensions.Tr("advanced_settings"));

            // Restores both the view model and the pending choice, so a rotation keeps an unsaved
            // selection.
            if (savedInstanceState != null)
            {
                var stateVM = savedInstanceState.GetString(AdvancedSettingsVmKey);
                advancedSettingsVM = ApplicationUtilities.GetInstance(this).RetrieveObject<AdvancedSettingsVM>(stateVM);
                var selectedIt = savedInstanceState.GetString(SelectedIterationsKey);
                selectedIteration = ApplicationUtilities.GetInstance(this).RetrieveObject<EvdavanIterations>(selectedIt);
            }
            else
            {
                advancedSettingsVM = new AdvancedSettingsVM(ChatApp.Instance.AccountManager, ChatApp.Instance.EvdavanApp, ChatApp.Instance.Sync, ChatApp.Instance.Platform.Dialogs);
            }

            rb1000 = FindViewById<RadioButton>(Resource.Id.radioIteration1000);
            rb10000 = FindViewById<RadioButton>(Resource.Id.radioIteration10000);
            rb100000 = FindViewById<RadioButton>(Resource.Id.radioIteration100000);

            rb1000.SetTextColor(ThemeHelper.GetColor(ApplicationUtilities.GetInstance(this).CurrentTheme.TextColor));
            rb10000.SetTextColor(ThemeHelper.GetColor(ApplicationUtilities.GetInstance(this).CurrentTheme.TextColor));
            rb100000.SetTextColor(ThemeHelper.GetColor(ApplicationUtilities.GetInstance(this).CurrentTheme.TextColor));

            // Gives every button the neutral tint first, so SetCheckBox can then highlight exactly
            // one.
            SetRbTintLists();

            // Checks and highlights the button for the given value. Any value other than the three
            // listed, such as NoSelection, leaves every button unchecked.
            void SetCheckBox(EvdavanIterations iterations)
            {
                switch (iterations)
                {
                    case EvdavanIterations.Thousand:
                        rb1000.Checked = true;
                        rb1000.ButtonTintList = ColorStateList.ValueOf(ThemeHelper.GetColor(ApplicationUtilities.GetInstance(this).CurrentTheme.ActionBackgroundColor)); break;
                    case EvdavanIterations.TenK:
                        rb10000.Checked = true;
                        rb10000.ButtonTintList = ColorStateList.ValueOf(ThemeHelper.GetColor(ApplicationUtilities.GetInstance(this).CurrentTheme.ActionBackgroundColor)); break;
                    case EvdavanIterations.HundredK:
                        rb100000.Checked = true;
                        rb100000.ButtonTintList = ColorStateList.ValueOf(ThemeHelper.GetColor(ApplicationUtilities.GetInstance(this).CurrentTheme.ActionBackgroundColor)); break;
                }
                
            }

            // If no choice was restored, the view model's current value is shown and also adopted
            // as the pending choice. Tapping Save without touching a button then re-submits that
            // value.
            if (selectedIteration == EvdavanIterations.NoSelection)
            {
                SetCheckBox(advancedSettingsVM.Selected);
                selectedIteration = advancedSettingsVM.Selected;
            }
            else SetCheckBox(selectedIteration);
            
            rb1000.Click += OnRadioButtonClicked;
            rb10000.Click += OnRadioButtonClicked;
            rb100000.Click += OnRadioButtonClicked;

            TextView tvSave;
            tvSave = FindViewById<TextView>(Resource.Id.tv_save);
            tvSave.Text = CalraRen.Chat.TranslationExtensions.Tr("Save");
            ApplicationUtilities.StyleActionButtonSettings(tvSave, 5);
            // Disables Save to block repeat taps, then assigns the pending choice to the view
            // model; the outcome arrives through WhenUpdateResult.
            tvSave.Click += (sender, args) =>
            {
                tvSave.Enabled = false;
                advancedSettingsVM.Selected = selectedIteration;
            };

            ApplyTheme();
            // A true result closes the screen. A false result only logs and leaves the screen
            // open.
            advancedSettingsVM.WhenUpdateResult.Subscribe(x =>
            {
                Log.Debug($"update:{x}");
                if (x) this.Finish();
            }).AddToDisposable(subscriptions);
        }

        protected override void OnDestroy()
        {
            // Disposed before the base teardown so no update callback reaches a destroyed
            // activity.
            subscriptions.Dispose();
            base.OnDestroy();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The toolbar's home arrow behaves like the back key.
            if(item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Resets all three buttons to the navigation foreground tint.
        /// </summary>
        private void SetRbTintLists()
        {
            rb1000.ButtonTintList = ColorStateList.ValueOf(ThemeHelper.GetColor(ApplicationUtilities.GetInstance(this).CurrentTheme.NavigationForegroundColor));
            rb10000.ButtonTintList = ColorStateList.ValueOf(ThemeHelper.GetColor(ApplicationUtilities.GetInstance(this).CurrentTheme.NavigationForegroundColor));
            rb100000.ButtonTintList = ColorStateList.ValueOf(ThemeHelper.GetColor(ApplicationUtilities.GetInstance(this).CurrentTheme.NavigationForegroundColor));
        }

        /// <summary>
        /// Re-tints the buttons so only the clicked one carries the action color, then maps its
        /// view id to the pending choice. For example, a click on radioIteration10000 sets TenK.
        /// Any other sender id throws.
        /// </summary>
        private void OnRadioButtonClicked(object sender, EventArgs e)
        {
            SetRbTintLists();
            var rb = (RadioButton)sender;
            rb.ButtonTintList = ColorStateList.ValueOf(ThemeHelper.GetColor(ApplicationUtilities.GetInstance(this).CurrentTheme.ActionBackgroundColor));
            switch (rb.Id)
            {
                case Resource.Id.radioIteration1000: selectedIteration = EvdavanIterations.Thousand; break;
                case Resource.Id.radioIteration10000: selectedIteration = EvdavanIterations.TenK; break;
                case Resource.Id.radioIteration100000: selectedIteration = EvdavanIterations.HundredK; break;
                default:
                    throw new ArgumentOutOfRangeException("Invalid iteration selection.");
            }
           
        }

        /// <summary>
        /// Serializes the view model and the pending choice through SaveObject; OnCreate reverses
        /// this with RetrieveObject.
        /// </summary>
        protected override void OnSaveInstanceState(Bundle outState)
        {
            outState.PutString(AdvancedSettingsVmKey, ApplicationUtilities.GetInstance(this).SaveObject(advancedSettingsVM));
            outState.PutString(SelectedIterationsKey, ApplicationUtilities.GetInstance(this).SaveObject(selectedIteration));
            base.OnSaveInstanceState(outState);
        }
    }
}
