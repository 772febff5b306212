/*
 * Offers a debug preference screen built from the DebugPreference XML resource, shown by a
 * fragment placed over the activity's content view. The activity writes the XML default values
 * into shared preferences when they have not been written before. The fragment sets each list
 * preference's summary to its current entry, first for the whole screen, nested categories
 * included, and then again for any key that changes while the fragment is resumed.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Preferences;
using chat.Droid.App.Common;
using CalraRen.Chat;
using Microsoft.AppCenter;

namespace chat.Droid.App.Settings
{
    /// <summary>
    /// NoHistory removes the screen from the back stack once the user leaves it.
    /// </summary>
    [Activity(Label = "DebugSettings", Theme = "@style/DraneNexTheme", NoHistory = true)]
    public class DebugSettings : PreferenceActivity
    {
        const string OrigEnvironmentKey = "OrigEnvironment";
        string OrigEnvironment;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var fragment = new DebugSettingsFragment();
            var transaction = FragmentManager.BeginTransaction();
            transaction.Replace(Android.Resource.Id.Content, fragment);
            transaction.Commit();

            // With readAgain set to false, the XML defaults are written only when they have not
            // been applied before, so earlier choices stay.
            Android.Preferences.PreferenceManager.SetDefaultValues(this, Resource.Xml.DebugPreference, false);
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            outState.PutString(OrigEnvironmentKey, OrigEnvironment);
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();
        }
    }

    /// <summary>
    /// Mirrors each list preference's chosen entry into its summary.
    /// </summary>
    public class DebugSettingsFragment : PreferenceFragment, ISharedPreferencesOnSharedPreferenceChangeListener
    {
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            AddPreferencesFromResource(Resource.Xml.DebugPreference);
            // Only the top level is looped here; InitSummary descends into categories.
            for (var i = 0; i < PreferenceScreen.PreferenceCount; ++i)
            {
                InitSummary(PreferenceScreen.GetPreference(i));
            }
        }

        public override void OnResume()
        {
            base.OnResume();
            // The change listener is active only between OnResume and OnPause, so changes while
            // paused do not update summaries until the screen is rebuilt.
            PreferenceScreen.SharedPreferences.RegisterOnSharedPreferenceChangeListener(this);
        }

        public override void OnPause()
        {
            base.OnPause();
            PreferenceScreen.SharedPreferences.UnregisterOnSharedPreferenceChangeListener(this);
        }

        public void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key)
        {
            // FindPreference can return null for a key not on this screen; UpdatePreference then
            // does nothing, because a null value fails the type test.
            UpdatePreference(FindPreference(key));
        }

        /// <summary>
        /// Walks categories recursively so list preferences at any nesting depth get a summary.
        /// </summary>
        void InitSummary(Preference p)
        {
            if (p is PreferenceCategory)
            {
                PreferenceCategory preferenceCategory = (PreferenceCategory)p;
                for (var i = 0; i < preferenceCategory.PreferenceCount; ++i)
                {
                    InitSummary(preferenceCategory.GetPreference(i));
                }
            }
            else
            {
                UpdatePreference(p);
            }
        }

        void UpdatePreference(Preference p)
        {
            // Only list preferences are changed; all other kinds keep the summary from the XML.
            if (p is ListPreference)
            {
                var listPref = (ListPreference)p;
                listPref.Summary = listPref.Entry;
            }
        }
    }
}
