/*
 * Handles taps on items in the attachment picker, with the behavior chosen by the type given at
 * construction. Gallery types load the item's thumbnail through the image cache, build an
 * attachment and toggle its checkbox. That adds the attachment to, or removes it from, both the
 * attachments list and the to-be-sent strip. Sticker and GIF types send at once and close the
 * attachments toolbar. They are guarded by the activity's IsStickerSent flag, so a repeated tap
 * does not send twice before the flag is cleared.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;
using chat.Droid.App.Conversation.Adapters;
using chat.Droid.Framework;
using chat.Shared.ViewModels;
using CalraRen.Chat;
using CalraRen.Chat.Logging;
using CalraRen.Chat.Model;
using Log = CalraRen.Chat.Logging.Logger;

namespace chat.Droid.App.Conversation.RecyclerItemClickListeners
{
    public class AttachmentItemClickListener : RecyclerClickListener.IOnViewItemClickListener
    {
        static readonly Log Log = new Log(typeof(AttachmentItemClickListener));
        private readonly BottomSheetBehavior bottomSheetBehavior;
        private readonly AttachmentsRecyclerAdapter attachmentsRecyclerAdapter;
        private readonly ToBeSentAttachmentsRecyclerAdapter toBeSentAttachmentsRecyclerAdapter;
        private readonly List<IAttachment> attachments;
        private readonly ConversationActivity activity;
        /// <summary>
        /// 0 device gallery, 1 chat gallery, 2 stickers, 3 no action, 4 GIFs. The value also
        /// decides how attachmentsRecyclerAdapter.Attachments is cast. AddPreparedAttachment stores
        /// it so the cancel path can find the right gallery.
        /// </summary>
        private readonly int type;

        public AttachmentItemClickListener(ConversationActivity activity, List<IAttachment> attachments,
            AttachmentsRecyclerAdapter attachmentsRecyclerAdapter,
            ToBeSentAttachmentsRecyclerAdapter toBeSentAttachmentsRecyclerAdapter,
            BottomSheetBehavior bottomSheetBehavior, int type)
        {
            this.activity = activity;
            this.attachments = attachments;
            this.attachmentsRecyclerAdapter = attachmentsRecyclerAdapter;
            this.toBeSentAttachmentsRecyclerAdapter = toBeSentAttachmentsRecyclerAdapter;
            this.bottomSheetBehavior = bottomSheetBehavior;
            this.type = type;
        }

        public void OnItemClick(View view, int position)
        {
            switch (type)
            {
                case 0:
                    var cbSelectImageDevice = view.FindViewById<CheckBox>(Resource.Id.cb_select_image);
                    // A missing checkbox or media entry ends the tap with no change.
                    if (cbSelectImageDevice == null)
                        break;
                    var image = ((GalleryImageDataSource) attachmentsRecyclerAdapter.Attachments).GetMediaData(position);
                    if (image == null) break;
                    // The toggle happens in the Consumer callback after the thumbnail bitmap has
                    // loaded, so the attachment carries the thumbnail used for later removal
                    // matching. The checkbox captured here is the one toggled then.
                    ImageCache.GetImageCacheTask(ChatApp.Instance.Platform.ImageCache, image.Id)
                        .LoadStream(ApplicationUtilities.LoadStream(activity, image)).Consumer(bmp =>
                        {
                            var jFile = new Java.IO.File(image.Path);
                            var attm = new ContentAttachment(activity, Android.Net.Uri.FromFile(jFile), bmp,
                                false, image.IsImage);
                            TryToggleAndProcessAttachment(cbSelectImageDevice, position, attm);
                        });
                    break;
                case 1:
                    var checkBoxSelectImage = view.FindViewById<CheckBox>(Resource.Id.cb_select_image);
                    var allGallery = (GalleryItem[]) attachmentsRecyclerAdapter.Attachments;
                    // Positions past the end of the gallery array are ignored.
                    if (checkBoxSelectImage == null || position > allGallery.Length - 1)
                        break;

                    GalleryItem galleryAttm = allGallery[position];

                    ImageCache.GetImageCacheTask(ChatApp.Instance.Platform.ImageCache,
                            galleryAttm.ThumbnailImageName)
                        .LoadStream(() => activity.ConversationVm.GetThumbnail(galleryAttm))
                        .Consumer(skBmp =>
                        {
                            var attm = new AttachmentGallery(galleryAttm, skBmp);
                            TryToggleAndProcessAttachment(checkBoxSelectImage, position, attm);
                        });
                    break;
                case 2:
                {
                    Log.Debug("is sticker sending? " + activity.IsStickerSent);
                    // Stickers and GIFs share this flag; BottomSheetCallback resets it when the
                    // sheet is hidden.
                    if (activity.IsStickerSent) break;
                    activity.IsStickerSent = true;
                    var sticker = ((List<KeyValuePair<string, string>>) attachmentsRecyclerAdapter.Attachments)[
                        position];
                    activity.ConversationVm.SendSticker(sticker.Key);
                    activity.CloseAttachmentsToolbar();
                }
                    break;
                case 3:
                    break;
                case 4:
                {
                    if (activity.IsStickerSent) return;
                    activity.IsStickerSent = true;
                    var item = ((ObservableCollection<GifViewModel>) attachmentsRecyclerAdapter.Attachments)[
                        position];
                    // Sends the first media entry's tiny GIF URL, or null if there is none.
                    activity.ConversationVm.SendGif(item.GifInfo.Media.FirstOrDefault()?.TinyGif.Url);
                    activity.CloseAttachmentsToolbar();
                }
                    break;
            }
        }

        private void TryToggleAndProcessAttachment(CheckBox cbSelectImage, int position, IAttachment rAttachment)
        {
            // The view model's copy is removed first and added back at the end, so it receives the
            // list after this change.
            activity.ConversationVm.RemoveAttachments(attachments);
            // The checkbox's new state decides whether the tap adds or removes.
            cbSelectImage.Toggle();
            if (cbSelectImage.Checked)
            {
                attachments.Add(rAttachment);
                toBeSentAttachmentsRecyclerAdapter.AddPreparedAttachment(type, position, rAttachment);
            }
            else
            {
                // Attachments are matched by thumbnail bytes rather than by reference, because
                // each tap builds a new attachment object. The strip is searched from its last row
                // and only the first match is removed, so with duplicate thumbnails one entry goes
                // per tap.
                for (var i = toBeSentAttachmentsRecyclerAdapter.ToBeSentMessages.Count - 1; i >= 0; i--)
                {
                    var pair = toBeSentAttachmentsRecyclerAdapter.ToBeSentMessages[i];
                    var attm = pair.Value.Value;
                    if (!rAttachment.Thumbnail.Bytes.SequenceEqual(attm.Thumbnail.Bytes)) continue;
                    toBeSentAttachmentsRecyclerAdapter.RemovePreparedAttachment(i);
                    break;
                }

                // The loop ends right after Remove, so the changed list is not enumerated further.
                foreach (var attm in
                    attachments.Where(attm => rAttachment.Thumbnail.Bytes.SequenceEqual(attm.Thumbnail.Bytes)))
                {
                    attachments.Remove(attm);
                    break;
                }
            }

            activity.ConversationVm.AddAttachments(attachments);
        }
    }
}
