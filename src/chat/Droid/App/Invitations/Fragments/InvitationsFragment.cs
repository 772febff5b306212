// The app's page of the invitations screen (missing from the first commit; written from its caller, TabsPagerAdapter).
using System;
using Android.OS;
using Android.Views;
using Fragment = Android.Support.V4.App.Fragment;

namespace chat.Droid.App.Invitations.Fragments
{
    /// <summary>
    /// One tab of InvitationsActivity: the argument "FragmentKey" is "Received" or "Sent".
    /// </summary>
    public class InvitationsFragment : Fragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The lists of received and sent invitations belong to the invitations job.
            throw new NotImplementedException();
        }
    }
}
