/*
 * Hosts the help list: it inflates the layout, attaches a HelpItemsAdapter built from this
 * fragment and its own HelpVM, and refreshes the auto-logout timestamp when the support email
 * activity it launched returns.
 */
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;
using chat.Droid.App.Common;
using chat.Droid.App.Help.Adapters;
using chat.Droid.App.Main;
using chat.UI.Help;
using CalraRen.Chat;
using CalraRen.Chat.Model;

namespace chat.Droid.App.Help.Fragments
{
    public class HelpContentBodyFragment : MainAnimationHelperFragment
    {
        private ListView lvHelpContent;
        private readonly HelpVM helpVM = new HelpVM();
        /// <summary>
        /// Request code the adapter passes when launching support email; OnActivityResult matches
        /// on it.
        /// </summary>
        internal const int LaunchedSupport = 141;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.help_content, container, false);
            lvHelpContent = view.FindViewById<ListView>(Resource.Id.lv_help_content);

            lvHelpContent.Adapter = new HelpItemsAdapter(this, helpVM);
            return view;
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (requestCode == LaunchedSupport)
            {
                // Runs for any result code, including a cancelled or failed send, since resultCode
                // is not checked.
                ChatApp.Instance.CreateAutoLogoutTimestamp();
            }
        }
    }
}
