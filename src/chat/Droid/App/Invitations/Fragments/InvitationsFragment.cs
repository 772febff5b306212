// The app's page of the invitations screen (missing from the first commit; written from its caller, TabsPagerAdapter).
using System;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using CalraRen.Chat;
using CalraRen.Chat.Model;
using chat.Droid.App.Common.Holders;
using chat.Droid.Framework;
using chat.UI.Invites;
using Fragment = Android.Support.V4.App.Fragment;

namespace chat.Droid.App.Invitations.Fragments
{
    /// <summary>
    /// One tab of InvitationsActivity: the argument "FragmentKey" is "Received" or "Sent". A
    /// received invitation is accepted or declined from its row.
    /// </summary>
    public class InvitationsFragment : Fragment
    {
        /// <summary>
        /// Given a layout manager in OnCreateView and a new adapter on every load.
        /// </summary>
        private RecyclerView rvInvitations;
        private TextView tvNoInvitations;
        /// <summary>
        /// The live CheckInvites subscription. It is replaced on each Reload and disposed on stop,
        /// so only one result stream writes to the views at a time.
        /// </summary>
        private IDisposable subscription;

        /// <summary>
        /// Any key other than "Sent" counts as the received tab, including missing arguments.
        /// </summary>
        private bool IsReceived => Arguments?.GetString("FragmentKey") != "Sent";

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.invitations_fragment, container, false);
            rvInvitations = view.FindViewById<RecyclerView>(Resource.Id.rvInvitations);
            rvInvitations.SetLayoutManager(new LinearLayoutManager(Activity));
            tvNoInvitations = view.FindViewById<TextView>(Resource.Id.tvNoInvitations);
            return view;
        }

        public override void OnStart()
        {
            base.OnStart();
            // Reloading on every start refreshes the list whenever the tab becomes visible again.
            Reload();
        }

        public override void OnStop()
        {
            base.OnStop();
            // Stops results from reaching the views after the fragment has stopped.
            subscription?.Dispose();
        }

        private void Reload()
        {
            // Drops the previous load first, so an older result cannot overwrite a newer one.
            subscription?.Dispose();
            // The context is captured when Reload runs, which is always on the UI thread (from
            // OnStart or RunOnUiThread), so the callback may touch views.
            subscription = InvitesVM.CheckInvites(ChatApp.Instance).ObserveOn(SynchronizationContext.Current).Subscribe(invites =>
            {
                // The received tab reads Invites from the result; the sent tab casts it to
                // InvitesVM to read Sent.
                var list = IsReceived ? invites.Invites : ((InvitesVM) invites).Sent;
                // The sent tab gets no responder, so its rows cannot answer an invitation and hide
                // their more icon.
                rvInvitations.SetAdapter(new InvitesAdapter(list, IsReceived ? Respond : (Action<Invite>) null));
                // An empty list shows the "no invitations" text instead of rows.
                tvNoInvitations.Visibility = list.Length == 0 ? ViewStates.Visible : ViewStates.Gone;
            }, e => DialogHelper.StandardErrorObserver.OnNext(e.Message));
        }

        /// <summary>
        /// The yes/no answer goes to InvitesVM.Respond. ContinueWith reloads when that task ends,
        /// whether it succeeded or failed. Activity?. skips the reload if the fragment is no longer
        /// attached.
        /// </summary>
        private void Respond(Invite invite)
        {
            DialogHelper.YesNoDialog(Activity, "ChatInvitations".Tr(),
                    "ChatAcceptInviteXXX".TrXXX("Become contacts with XXX?", invite.Username ?? invite.Email), "Accept".Tr("Accept"),
                    "Decline".Tr("Decline"), true)
                .Subscribe(accept => InvitesVM.Respond(ChatApp.Instance, invite, accept)
                    .ContinueWith(x => Activity?.RunOnUiThread(Reload), TaskScheduler.Default));
        }

        /// <summary>
        /// The invitations, by the inviter's name and email; a row of a received one answers it.
        /// </summary>
        private class InvitesAdapter : RecyclerView.Adapter
        {
            private readonly Invite[] invites;
            private readonly Action<Invite> respond;

            public InvitesAdapter(Invite[] invites, Action<Invite> respond)
            {
                this.invites = invites;
                this.respond = respond;
            }

            public override int ItemCount => invites.Length;

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                // Looks up the invite by the clicked position, so the handler never holds a stale
                // row. It does nothing when respond is null.
                Action<InvitedContactViewHolder.InvitedContactClickEventArgs> click = x => respond?.Invoke(invites[x.Position]);
                // Click is passed as both of the holder's handlers, but the first one only for
                // received rows.
                return new InvitedContactViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.row_invitedcontact, parent, false),
                    respond == null ? null : click, click);
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                var vh = (InvitedContactViewHolder) holder;
                // Falls back to the email when the invite has no username.
                vh.ContactName.Text = invites[position].Username ?? invites[position].Email;
                vh.ContactStatusMessage.Text = invites[position].Email;
                // The more icon is shown only when the row can be answered.
                vh.IvMore.Visibility = respond == null ? ViewStates.Gone : ViewStates.Visible;
            }
        }
    }
}
