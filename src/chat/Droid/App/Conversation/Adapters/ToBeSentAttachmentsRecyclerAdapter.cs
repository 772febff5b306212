/*
 * Keeps the strip of attachments picked for sending in step with the gallery pickers and the
 * activity. Each entry in ToBeSentMessages records the picker type, the item's position in that
 * picker and the attachment. AddPreparedAttachment and RemovePreparedAttachment change this list,
 * notify the RecyclerView and tell the activity. A cancel tap on a row goes through OnCancelClick,
 * which also drops the matching attachment from the attachments list, hands that list back to the
 * view model and unchecks the item's checkbox in the gallery the type points to.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Graphics.Drawables;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using chat.Droid.App.Common.Extensions;
using chat.Droid.Framework;
using CalraRen.Chat.Model;
using SkiaSharp.Views.Android;

namespace chat.Droid.App.Conversation.Adapters
{
    public class ToBeSentAttachmentsRecyclerAdapter : RecyclerView.Adapter
    {
        private readonly FrameLayout flAttachmentsToBeSent;
        private readonly RelativeLayout rlMessageToolbars;
        private readonly List<IAttachment> attachments;

        /// <summary>
        /// The outer key is the picker type (0 device gallery, 1 chat gallery, as in
        /// SetGalleryType). The inner pair holds the checked position in that picker and the
        /// attachment. A row's index here equals its adapter position.
        /// </summary>
        public List<KeyValuePair<int, KeyValuePair<int, IAttachment>>> ToBeSentMessages =
            new List<KeyValuePair<int, KeyValuePair<int, IAttachment>>>();

        internal ConversationActivity activity;
        private RecyclerView rvChatGallery;
        private RecyclerView rvDeviceGallery;
        private Fragment timerFragment;

        public ToBeSentAttachmentsRecyclerAdapter(ConversationActivity activity, FrameLayout flAttachmentsToBeSent,
            RelativeLayout rlMessageToolbars, List<IAttachment> attachments)
        {
            this.activity = activity;
            this.flAttachmentsToBeSent = flAttachmentsToBeSent;
            this.rlMessageToolbars = rlMessageToolbars;
            this.attachments = attachments;
        }

        /// <summary>
        /// Type 0 registers the device gallery and 1 the chat gallery; any other value is ignored,
        /// so OnCancelClick finds no checkbox to clear for that type.
        /// </summary>
        public void SetGalleryType(RecyclerView rvGallery, int type)
        {
            switch (type)
            {
                case 0:
                    rvDeviceGallery = rvGallery;
                    break;
                case 1:
                    rvChatGallery = rvGallery;
                    break;
            }
        }

        public void SetTimerFragment(Fragment fragment)
        {
            timerFragment = fragment;
        }

        public void AddPreparedAttachment(int type, int checkedPosition, IAttachment toBeSentAttachment)
        {
            // Each add shows the strip and tints the toolbar with the theme's navigation
            // foreground color. Entries go at the end, so the inserted position is Count - 1.
            flAttachmentsToBeSent.Visibility = ViewStates.Visible;
            rlMessageToolbars.Background = new ColorDrawable(ApplicationUtilities.GetInstance(rlMessageToolbars.Context).CurrentTheme.NavigationForegroundColor.GetColor(0));
            ToBeSentMessages.Add(new KeyValuePair<int, KeyValuePair<int, IAttachment>>(type,
                new KeyValuePair<int, IAttachment>(checkedPosition, toBeSentAttachment)));
            NotifyItemInserted(ToBeSentMessages.Count - 1);
            activity.NotifyAttachmentsChanged(attachments);
        }

        public void RemovePreparedAttachment(int position)
        {
            // Position must be a current row index, or RemoveAt throws. The strip is hidden again
            // once the last row is gone.
            ToBeSentMessages.RemoveAt(position);
            NotifyItemRemoved(position);
            activity.NotifyAttachmentsChanged(attachments);
            if (ToBeSentMessages.IsEmpty())
                flAttachmentsToBeSent.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Each row gets OnCancelClick as its cancel callback.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType) =>
            new ToBeSentAttachmentsRecyclerAdapterViewHolder(
                LayoutInflater.From(activity).Inflate(Resource.Layout.included_item_to_be_sent, parent, false),
                activity, OnCancelClick);

        public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            var preparedAttachment = ToBeSentMessages[position];

            var holder = viewHolder as ToBeSentAttachmentsRecyclerAdapterViewHolder;
            var myBitmap = preparedAttachment.Value.Value.Thumbnail.ToBitmap();
            if (holder == null) return;
            holder.IvPreparedAttachment.SetImageBitmap(myBitmap);
        }

        public override int ItemCount => ToBeSentMessages?.Count ?? 0;

        private void OnCancelClick(CancelClickEventArgs args)
        {
            // Negative positions, such as one from a row no longer bound to the adapter, are
            // ignored.
            if (args.Position < 0)
                return;

            //remove the attachment(s) from the viewmodel
            activity.ConversationVm.RemoveAttachments(attachments);

            // Type and stored position are read before RemovePreparedAttachment, which shifts
            // every later row down by one.
            var addedAttachmentType = ToBeSentMessages[args.Position].Key;
            KeyValuePair<int, IAttachment> ToBeSentMessage = ToBeSentMessages[args.Position].Value;
            // Entries of type 3 leave the attachments list untouched. Otherwise the first
            // attachment whose thumbnail bytes equal this one's is removed. The loop stops right
            // after Remove, so the enumeration never advances over the changed list.
            if (addedAttachmentType!=3)
            {
                foreach (var attm in
                attachments.Where(attm =>
                    ToBeSentMessage.Value.Thumbnail!=null && ToBeSentMessage.Value.Thumbnail.Bytes.SequenceEqual(attm.Thumbnail.Bytes)))
                {
                    attachments.Remove(attm);
                    break;
                }
            }
            

            RemovePreparedAttachment(args.Position);
            //add back the rest of the attachments (now without this particular one)
            activity.ConversationVm.AddAttachments(attachments);

            // Type 1 maps to the chat gallery, 0 to the device gallery, and anything else to no
            // gallery.
            RecyclerView recyclerView = addedAttachmentType == 1
                ? rvChatGallery
                : addedAttachmentType == 0
                    ? rvDeviceGallery
                    : null;

            // FindViewByPosition returns null when that gallery item is not laid out, for example
            // when it is scrolled off screen. In that case no checkbox is cleared.
            CheckBox cbSelectImage = recyclerView?.GetLayoutManager()
                .FindViewByPosition(ToBeSentMessage.Key)
                ?.FindViewById<CheckBox>(Resource.Id.cb_select_image);

            if (cbSelectImage != null)
                cbSelectImage.Checked = false;
        }
    }
}
