/*
 * Hosts the settings list inside the main screen. A SettingsVM is fetched back from the
 * application object by its saved key after a recreation, or built from the app's account,
 * enterprise, platform and sync storage services otherwise. OnStart creates a
 * SettingsRecyclerAdapter the first time the list has none; on later starts it refreshes the view
 * model and rebinds every row. The view model is saved with the application object in
 * OnSaveInstanceState so a recreated fragment reuses it.
 */
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using chat.Droid.App.Common;
using chat.Droid.App.Main;
using chat.Droid.App.Settings.Adapters;
using chat.Droid.Framework;
using CalraRen.Chat;
using CalraRen.Chat.Logging;
using CalraRen.Chat.UI.Settings;

namespace chat.Droid.App.Settings.Fragments
{
    public class SettingsContentBodyFragment : MainAnimationHelperFragment
    {
        private static readonly Logger Log = new Logger(typeof(SettingsContentBodyFragment));

        private static string SettingsVmKey = "settingsVM";
        private SettingsVM settingsVM;

        private RecyclerView rvSettings;
        private SettingsRecyclerAdapter settingsRecyclerAdapter;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if (savedInstanceState != null)
            {
                var vmKey = savedInstanceState.GetString(SettingsVmKey);
                // A missing or unknown key gives no view model, and the check below then builds a
                // new one.
                settingsVM = ApplicationUtilities.GetInstance(Activity)
                    .RetrieveObject<SettingsVM>(vmKey);
            }

            if (settingsVM == null)
            {
                try
                {
                	settingsVM = new SettingsVM(
                		ChatApp.Instance.AccountManager, 
                		ChatApp.Instance.EnterpriseManager,
                		ChatApp.Instance.Platform,
						ChatApp.Instance.Sync.Storage
                    );
                }
                catch (System.Exception ex)
                {
                    // A failed construction is only logged; settingsVM stays null and OnStart then
                    // never attaches an adapter.
                    Log.Error(ex);
                }

            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.SettingsContentBodyLayout, container, false);
            rvSettings = view.FindViewById<RecyclerView>(Resource.Id.rv_settings);
            return view;
        }

        public override void OnStart()
        {
            base.OnStart();

            // The adapter is created for each new list view and kept for later OnStart calls; with
            // no view model the list stays empty.
            if (rvSettings.GetAdapter() == null && settingsVM != null)
            {
                settingsRecyclerAdapter = new SettingsRecyclerAdapter(Activity, settingsVM);
                rvSettings.SetAdapter(settingsRecyclerAdapter);
                // The layout manager lays rows out in one vertical column.
                rvSettings.SetLayoutManager(new LinearLayoutManager(Activity));
            }
            else if (settingsRecyclerAdapter != null)
            {
                // Back from a screen that changed the account (its phone): the rows are bound again.
                settingsVM.Refresh();
                // Rebinding updates titles, descriptions and captions, but the switch and spinner
                // listeners set when each holder was created stay in place.
                settingsRecyclerAdapter.NotifyItemRangeChanged(0, settingsRecyclerAdapter.ItemCount);
            }
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            // Saves the key the application object returns for the view model; OnCreate uses that
            // key to fetch the same instance back.
            outState.PutString(SettingsVmKey, ApplicationUtilities.GetInstance(Activity).SaveObject(settingsVM).ToString());
        }
    }
}
