// The app's conversation screen (missing from the first commit; only the members its helper classes use, written from them).
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading;
using Android.App;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using chat.Droid.App.Common;
using chat.Droid.App.Common.Extensions;
using chat.Droid.App.Conversation.Adapters;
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

        private ConversationVM vm;
        private RecyclerView rvMessages;
        private ConversationMessagesAdapter messagesAdapter;
        private EditText etMessage;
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
            if (IsFinishing)
            {
                return;
            }

            vm = ViewModelFactory.CreateConversationVM(Intent.GetStringExtra("conversationId"));
            var conversation = vm.Conversation;
            if (conversation == null)
            {
                Finish();
                return;
            }

            SetContentView(Resource.Layout.conversation_activity);
            this.SetupToolbar(conversation.Extra?.Name ?? conversation.ParticipantsAsString);

            rvMessages = FindViewById<RecyclerView>(Resource.Id.rv_messages);
            rvMessages.SetLayoutManager(new LinearLayoutManager(this) {StackFromEnd = true});
            messagesAdapter = new ConversationMessagesAdapter(this, vm);
            rvMessages.SetAdapter(messagesAdapter);

            etMessage = FindViewById<EditText>(Resource.Id.et_message);
            FindViewById(Resource.Id.iv_send).Click += (sender, args) =>
            {
                vm.MessageText = etMessage.Text;
                vm.Send();
                etMessage.Text = "";
            };
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (IsFinishing)
            {
                return;
            }
            messagesSubscription = vm.WhenMessagesChanged.ObserveOn(SynchronizationContext.Current).Subscribe(_ => ShowMessages());
            ShowMessages();
        }

        protected override void OnResume()
        {
            base.OnResume();
            IsOpeningAttachment = false;
        }

        protected override void OnStop()
        {
            messagesSubscription?.Dispose();
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            vm?.Dispose();
            base.OnDestroy();
        }

        /// <summary>
        /// Shows the messages as they are now, the newest in view, and counts them as read.
        /// </summary>
        private async void ShowMessages()
        {
            var messages = vm.Messages;
            await messagesAdapter.ReceiveMostRecentUpdates(messages, () => rvMessages.ScrollToPosition(Math.Max(0, messages.Count - 1)));
            vm.MarkRead();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        public void SetAttachmentsTitleToolbar(int state, int type)
        {
            throw new NotImplementedException();
        }

        public void CloseAttachmentsToolbar()
        {
            throw new NotImplementedException();
        }

        public void NotifyAttachmentsChanged(List<IAttachment> attachments)
        {
            throw new NotImplementedException();
        }
    }
}
