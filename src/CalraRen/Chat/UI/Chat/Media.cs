using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using CalraRen.Chat.Model;
using CalraRen.Chat.UI.Chat.Contacts;

namespace CalraRen.Chat.UI.Chat
{
    /// <summary>
    /// The attachment or gallery item a viewer shows. An attachment is kept in the user's gallery
    /// as the item of its blob id, with the message it came from; a self-destruct message's is never
    /// kept.
    /// </summary>
    public class MediaVM : IMedia
    {
        private readonly SyncManager sync;

        public MediaVM(SyncManager sync)
        {
            this.sync = sync;
        }

        public ChatMessageAttachment Attachment { get; private set; }
        public ChatMessageData AsChatMessageData { get; private set; }
        public GalleryCache GalleryCache { get; } = new GalleryCache();
        public bool IsFavorite => Attachment != null && sync.Storage.GetGalleryItem(Attachment.Id)?.IsFavorite == true;

        /// <summary>
        /// A message's attachment not yet in the gallery, whose message does not self-destruct.
        /// </summary>
        public bool IsSaveEnabled => AsChatMessageData?.Attachment != null && AsChatMessageData.MinutesToDestroy == 0
                                     && sync.Storage.GetGalleryItem(Attachment.Id) == null;

        /// <summary>
        /// The message shown was taken away: deleted, retracted or self-destructed.
        /// </summary>
        public IObservable<Unit> WhenMediaRemoved => sync.WhenMessagesChanged
            .Where(x => x.Update.Type == UpdateType.Delete && x.Update.Id == AsChatMessageData?.Id).Select(_ => Unit.Default);

        public void SetGalleryItem(GalleryItem galleryItem)
        {
            AsChatMessageData = null;
            Attachment = new ChatMessageAttachment
            {
                Id = galleryItem.Id, ThumbnailImageName = galleryItem.ThumbnailImageName, MediaType = galleryItem.MediaType, Key = galleryItem.Key
            };
        }

        public void SetMessage(ChatMessageData message)
        {
            AsChatMessageData = message;
            Attachment = message.Attachment;
        }

        public IObservable<float> DownloadMedia()
        {
            var download = GalleryCache.DownloadAttachment(Attachment.Id);
            return download == null ? Observable.Return(1f) : download.ToObservable().Select(_ => 1f).StartWith(0f);
        }

        public void SaveToGallery()
        {
            if (IsSaveEnabled)
            {
                AddToGallery(sync, AsChatMessageData, false);
            }
        }

        /// <summary>
        /// Deletes the message shown from the user's devices.
        /// </summary>
        public void Delete(ConversationVM conversation)
        {
            conversation.DeleteMessage(AsChatMessageData.Id);
        }

        /// <summary>
        /// Keeps the message's attachment in the gallery; its blob and key are the message's.
        /// </summary>
        internal static void AddToGallery(SyncManager sync, ChatMessageData message, bool favorite)
        {
            sync.Storage.AddGalleryItems(new[]
            {
                new GalleryItem
                {
                    Id = message.Attachment.Id, Created = DateTime.UtcNow, Key = message.Attachment.Key, OrigMsgId = message.Id,
                    MediaType = message.Attachment.MediaType, IsFavorite = favorite
                }
            });
            sync.SendGalleryItems(new[] {message.Attachment.Id});
        }
    }
}
