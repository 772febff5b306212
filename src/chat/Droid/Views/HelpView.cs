/*
 * Shows the help and about settings screen from a preference resource and sends its taps to view
 * model commands. Tapping the version entry counts taps; once the count reaches the view model's
 * trigger, a shared settings flag is set and two hidden entries are added to the screen, one to
 * switch environment and one to show connection status. The flag is also checked when the screen
 * is created, so the hidden entries appear at once if it was set earlier. Switching environment
 * asks for confirmation first.
 */
using System;
using Android.App;
using Android.OS;
using Android.Preferences;
using Chat.Core.Helpers;
using System.Linq;
using Android.Content;
using Chat.Core.ViewModels;
using Chat.Core.Interfaces;
using Cirrious.CrossCore;
using Android.Views;

namespace Chat.Droid.Views
{
    public class HelpView : BasePreferenceActivity
    {
        /// <summary>
        /// Taps on the version entry during this activity instance; it starts at zero each time the
        /// screen is created.
        /// </summary>
        int _versionClickCount;
        /// <summary>
        /// Guards against adding the hidden preferences twice, since CheckHiddenOptions runs on
        /// create and on every version tap.
        /// </summary>
        bool _hiddenOptionsOn;

        public new HelpViewModel TypedViewModel
        {
            get { return (HelpViewModel)ViewModel; }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            ActionBar.NavigationMode = ActionBarNavigationMode.Standard;
            ActionBar.SetDisplayHomeAsUpEnabled(true);
            AddPreferencesFromResource(Resource.Xml.preference_help);
            SetupAppVersion();
            CheckHiddenOptions();
        }

        void SetupAppVersion()
        {
            var pref = FindPreference("pref_key_version");
            if (pref != null)
            {
                // Shows the version name followed by the version code in parentheses.
                pref.Summary = string.Format("{0} ({1})", TypedViewModel.ApplicationVersion, TypedViewModel.ApplicationVersionCode);
                pref.Enabled = true;
            }
        }

        void CheckHiddenOptions()
        {
            // With a trigger of 5, the fifth version tap sets the flag; later taps leave it set.
            if (_versionClickCount >= TypedViewModel.EnvironmentSwitchTrigger)
            {
                Settings.ShowHiddenOptions = true;
            }

            if (Settings.ShowHiddenOptions && !_hiddenOptionsOn)
            {
                ShowEnvironmentPreference();
                ShowStatusPreference();
                _hiddenOptionsOn = true;
            }
        }

        void ShowStatusPreference()
        {
            var pref = new Preference(this) { Key = "pref_key_status" };
            pref.SetTitle(Resource.String.Help_ConnectionStatus);
            pref.PreferenceClick += StatusPreference_PreferenceClick;
            PreferenceScreen.AddPreference(pref);
        }

        void StatusPreference_PreferenceClick(object sender, Preference.PreferenceClickEventArgs e)
        {
            TypedViewModel.StatusCommand.Execute(null);
        }

        void ShowEnvironmentPreference()
        {
            var pref = new ListPreference(this) { Key = "pref_key_environment" };
            pref.SetTitle(Resource.String.Help_Environment);
            pref.SetDialogTitle(Resource.String.Help_Environment);
            // Entries show environment names and store their ids, both taken in the same order
            // from EnvironmentList so each name lines up with its id.
            pref.SetEntries(Environments.EnvironmentList.Select(r => r.Name).ToArray());
            pref.SetEntryValues(Environments.EnvironmentList.Select(r => r.Id).ToArray());
            pref.Summary = TypedViewModel.Environment.Name;
            pref.Value = TypedViewModel.Environment.Id;
            pref.PreferenceChange += EnvironmentPreference_PreferenceChange;
            PreferenceScreen.AddPreference(pref);
        }

        async void EnvironmentPreference_PreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
        {
            var environmentId = e.NewValue.ToString();
            var title = GetString(Resource.String.Help_Environment_Switch_Title);
            var question = GetString(Resource.String.Help_Environment_Switch_Question);

            // If the user declines, the summary is left unchanged and no switch happens.
            if (!await Mvx.Resolve<IDialogService>().Confirm(question, title))
            {
                return;
            }

            // The summary is taken from the looked-up environment rather than from the raw id the
            // list reported.
            var environment = Environments.GetEnvironment(environmentId);
            e.Preference.Summary = environment.Name;
            TypedViewModel.SwitchEnvironmentCommand.Execute(environmentId);
        }

        public override bool OnPreferenceTreeClick(PreferenceScreen preferenceScreen, Preference preference)
        {
            switch (preference.Key)
            {
                case "pref_key_help_and_about":
                    TypedViewModel.OpenWebPageCommand.Execute("help&about");
                    break;
                case "pref_key_send_feedback":
                    TypedViewModel.SendFeedbackCommand.Execute(null);
                    break;
                case "pref_key_terms":
                    TypedViewModel.OpenWebPageCommand.Execute("terms");
                    break;
                case "pref_key_version":
                    // The summary is rewritten on each tap before counting, then the hidden-option
                    // check runs with the new count.
                    preference.Summary = string.Format("{0} ({1})", TypedViewModel.ApplicationVersion, TypedViewModel.ApplicationVersionCode);
                    _versionClickCount++;
                    CheckHiddenOptions();
                    break;
            }
            // Returns true for every preference, including keys not listed above.
            return true;
        }
    }
}
