// The app's conversation screen (missing from the first commit; only the members its helper classes use, written from them).
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Widget;
using chat.Droid.App.Common;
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

        public IConversation ConversationVm { get; private set; }

        public RelativeLayout RlConversationAttachmentPicker { get; private set; }

        /// <summary>
        /// Sticker key to its picture file and name.
        /// </summary>
        public IDictionary<string, (string stickerPath, string stickerName)> StickerCache =>
            throw new NotImplementedException();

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

            // Showing and sending the conversation's messages is the conversation job.
            throw new NotImplementedException();
        }

        protected override void OnResume()
        {
            base.OnResume();
            IsOpeningAttachment = false;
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
