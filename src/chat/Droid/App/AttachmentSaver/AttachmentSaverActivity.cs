/*
 * Shows a conversation's attachments as a horizontal, one-page-at-a-time pager that opens on a
 * chosen message. The caller stores the message data, the conversation view model and a background
 * drawable with ApplicationUtilities and puts only the returned keys in the intent. OnCreate reads
 * those keys back and builds the pager over ConversationAttachments. The pager's visible item is
 * reported back through SetOnScrolledPosition, which rebuilds the menu. Menu actions save, delete,
 * favorite or forward that item, and OnStart's subscription closes the screen or reloads the list
 * when messages are deleted elsewhere.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using chat.Droid.App.Common;
using chat.Droid.App.Common.Adapters;
using chat.Droid.App.Common.Extensions;
using chat.Droid.App.Common.Views;
using chat.Droid.App.Conversation;
using chat.Droid.App.ImagePreview;
using chat.Droid.Framework;
using CalraRen.Chat;
using CalraRen.Chat.Model;
using CalraRen.Chat.UI.Chat;
using CalraRen.Chat.UI.Chat.Contacts;
using CalraRen.Chat.Utils;
using Exception = System.Exception;

namespace chat.Droid.App.AttachmentSaver
{
    /// <summary>
    /// The KeyboardHidden configuration change is handled by the activity itself, so a keyboard
    /// toggle does not recreate it.
    /// </summary>
    [Activity(
        Label = "AttachmentSaverActivity",
        Theme = "@style/DraneNexTheme",
        ConfigurationChanges = ConfigChanges.KeyboardHidden)]
    public class AttachmentSaverActivity : EvdavanBaseActivity
    {
        /// <summary>
        /// The same three key names are used for intent extras and for the saved-state bundle.
        /// </summary>
        private const string DataGuidKey = "dataGuid";
        private const string ConversationVmGuidKey = "conversationVMGuid";
        private const string BgKey = "bg";
        /// <summary>
        /// Request code for the contact pick started by the forward action; OnActivityResult only
        /// acts on results with this code.
        /// </summary>
        private const int ContactListResult = 105;
        /// <summary>
        /// This view model is also handed to the adapter. The deletion check, save, delete and
        /// forward all act on the media it holds.
        /// </summary>
        private readonly IMedia mediaVm = ViewModelFactory.CreateMediaVM();
        private readonly CompositeDisposable disposables = new CompositeDisposable();
        /// <summary>
        /// Assigning a new Disposable disposes the previous one, which lets OnStart resubscribe
        /// without stacking observers.
        /// </summary>
        private readonly SerialDisposable messagesSubscription = new SerialDisposable();

        private CoordinatorLayout clContainer;
        private ConversationVM cVmFromIntent;
        private ChatMessageData chatMsgDataFromIntent;
        private RecyclerView rvSlider;
        private MediaRecylerPagerAdapter<ChatMessageData> mediaRecylerPagerAdapter;
        private string dataGuidKey;
        private string vmGuidKey;
        private string bgKey;
        /// <summary>
        /// Last page index reported through SetOnScrolledPosition. It is used to scroll back to the
        /// same page after the list is reloaded.
        /// </summary>
        private int currentScrolledPosition;

        /// <summary>
        /// The objects themselves do not go into the intent. Each one is saved, and the key string
        /// that comes back is stored under its extra name for OnCreate to resolve.
        /// </summary>
        public static Intent NewIntent(Context context, ChatMessageData data, IConversation conversationVm, BitmapDrawable bd)
        {
            var newIntent = new Intent(context, typeof(AttachmentSaverActivity));
            newIntent.PutExtra(DataGuidKey, ApplicationUtilities.GetInstance(context).SaveObject(data));
            newIntent.PutExtra(ConversationVmGuidKey, ApplicationUtilities.GetInstance(context).SaveObject(conversationVm));
            newIntent.PutExtra(BgKey, ApplicationUtilities.GetInstance(context).SaveObject(bd));

            return newIntent;
        }

        protected override void OnStart()
        {
            base.OnStart();
            // The subscription is made on every OnStart and replaces the one before, so only one
            // observer is active at a time, also while the screen is stopped.
            messagesSubscription.Disposable = cVmFromIntent.WhenMessagesChanged.ObserveOn(SynchronizationContext.Current).Subscribe(x =>
                 {
                     foreach (var update in x)
                     {
                         // A delete update only passes this check once its id has left
                         // ConversationAttachments. Non-delete updates, and deletes whose
                         // attachment is still listed, are skipped.
                         if (update.Type != UpdateType.Delete ||
                             cVmFromIntent.ConversationAttachments.FirstOrDefault(y => y.Id == update.Id) != null)
                             continue;
                         // If the deleted message is the one being shown, the screen closes.
                         // Otherwise the list is rebuilt and the previous page position is
                         // restored.
                         if (mediaVm.AsChatMessageData.Id == update.Id)
                             Finish();
                         else
                         {
                             mediaRecylerPagerAdapter.ReloadData(cVmFromIntent.ConversationAttachments.ToList());
                             rvSlider.ScrollToPosition(currentScrolledPosition);
                         }
                     }
                 });
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The subscription is disposed here, so no message updates reach views after
            // destruction.
            messagesSubscription.Dispose();
            disposables.Dispose();
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // If the activity is already finishing after base setup, none of the views or data
            // below are set up.
            if (IsFinishing)
            {
                return;
            }

            SetContentView(Resource.Layout.AttachmentSaverActivity);
            this.SetupToolbar("ChatPreview".Tr(), -1, true);

            clContainer = FindViewById<CoordinatorLayout>(Resource.Id.clContainer);

            // OnSaveInstanceState writes keys from fresh SaveObject calls, so after recreation
            // those keys are read instead of the original intent's.
            if (savedInstanceState != null)
            {
                dataGuidKey = savedInstanceState.GetString(DataGuidKey);
                vmGuidKey = savedInstanceState.GetString(ConversationVmGuidKey);
                bgKey = savedInstanceState.GetString(BgKey);
            }
            else
            {
                dataGuidKey = Intent.GetStringExtra(DataGuidKey);
                vmGuidKey = Intent.GetStringExtra(ConversationVmGuidKey);
                bgKey = Intent.GetStringExtra(BgKey);
            }

            chatMsgDataFromIntent = ApplicationUtilities.GetInstance(this).RetrieveObject<ChatMessageData>(dataGuidKey);
            cVmFromIntent = ApplicationUtilities.GetInstance(this).RetrieveObject<ConversationVM>(vmGuidKey);
            // The adapter gets a snapshot list; later changes only appear through ReloadData.
            mediaRecylerPagerAdapter = new MediaRecylerPagerAdapter<ChatMessageData>(cVmFromIntent.ConversationAttachments.ToList(), cVmFromIntent, mediaVm)
            {
                Activity = this
            };

            rvSlider = FindViewById<RecyclerView>(Resource.Id.rvSlider);
            // With no item animator, ReloadData swaps pages without change animations.
            rvSlider.SetItemAnimator(null);
            rvSlider.SetAdapter(mediaRecylerPagerAdapter);
            var imagesLayoutManager = new ImageRecylerPagerAdapterViewHolder.MediaLayoutManager(this,
                LinearLayoutManager.Horizontal, false)
            {
                IsScrollEnabled = true
            };
            rvSlider.SetLayoutManager(imagesLayoutManager);

            // IndexOf gives -1 if the opened message is not in the list. scrollToIndex ignores
            // both -1 and 0, so in those cases the pager stays on the first page.
            var idx = cVmFromIntent.ConversationAttachments.ToList().IndexOf(chatMsgDataFromIntent);
            // Tells the adapter which position was opened; the delayed check below resets it to
            // -1.
            mediaRecylerPagerAdapter.AtReceivedPosition = idx;
            scrollToIndex(idx);
            // 250 ms after setup, if the adapter still has LoadCorrectData set, the event is
            // reported to App Center with device details. The flag and received position are then
            // cleared and the scroll to the opened item is repeated.
            rvSlider.PostDelayed(() =>
            {
                if (mediaRecylerPagerAdapter.LoadCorrectData)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(new Exception(
                        $"Needed delay loading media from AttachmentSaverActivity, " +
                        $"Manufacturer: {Build.Manufacturer}, " +
                        $"Model: {Build.Model}, " +
                        $"Version: {Build.VERSION.Sdk}"));

                    mediaRecylerPagerAdapter.LoadCorrectData = false;
                    mediaRecylerPagerAdapter.AtReceivedPosition = -1;
                    scrollToIndex(idx);
                }
            }, 250);

            // This local function can be called above its declaration, as C# allows for local
            // functions.
            void scrollToIndex(int index)
            {
                if (index > 0)
                {
                    rvSlider.ScrollToPosition(index);
                }
            }

            // PagerSnapHelper makes each fling settle on a single whole page.
            new PagerSnapHelper().AttachToRecyclerView(rvSlider);

            var drawable = ApplicationUtilities.GetInstance(this).RetrieveObject<BitmapDrawable>(bgKey);
            clContainer.Background = drawable;
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            // The current message is saved, not the one first passed in, so a recreated screen
            // reopens on the last viewed page via IndexOf in OnCreate.
            outState.PutString(DataGuidKey, ApplicationUtilities.GetInstance(this).SaveObject(chatMsgDataFromIntent));
            outState.PutString(ConversationVmGuidKey, ApplicationUtilities.GetInstance(this).SaveObject(cVmFromIntent));
            // The background is taken from the container, so the same drawable is restored after
            // recreation.
            outState.PutString(BgKey, ApplicationUtilities.GetInstance(this).SaveObject(clContainer.Background));
        }

        public void SetOnScrolledPosition(int position, ChatMessageData messageData)
        {
            currentScrolledPosition = position;
            chatMsgDataFromIntent = messageData;
            // Invalidating the menu makes OnCreateOptionsMenu run again for the newly shown
            // message, whose MinutesToDestroy can change which items appear.
            InvalidateOptionsMenu();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // When saving is disabled, the zoomed-preview menu is used. If the message also has a
            // non-zero MinutesToDestroy, favorite and forward are removed; for example,
            // MinutesToDestroy 5 with IsSaveEnabled false leaves neither item.
            MenuInflater.Inflate(!mediaVm.IsSaveEnabled ? Resource.Menu.attachment_saver_menu_zoomed_preview : Resource.Menu.attachment_saver_menu, menu);
            if (chatMsgDataFromIntent.MinutesToDestroy != 0 && !mediaVm.IsSaveEnabled)
            {
                menu.RemoveItem(Resource.Id.action_favorite);
                menu.RemoveItem(Resource.Id.action_forward);
            }
            ApplicationUtilities.SetMenuIconColors(menu, this);
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // The toolbar's up button behaves like the back button.
                case Android.Resource.Id.Home:
                    OnBackPressed();
                    break;
                case Resource.Id.action_save:
                    mediaVm.SaveToGallery();
                    // A saved attachment is not offered for saving again.
                    InvalidateOptionsMenu();
                    // The conversation is refreshed before reloading so the adapter gets the
                    // updated attachment list, then the same page is shown again.
                    cVmFromIntent.Refresh();
                    mediaRecylerPagerAdapter.ReloadData(cVmFromIntent.ConversationAttachments.ToList());
                    rvSlider.ScrollToPosition(currentScrolledPosition);
                    break;
                case Resource.Id.action_delete:
                    // The dialog's observable yields a bool, and Where passes only true, so
                    // deletion runs only when the user confirms.
                    DialogHelper.YesNoDialog(
                        this,
                        "ChatDeleteMessage".Tr("Delete Message(s)"),
                        "ChatDeleteMessageConfirmation".Tr(),
                        "Delete".Tr(),
                        "Cancel".Tr(),
                        true
                    ).Where(x => x).Subscribe(_ =>
                    {
                        mediaVm.Delete(cVmFromIntent);
                        cVmFromIntent.Refresh();
                        var list = cVmFromIntent.ConversationAttachments.ToList();
                        mediaRecylerPagerAdapter.ReloadData(list);
                        // If the last page was deleted, the position now equals the new count and
                        // steps back one. For example, with 3 items viewing index 2, deleting
                        // leaves 2 items, so the position becomes 1.
                        if (currentScrolledPosition == list.Count)
                        {
                            currentScrolledPosition = list.Count - 1;
                        }

                        rvSlider.ScrollToPosition(currentScrolledPosition);
                    });
                    break;
                case Resource.Id.action_favorite:
                    cVmFromIntent.FavoriteMedia(chatMsgDataFromIntent.Attachment);
                    // The shown message's index locates its view holder so the adapter can flip
                    // the favorite marker on that page.
                    var index = cVmFromIntent.ConversationAttachments.ToList().IndexOf(chatMsgDataFromIntent);
                    mediaRecylerPagerAdapter.ToggleFavoriteVisibility(rvSlider.FindViewHolderForAdapterPosition(index));
                    break;
                case Resource.Id.action_forward:
                    var searchActivity = new Intent(this, typeof(Common.SharedScreens.SearchActivity));
                    // The search screen is asked to return contacts; the chosen list comes back in
                    // OnActivityResult under ContactListResult.
                    searchActivity.PutExtra("ReturnContacts", true);
                    StartActivityForResult(searchActivity, ContactListResult);
                    break;
                case Resource.Id.media_save:
                    break;
                case Resource.Id.media_slide_show:
                    break;
            }

            // The base handler is called for every item, including the ones handled above.
            return base.OnOptionsItemSelected(item);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // Only a successful result from the contact pick with a non-empty list continues.
            if (requestCode == ContactListResult && resultCode == Result.Ok)
            {
                if (data != null)
                {
                    var contactList = data.GetStringArrayListExtra("ReturnedContactList");
                    if (contactList != null && contactList.Count > 0)
                    {
                        // A conversation is looked up for the chosen contacts, then opened with
                        // the current attachment's id passed as a one-element array.
                        var conversationId =
                            ChatApp.Instance.ContactsManager.GetConversationFor(contactList.ToArray());

                        var conversation = new Intent(this, typeof(ConversationActivity));
                        conversation.PutExtra("conversationId", conversationId);
                        conversation.PutExtra("AttachmentIds", new[] {mediaVm.Attachment.Id});
                        StartActivity(conversation);
                    }
                }
            }

            base.OnActivityResult(requestCode, resultCode, data);
        }
    }
}
