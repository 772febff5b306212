using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CalraRen.Chat.Logging;
using CalraRen.Chat.Model;
using CalraRen.Chat.UI.Chat;
using CalraRen.Chat.UI.Chat.Contacts;

namespace CalraRen.Chat.UI.Gallery
{
    public enum GalleryFilter
    {
        All,
        images,
        favorites
    }

    /// <summary>
    /// The day a group of gallery items was added.
    /// </summary>
    public class GalleryGroupHeader : IEquatable<GalleryGroupHeader>
    {
        public GalleryGroupHeader(DateTime day)
        {
            Day = day.Date;
        }

        public DateTime Day { get; }

        public bool Equals(GalleryGroupHeader other) => other != null && Day == other.Day;
        public override bool Equals(object obj) => Equals(obj as GalleryGroupHeader);
        public override int GetHashCode() => Day.GetHashCode();
    }

    /// <summary>
    /// The gallery items added on one day.
    /// </summary>
    public class GalleryItemGroup : IGrouping<GalleryGroupHeader, GalleryItem>
    {
        public GalleryItemGroup(GalleryGroupHeader key, IList<GalleryItem> items)
        {
            Key = key;
            Items = items;
        }

        public GalleryGroupHeader Key { get; }
        public IList<GalleryItem> Items { get; }

        public IEnumerator<GalleryItem> GetEnumerator() => Items.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// The user's encrypted gallery.
    /// </summary>
    public interface IGallery
    {
        Choice<GalleryFilter>[] Filters { get; }
        string StorageStatus { get; }
        IObservable<string> WhenStorageStatusChanged { get; }
        IObservable<IEnumerable<ItemUpdate>> WhenGalleryItemsChanged { get; }
        IEnumerable<GalleryItemGroup> GetImages(GalleryFilter filter);
        Task<Stream> GetThumbnail(GalleryItem item);
        Task<Stream> GetMedia(GalleryItem item);
        BaseContact LookupContact(GalleryItem item);
        void Delete(string itemId);
        void Delete(string[] itemIds);
        void ToggleFavorite(string[] itemIds);
        void Upload(IAttachment attachment);
        void Upload(IList<IAttachment> attachments);
    }

    /// <summary>
    /// The user's gallery from the storage, newest day first, kept current by sync; its storage
    /// line comes from the licence.
    /// </summary>
    public class GalleryVM : IGallery
    {
        private static readonly Logger Log = new Logger(typeof(GalleryVM));
        private readonly SyncManager sync;
        private readonly LicenseManager licenseManager;

        public GalleryVM(SyncManager sync, LicenseManager licenseManager)
        {
            this.sync = sync;
            this.licenseManager = licenseManager;
        }

        public Choice<GalleryFilter>[] Filters { get; } =
        {
            new Choice<GalleryFilter>("GalleryFilterAll".Tr("All"), GalleryFilter.All),
            new Choice<GalleryFilter>("GalleryFilterImages".Tr("Images"), GalleryFilter.images),
            new Choice<GalleryFilter>("GalleryFilterFavorites".Tr("Favorites"), GalleryFilter.favorites)
        };

        /// <summary>
        /// E.g. "1.2 MB of 1 GB used".
        /// </summary>
        public string StorageStatus
        {
            get
            {
                var license = licenseManager.License;
                return "GalleryStorageXXX".TrXXX("XXX of XXX used", license?.UsedStorageString ?? ChatLicense.FormatBytes(0),
                    license?.TotalStorageSpaceString ?? ChatLicense.FormatBytes(0));
            }
        }

        public IObservable<string> WhenStorageStatusChanged => licenseManager.WhenLicenseChanged.Select(_ => StorageStatus);
        public IObservable<IEnumerable<ItemUpdate>> WhenGalleryItemsChanged => sync.WhenGalleryChanged;

        public IEnumerable<GalleryItemGroup> GetImages(GalleryFilter filter)
        {
            return sync.Storage.GetAllGalleryItems()
                .Where(x => filter == GalleryFilter.All || (filter == GalleryFilter.favorites ? x.IsFavorite : x.AttachmentType() == ChatAttachmentType.Image))
                .OrderByDescending(x => x.Created)
                .GroupBy(x => new GalleryGroupHeader(x.Created.ToLocalTime()))
                .Select(x => new GalleryItemGroup(x.Key, x.ToList()))
                .ToArray();
        }

        /// <summary>
        /// An item has one blob, which serves as its thumbnail too; a video uploaded to the gallery
        /// has a frame of it beside.
        /// </summary>
        public Task<Stream> GetThumbnail(GalleryItem item) => item.AttachmentType() == ChatAttachmentType.Video && item.OrigMsgId == null
            ? new GalleryCache().GetThumbnail(new ChatMessageAttachment {ThumbnailImageName = item.VideoFrameId, Key = item.Key}) : GetMedia(item);

        public Task<Stream> GetMedia(GalleryItem item) => new GalleryCache().GetImage(new ChatMessageAttachment {Id = item.Id, Key = item.Key});

        /// <summary>
        /// Who sent the message the item was kept from; the user for their own uploads.
        /// </summary>
        public BaseContact LookupContact(GalleryItem item)
        {
            var account = ChatApp.Instance.AccountManager.CurrentAccount;
            var hash = item.OrigMsgId == null ? null : sync.Storage.GetMessage(item.OrigMsgId)?.SenderPubHash;
            return hash == null || hash == account.PublicKeyHash ? account.AsChatContact(sync.Storage.Profile) : sync.Storage.GetContactByPubKeyHash(hash);
        }

        public void Delete(string itemId) => Delete(new[] {itemId});

        /// <summary>
        /// Takes the items out of the gallery; a message's blob stays with its message, and the
        /// blobs of the user's own uploads are freed on the server.
        /// </summary>
        public async void Delete(string[] itemIds)
        {
            var uploads = itemIds.Select(sync.Storage.GetGalleryItem).Where(x => x != null && x.OrigMsgId == null).ToArray();
            foreach (var id in itemIds)
            {
                sync.Storage.DeleteGalleryItem(id);
            }
            sync.ReportGalleryChanged(itemIds.Select(x => new ItemUpdate(UpdateType.Delete, x)));
            sync.SendGalleryItems(itemIds);
            try
            {
                await Task.WhenAll(uploads.SelectMany(x => x.AttachmentType() == ChatAttachmentType.Video ? new[] {x.Id, x.VideoFrameId} : new[] {x.Id})
                    .Select(ChatApp.Instance.ExternalStorage.Delete));
                licenseManager.RefreshEvdavanLicense();
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        /// <summary>
        /// Each item becomes a favourite, or stops being one.
        /// </summary>
        public void ToggleFavorite(string[] itemIds)
        {
            foreach (var item in itemIds.Select(sync.Storage.GetGalleryItem).Where(x => x != null))
            {
                sync.Storage.UpdateFavorite(item.Id, !item.IsFavorite);
            }
            sync.ReportGalleryChanged(itemIds.Select(x => new ItemUpdate(UpdateType.Update, x)));
            sync.SendGalleryItems(itemIds);
        }

        public void Upload(IAttachment attachment) => Upload(new[] {attachment});

        /// <summary>
        /// Encrypts and uploads each attachment (GalleryCache) and keeps it in the gallery.
        /// </summary>
        public async void Upload(IList<IAttachment> attachments)
        {
            foreach (var attachment in attachments)
            {
                var sent = await new GalleryCache().Upload(attachment);
                AddUpload(sync, sent.Id, sent.Key, sent.MediaType);
            }
        }

        /// <summary>
        /// Keeps an uploaded blob, encrypted with key, as a new item of the gallery.
        /// </summary>
        internal static void AddUpload(SyncManager sync, string id, string key, string mediaType)
        {
            sync.Storage.AddGalleryItems(new[] {new GalleryItem {Id = id, Created = DateTime.UtcNow, Key = key, MediaType = mediaType}});
            sync.ReportGalleryChanged(new[] {new ItemUpdate(UpdateType.Add, id)});
            sync.SendGalleryItems(new[] {id});
        }
    }
}
