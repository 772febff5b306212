// The app's conversation screen (missing from the first commit; only the members its helper classes use, written from them).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using chat.Droid.App.Common;
using chat.Droid.App.Common.Extensions;
using chat.Droid.App.Common.Helpers;
using chat.Droid.App.Conversation.Adapters;
using chat.Droid.App.Main.Fragments;
using chat.Droid.Framework;
using chat.Shared.ViewModels;
using CalraRen.Chat;
using CalraRen.Chat.Model;
using CalraRen.Chat.UI.Chat;

namespace chat.Droid.App.Conversation
{
    /// <summary>
    /// One conversation: messages, sending, attachments, stickers, GIFs and the self-destruct
    /// timer. Its adapters, listeners and fragments read and set the state below.
    /// </summary>
    [Activity(Label = "ConversationActivity", Theme = "@style/DraneNexTheme")]
    public class ConversationActivity : EvdavanBaseActivity
    {
        /// <summary>
        /// Set when a message's participant is removed on the group details screen.
        /// </summary>
        public static bool DidDeleteParticipant { get; set; }

        /// <summary>
        /// The attachment tab shown in the bottom sheet; passed back to SetAttachmentsTitleToolbar.
        /// </summary>
        public static int CurrentType { get; set; }

        /// <summary>
        /// Only a request code; it must differ from the ConversationsHelper codes in
        /// OnActivityResult's switch, as the compiler refuses equal case labels. That GifsPage is
        /// also 20 ties nothing together.
        /// </summary>
        private const int PickFromDevice = 20;
        /// <summary>
        /// GIFs asked for per request; the scroll listener also uses it to tell a full last page
        /// from a short one.
        /// </summary>
        private const int GifsPage = 20;

        /// <summary>
        /// The picked device files; the to-be-sent adapter is given this same list, and sending
        /// clears it.
        /// </summary>
        private readonly List<IAttachment> attachments = new List<IAttachment>();
        private readonly System.Collections.ObjectModel.ObservableCollection<GifViewModel> gifs =
            new System.Collections.ObjectModel.ObservableCollection<GifViewModel>();
        private ConversationVM vm;
        private RecyclerView rvMessages;
        private ConversationMessagesAdapter messagesAdapter;
        private EditText etMessage;
        private EditText etGifSearch;
        private RelativeLayout rlToolbarsMessage;
        private RecyclerView rvAttachments;
        private ToBeSentAttachmentsRecyclerAdapter toBeSentAdapter;
        private BottomSheetBehavior attachmentSheet;
        private RecyclerClickListener attachmentClicks;
        private ConversationTimerToolbarFragment timerFragment;
        private IDisposable messagesSubscription;

        public IConversation ConversationVm => vm;

        public RelativeLayout RlConversationAttachmentPicker { get; private set; }

        /// <summary>
        /// Sticker key to its picture file and name.
        /// </summary>
        public IDictionary<string, (string stickerPath, string stickerName)> StickerCache => ChatApp.Instance.Cache.StickerCache;

        public bool IsLandscape => Resources.DisplayMetrics.WidthPixels > Resources.DisplayMetrics.HeightPixels;

        /// <summary>
        /// Set while an attachment viewer is being opened; cleared when this screen resumes.
        /// </summary>
        public bool IsOpeningAttachment { get; set; }

        /// <summary>
        /// Set while a sticker or GIF is being sent; cleared when the attachment sheet hides.
        /// </summary>
        public bool IsStickerSent { get; set; }

        public int? RestorePosition { get; set; }

        public IParcelable LayoutMgrSavedState { get; set; }

        public int? PortraitOldBottom { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Nothing is built when the base class is already finishing; OnStart checks this
            // again, OnPause checks etMessage for null and OnDestroy checks vm.
            if (IsFinishing)
            {
                return;
            }

            // Search starts it for contacts instead: their conversation, as a tap on a contact opens it.
            vm = ViewModelFactory.CreateConversationVM(Intent.GetStringExtra("conversationId") ?? (Intent.GetStringArrayExtra("newParticipants") is string[] ids
                ? ChatApp.Instance.ContactsManager.GetConversationFor(ids) : null));
            var conversation = vm.Conversation;
            // No conversation for the id or participants: the screen closes before any layout is
            // set.
            if (conversation == null)
            {
                Finish();
                return;
            }

            SetContentView(Resource.Layout.conversation_activity);
            this.SetupToolbar(conversation.Extra?.Name ?? conversation.ParticipantsAsString);

            rvMessages = FindViewById<RecyclerView>(Resource.Id.rv_messages);
            // StackFromEnd keeps a short list at the bottom, next to the input.
            rvMessages.SetLayoutManager(new LinearLayoutManager(this) {StackFromEnd = true});
            messagesAdapter = new ConversationMessagesAdapter(this, vm);
            rvMessages.SetAdapter(messagesAdapter);

            etMessage = FindViewById<EditText>(Resource.Id.et_message);
            etMessage.Text = conversation.Draft;
            FindViewById(Resource.Id.iv_send).Click += (sender, args) =>
            {
                // The text goes to vm before Send reads it; the field and the chosen attachments
                // are cleared only after sending.
                vm.MessageText = etMessage.Text;
                vm.Send();
                etMessage.Text = "";
                attachments.Clear();
                toBeSentAdapter.ToBeSentMessages.Clear();
                toBeSentAdapter.NotifyDataSetChanged();
                FindViewById(Resource.Id.fl_to_be_sent).Visibility = ViewStates.Gone;
            };

            rlToolbarsMessage = FindViewById<RelativeLayout>(Resource.Id.rl_message_toolbars);
            RlConversationAttachmentPicker = FindViewById<RelativeLayout>(Resource.Id.rl_conversation_attachment_picker);
            rvAttachments = FindViewById<RecyclerView>(Resource.Id.rv_attachments);
            rvAttachments.SetLayoutManager(new LinearLayoutManager(this, LinearLayoutManager.Horizontal, false));
            var rvToBeSent = FindViewById<RecyclerView>(Resource.Id.rv_to_be_sent);
            rvToBeSent.SetLayoutManager(new LinearLayoutManager(this, LinearLayoutManager.Horizontal, false));
            toBeSentAdapter = new ToBeSentAttachmentsRecyclerAdapter(this, FindViewById<FrameLayout>(Resource.Id.fl_to_be_sent), rlToolbarsMessage, attachments);
            rvToBeSent.SetAdapter(toBeSentAdapter);

            attachmentSheet = BottomSheetBehavior.From(RlConversationAttachmentPicker);
            // Starts hidden; it opens only through ShowAttachments.
            attachmentSheet.State = BottomSheetBehavior.StateHidden;
            attachmentSheet.SetBottomSheetCallback(new HelperClasses.BottomSheetCallback(this, rvMessages, rlToolbarsMessage));
            // The numbers are the sheet's sources, as ShowAttachments and CurrentType use them: 1
            // gallery, 2 stickers, 4 GIFs.
            FindViewById(Resource.Id.iv_attach).Click += (sender, args) => ShowAttachments(1);
            FindViewById(Resource.Id.tv_attach_gallery).Click += (sender, args) => ShowAttachments(1);
            FindViewById(Resource.Id.tv_attach_stickers).Click += (sender, args) => ShowAttachments(2);
            FindViewById(Resource.Id.tv_attach_gifs).Click += (sender, args) => ShowAttachments(4);
            FindViewById(Resource.Id.tv_attach_device).Click += (sender, args) =>
            {
                var pick = new Intent(Intent.ActionGetContent);
                pick.SetType("*/*");
                pick.PutExtra(Intent.ExtraMimeTypes, new[] {"image/*", "video/*"});
                pick.PutExtra(Intent.ExtraAllowMultiple, true);
                StartActivityForResult(pick, PickFromDevice);
            };
            etGifSearch = FindViewById<EditText>(Resource.Id.et_gif_search);
            // Each change of search text starts again from offset 0.
            etGifSearch.TextChanged += (sender, args) => LoadGifs(true);
            rvAttachments.AddOnScrollListener(new HelperClasses.GifScrollMoreListener(() =>
            {
                // More is asked for only on the GIF tab and only when the count is a whole number
                // of pages: 40 asks from offset 40, while 37 means the last page came short. A
                // count of 0 also passes.
                if (CurrentType == 4 && gifs.Count % GifsPage == 0)
                {
                    LoadGifs(false);
                }
            }));

            // The timer toolbar sets the self-destruct time of the messages sent next.
            FindViewById(Resource.Id.iv_timer).Click += (sender, args) =>
            {
                var transaction = SupportFragmentManager.BeginTransaction();
                // Each tap toggles: the first adds the toolbar, the next removes it and resets the
                // timer to 0 minutes.
                if (timerFragment == null)
                {
                    timerFragment = new ConversationTimerToolbarFragment();
                    transaction.Add(Resource.Id.fl_timer_toolbar, timerFragment);
                }
                else
                {
                    transaction.Remove(timerFragment);
                    timerFragment = null;
                    vm.MinutesToDestroy = 0;
                }
                transaction.Commit();
                // After removal the adapter is given null.
                toBeSentAdapter.SetTimerFragment(timerFragment);
            };

            // Attachments forwarded from the gallery or the attachment viewer go out as the screen opens.
            if (savedInstanceState == null && Intent.GetStringArrayExtra("AttachmentIds") is string[] forwarded)
            {
                vm.ForwardAttachments(forwarded);
            }
        }

        /// <summary>
        /// Opens the attachment sheet on a source: 1 the private gallery, 2 stickers, 4 GIFs.
        /// </summary>
        private void ShowAttachments(int type)
        {
            CurrentType = type;
            // Stickers pass no items; the GIF tab gets the shared collection that LoadGifs fills.
            object items = type == 1 ? (object) ChatApp.Instance.Sync.Storage.GetAllGalleryItems() : type == 4 ? gifs : null;
            var adapter = new AttachmentsRecyclerAdapter(this, type, items, toBeSentAdapter);
            rvAttachments.SetAdapter(adapter);
            // The previous listener is removed first; otherwise each opening would add one more
            // and a tap would be handled once per listener.
            if (attachmentClicks != null)
            {
                rvAttachments.RemoveOnItemTouchListener(attachmentClicks);
            }
            attachmentClicks = new RecyclerClickListener(this,
                new RecyclerItemClickListeners.AttachmentItemClickListener(this, attachments, adapter, toBeSentAdapter, attachmentSheet, type));
            rvAttachments.AddOnItemTouchListener(attachmentClicks);
            toBeSentAdapter.SetGalleryType(rvAttachments, type);
            attachmentSheet.State = BottomSheetBehavior.StateCollapsed;
            SetAttachmentsTitleToolbar(attachmentSheet.State, type);
            // GIFs are fetched on the first opening only; later openings show what is already
            // loaded.
            if (type == 4 && gifs.Count == 0)
            {
                LoadGifs(true);
            }
        }

        /// <summary>
        /// The GIF service's results for the search text, from the start or the next page.
        /// </summary>
        private async void LoadGifs(bool fromStart)
        {
            // offset is the count already shown: the third page of 20 asks from 40; a new search
            // asks from 0.
            var answer = await ChatApp.Instance.EvdavanApp.Command("gifs", new {query = etGifSearch.Text, offset = fromStart ? 0 : gifs.Count, limit = GifsPage});
            // The old results are cleared only once the reply has arrived, so they stay visible
            // meanwhile.
            if (fromStart)
            {
                gifs.Clear();
            }
            foreach (var gif in answer["gifs"])
            {
                gifs.Add(new GifViewModel(gif.Value<string>("url"), 100, 30));
            }
            (rvAttachments.GetAdapter() as AttachmentsRecyclerAdapter)?.RefreshData(gifs);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // A cancelled picker or screen returns here; data is read only for Ok.
            if (resultCode != Result.Ok)
            {
                return;
            }
            switch (requestCode)
            {
                case PickFromDevice:
                    // A single pick comes in Data; several come in ClipData, which then holds them
                    // all.
                    var uris = data.ClipData == null
                        ? new[] {data.Data}
                        : Enumerable.Range(0, data.ClipData.ItemCount).Select(i => data.ClipData.GetItemAt(i).Uri).ToArray();
                    foreach (var uri in uris)
                    {
                        // Attachments are read from files, as the device's gallery gives them: a
                        // picked item is copied into the cache first.
                        var type = ContentResolver.GetType(uri);
                        // An unknown type (null) counts as not an image.
                        var isImage = type?.StartsWith("image") == true;
                        // A media store URI ends in the item's id, not its name: the copy takes the extension of its type.
                        var name = uri.LastPathSegment + (System.IO.Path.HasExtension(uri.LastPathSegment) ? "" : "." + Android.Webkit.MimeTypeMap.Singleton.GetExtensionFromMimeType(type));
                        // The new GUID prefix keeps two picks of the same name from overwriting
                        // each other in the cache.
                        var file = new Java.IO.File(CacheDir, Guid.NewGuid().ToString("N") + "_" + name);
                        using (var input = ContentResolver.OpenInputStream(uri))
                        using (var output = System.IO.File.Create(file.AbsolutePath))
                        {
                            input.CopyTo(output);
                        }
                        // Only images get a thumbnail; a file SkiaSharp cannot decode gives null.
                        var thumbnail = isImage ? SkiaSharp.SKBitmap.Decode(file.AbsolutePath)?.GetThumbnail() : null;
                        var attachment = new ContentAttachment(this, Android.Net.Uri.FromFile(file), thumbnail, true, isImage);
                        attachments.Add(attachment);
                        // attachments.Count - 1 is the index of the attachment just added.
                        toBeSentAdapter.AddPreparedAttachment(0, attachments.Count - 1, attachment);
                    }
                    // Every attachment chosen so far goes to vm, not only this pick's.
                    vm.AddAttachments(attachments);
                    CloseAttachmentsToolbar();
                    break;
                case ConversationsHelper.AddParticipant:
                    // No participants returned counts as none.
                    vm.AddContacts(data.GetStringArrayExtra("newParticipants") ?? new string[0]);
                    // Set again because a conversation without a name is titled by its
                    // participants, who have just changed.
                    this.SetToolbarTitle(vm.Conversation.Extra?.Name ?? vm.Conversation.ParticipantsAsString);
                    break;
                case ConversationsHelper.LeaveRequestedFromGroupList:
                    Finish();
                    break;
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (IsFinishing)
            {
                return;
            }
            // Updates arrive on the UI thread's context captured here; subscribing in OnStart and
            // disposing in OnStop means a stopped screen gets none.
            messagesSubscription = vm.WhenMessagesChanged.ObserveOn(SynchronizationContext.Current).Subscribe(_ => ShowMessages());
            // Shows the current messages at once rather than waiting for the first change.
            ShowMessages();
        }

        protected override void OnResume()
        {
            base.OnResume();
            IsOpeningAttachment = false;
        }

        /// <summary>
        /// What is written and not sent stays as the conversation's draft.
        /// </summary>
        protected override void OnPause()
        {
            if (etMessage != null)
            {
                // vm keeps the text as the conversation's draft; etMessage is null when OnCreate
                // ended early.
                vm.MessageText = etMessage.Text;
            }
            base.OnPause();
        }

        protected override void OnStop()
        {
            messagesSubscription?.Dispose();
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            // vm is null when OnCreate ended before making it.
            vm?.Dispose();
            base.OnDestroy();
        }

        /// <summary>
        /// Shows the messages as they are now, the newest in view, and counts them as read.
        /// </summary>
        private async void ShowMessages()
        {
            var messages = vm.Messages;
            // Scrolls once the adapter has taken the update; Math.Max gives 0 rather than -1 for
            // an empty list.
            await messagesAdapter.ReceiveMostRecentUpdates(messages, () => rvMessages.ScrollToPosition(Math.Max(0, messages.Count - 1)));
            // Marked read only after the messages are shown.
            vm.MarkRead();
            vm.MarkOpened(messages);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.conversation_menu, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    // Goes through OnBackPressed, so an open sheet closes first, as with the back
                    // key.
                    OnBackPressed();
                    return true;
                case Resource.Id.action_details:
                    ConversationsHelper.NavigateToDetail(vm, this, null);
                    return true;
                case Resource.Id.action_add_people:
                    ConversationsHelper.AddParticipants(false, this, null);
                    return true;
                case Resource.Id.action_retract_messages:
                    vm.RetractSentMessages(true);
                    return true;
                case Resource.Id.action_leave:
                    ChatApp.Instance.ContactsManager.LeaveConversation(vm.Conversation.Id);
                    Finish();
                    return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// The sheet's source tabs show while it is open, the writing toolbar while it is hidden.
        /// </summary>
        public void SetAttachmentsTitleToolbar(int state, int type)
        {
            // Any state but hidden counts as open, collapsed as well as expanded.
            var open = state != BottomSheetBehavior.StateHidden;
            FindViewById(Resource.Id.rl_toolbars_message).Visibility = open ? ViewStates.Visible : ViewStates.Gone;
            FindViewById(Resource.Id.included_expand_message_toolbars).Visibility = open ? ViewStates.Gone : ViewStates.Visible;
            // The GIF search field shows only on the GIF tab of an open sheet.
            etGifSearch.Visibility = open && type == 4 ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// A long press shows who has read one of the user's messages, or another's picture zoomed.
        /// </summary>
        public void OpenMessage(ChatMessage message)
        {
            var store = ApplicationUtilities.GetInstance(this);
            // The user's own messages open their details whatever they hold; of others' messages,
            // only images open, zoomed; the rest do nothing.
            if (vm.IsMessageFromMe(message))
            {
                // The objects go into the app's store and only their keys into the Intent; the
                // background is a snapshot of this screen.
                var intent = new Intent(this, typeof(MessageDetail.MessageDetailActivity))
                    .PutExtra(MessageDetail.MessageDetailActivity.BgKey, store.SaveObject(this.SnapBackgroundView(FindViewById(Resource.Id.container))))
                    .PutExtra(MessageDetail.MessageDetailActivity.MessageKey, store.SaveObject(message))
                    .PutExtra(MessageDetail.MessageDetailActivity.ConversationVmKey, store.SaveObject(vm));
                StartActivity(intent);
            }
            else if (message.Attachment?.AttachmentType() == ChatAttachmentType.Image)
            {
                StartActivity(new Intent(this, typeof(ImagePreview.ExpandedImageActivity))
                    .PutExtra(ImagePreview.ExpandedImageActivity.FileNameGuidKey, message.Attachment.Id)
                    .PutExtra(ImagePreview.ExpandedImageActivity.ImgStreamKey, store.SaveObject(vm.GetImage(message.Attachment))));
            }
        }

        public void CloseAttachmentsToolbar()
        {
            attachmentSheet.State = BottomSheetBehavior.StateHidden;
        }

        /// <summary>
        /// The attachments chosen so far go with the next message.
        /// </summary>
        public void NotifyAttachmentsChanged(List<IAttachment> chosen)
        {
            vm.AddAttachments(chosen);
        }

        public override void OnBackPressed()
        {
            // Back first closes an open sheet; only with the sheet hidden does the screen close.
            if (attachmentSheet.State != BottomSheetBehavior.StateHidden)
            {
                CloseAttachmentsToolbar();
                return;
            }
            base.OnBackPressed();
        }
    }
}
