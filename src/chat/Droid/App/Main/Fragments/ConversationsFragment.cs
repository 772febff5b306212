/*
 * Shows the conversation list from MainActivity's IConversations view model in a RecyclerView,
 * with pull-to-refresh and a blank state when the list is empty. Views and the adapter are created
 * once and kept: OnCreateView returns the cached view and OnViewCreated returns early on later
 * calls. OnActivityCreated depends on OnViewCreated having found rvConversations, because that is
 * where it attaches a new adapter. From OnStart to OnStop, subscriptions held in disposables
 * refresh the adapter on conversation updates, stealth mode changes and finished syncs, open
 * selected conversations and handle the refresh gesture. The blank state view is inflated lazily
 * and shown only while the adapter has no items.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using chat.Droid.App.Common.Extensions;
using chat.Droid.App.Main.Adapters;
using chat.Droid.Framework;
using CalraRen.Chat;
using CalraRen.Chat.Logging;
using CalraRen.Chat.UI.Chat;
using CalraRen.Chat.Utils;
using Fragment = Android.Support.V4.App.Fragment;

namespace chat.Droid.App.Main.Fragments
{
    internal class ConversationsFragment : Fragment
    {
        private static readonly Logger Log = new Logger(typeof(ConversationsFragment));

        /// <summary>
        /// Every ID pushed here is opened through ShowConversation by the subscription made in
        /// OnStart.
        /// </summary>
        private readonly Subject<string> whenConversationSelected = new Subject<string>();
        private ConversationsRecyclerAdapter conversationsRecyclerAdapter;
        private IConversations conversationsVM;
        private View containerView;
        /// <summary>
        /// Replaced in each OnStart because OnStop disposes it, and a disposed CompositeDisposable
        /// disposes anything added to it afterwards at once.
        /// </summary>
        private CompositeDisposable disposables = new CompositeDisposable();

        private RecyclerView rvConversations;
        private SwipeRefreshLayout swlConversations;

        private View blankStateView;

        internal static readonly string DeleteConversation = "Delete".Tr();

        private static readonly string[] dlgItems = {DeleteConversation};

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Later calls return the first inflated view, so the finders in OnViewCreated are only
            // needed once.
            if (containerView != null) return containerView;
            containerView = inflater.Inflate(Resource.Layout.conversations_fragment, container, false);

            return containerView;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // A non-null list means this view was already set up.
            if (rvConversations != null)
            {
                return;
            }

            rvConversations = view.FindViewById<RecyclerView>(Resource.Id.rvConversations);
            rvConversations.SetLayoutManager(new LinearLayoutManager(Activity));
            // No item animator, so adapter updates redraw rows without animation.
            rvConversations.SetItemAnimator(null);

            swlConversations = view.FindViewById<SwipeRefreshLayout>(Resource.Id.swlConversations);
            
            blankStateView = null;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            if (Activity is MainActivity ma)
            {
                conversationsVM = ma.ConversationsVM;
                // When the fragment is re-attached, the existing adapter is pointed at the current
                // activity's view model instead of being rebuilt.
                if (conversationsRecyclerAdapter != null)
                {
                    conversationsRecyclerAdapter.Conversations = conversationsVM;
                }
                else
                {
                    conversationsRecyclerAdapter = new ConversationsRecyclerAdapter(Activity, conversationsVM);
                    rvConversations.SetAdapter(conversationsRecyclerAdapter);
                    conversationsRecyclerAdapter.SetFragment(this);
                }
            }
        }

        public IObservable<string> WhenConversationSelected => whenConversationSelected;

        public override void OnStart()
        {
            base.OnStart();

            disposables = new CompositeDisposable();

            swlConversations.Refresh += DoRefresh;
            Disposable.Create(() => swlConversations.Refresh -= DoRefresh).AddToDisposable(disposables);

            // Only true values act; after updating, the flags are marked as handled and reset.
            ApplicationUtilities.WhenConversationsUpdated
                .Where(hasUpdates => hasUpdates)
                .ObserveOn(SynchronizationContext.Current)
                .Subscribe(_ =>
                {
                    UpdateConversations();

                    ApplicationUtilities.HasRanConversationUpdates = true;
                    ApplicationUtilities.ResetUpdates();
                })
                .AddToDisposable(disposables);

            // If updates are already flagged when the fragment starts, the same handling runs once
            // here.
            if (ApplicationUtilities.HasConversationsUpdated)
            {
                UpdateConversations();

                ApplicationUtilities.HasRanConversationUpdates = true;
                ApplicationUtilities.ResetUpdates();
            }

            WhenConversationSelected.Subscribe(x =>
            {
                ApplicationUtilities.ShowConversation(Activity, x);
                
            }).AddToDisposable(disposables);

            ChatApp.Instance.Messenger.WhenStealthMode
                .ObserveOn(SynchronizationContext.Current)
                .Subscribe(_ =>
                {
                    conversationsRecyclerAdapter.ConversationsUpdated();

                }).AddToDisposable(disposables);

            var ma = Activity as MainActivity;
            // When stealth mode is on, its message is posted 500 ms after start, through the
            // list's message queue.
            if (ma != null && ma.StealthModeMessage.IsOn)
            {
                rvConversations.PostDelayed(() =>
                {
                    ChatApp.Instance.Messenger.PostMessage(ma.StealthModeMessage);

                }, 500);
            }

            ChatApp.Instance.Sync.WhenSyncStatus
                .ObserveOn(SynchronizationContext.Current)
                .Subscribe(x =>
                {
                    // Other sync states are ignored; only a finished sync refreshes the list.
                    if (x == SyncStatus.Done)
                    {
                        conversationsRecyclerAdapter.ConversationsUpdated();
                        CheckBlankStateView(); // prevent momentary misplacement of BlankState on load
                    }

                }).AddToDisposable(disposables);
        }

        private void UpdateConversations()
        {
            // Leaves the list untouched while logout is in progress.
            if (ChatApp.Instance.AccountManager.LogoutStarted)
                return;

            conversationsRecyclerAdapter.ConversationsUpdated();
            CheckBlankStateView();
        }

        public override void OnStop()
        {
            base.OnStop();

            // Ends every OnStart subscription, including the one that unhooks DoRefresh.
            disposables.Dispose();
        }

        public override void OnResume()
        {
            base.OnResume();
            // Skips the blank-state check once the activity is closing.
            if (Activity.IsFinishing) return;

            CheckBlankStateView();
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            
            // A pending purchase result goes to the billing plugin before the request codes below
            // are checked.
            if (ApplicationUtilities.GetInstance(Activity).PurchaseClicked)
            {
                Plugin.InAppBilling.InAppBillingImplementation.HandleActivityResult(requestCode, (Result)resultCode, data);
            }

            switch (requestCode)
            {
                case 10:
                    // On an OK result, the returned newParticipants array goes to the adapter's
                    // AddPeople action.
                    if (resultCode == (int)Result.Ok)
                        conversationsRecyclerAdapter.AddPeople.Invoke(data.GetStringArrayExtra("newParticipants"));
                    break;

                case 131:
                    // Runs the cleanup whatever the result code is.
                    conversationsRecyclerAdapter.CleanupConversation.Invoke();
                    break;
            }
        }

        private void CheckBlankStateView()
        {
            // With items present the blank view is only hidden, never created.
            if (conversationsRecyclerAdapter.ItemCount > 0)
            {
                if (blankStateView != null)
                {
                    blankStateView.Visibility = ViewStates.Gone;
                }

                return;
            }

            if (blankStateView == null)
            {
                var inflater = LayoutInflater.From(Activity);
                blankStateView = ApplicationUtilities.GetBlankStateView(inflater, Resource.Drawable.start_conversation, "ChatStartConversation".Tr("Start a conversation."));

	            // The blank view is attached only when the root is a RelativeLayout, and at index
	            // 0 so it draws beneath the list.
	            if (View is RelativeLayout rootLayout)
				{
					var p = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
		            p.AddRule(LayoutRules.CenterHorizontal);
					// Top margin is twice the search_margin dimension, converted to whole pixels.
					p.TopMargin = 2 * (int)Activity.Resources.GetDimension(Resource.Dimension.search_margin);
					blankStateView.LayoutParameters = p;
					rootLayout.AddView(blankStateView, 0);
				}
            }

            blankStateView.Visibility = ViewStates.Visible;
        }

		/// <summary>
		/// Uses the view model set in OnActivityCreated; a refresh gesture before that point would
		/// find conversationsVM still null.
		/// </summary>
		void DoRefresh(object sender, EventArgs e)
		{
			// The spinner is stopped when ForceSync emits or errors. If it completes with no
			// value, the spinner stays on.
			conversationsVM.ForceSync().ObserveOn(SynchronizationContext.Current).Subscribe(_ =>
			{
				swlConversations.Refreshing = false;
			}, ex =>
			{
				swlConversations.Refreshing = false;
			});
		}
    }
}
