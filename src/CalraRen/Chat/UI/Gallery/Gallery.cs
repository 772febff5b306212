using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CalraRen.Chat.Model;
using CalraRen.Chat.UI.Chat.Contacts;

namespace CalraRen.Chat.UI.Gallery
{
    public enum GalleryFilter
    {
        All,
        images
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
            new Choice<GalleryFilter>("GalleryFilterImages".Tr("Images"), GalleryFilter.images)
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
                .Where(x => filter == GalleryFilter.All || x.AttachmentType() == ChatAttachmentType.Image)
                .OrderByDescending(x => x.Created)
                .GroupBy(x => new GalleryGroupHeader(x.Created.ToLocalTime()))
                .Select(x => new GalleryItemGroup(x.Key, x.ToList()))
                .ToArray();
        }

        public Task<Stream> GetThumbnail(GalleryItem item) => throw new NotImplementedException();
        public Task<Stream> GetMedia(GalleryItem item) => throw new NotImplementedException();
        public BaseContact LookupContact(GalleryItem item) => throw new NotImplementedException();
        public void Delete(string itemId) => throw new NotImplementedException();
        public void Delete(string[] itemIds) => throw new NotImplementedException();
        public void ToggleFavorite(string[] itemIds) => throw new NotImplementedException();
        public void Upload(IAttachment attachment) => throw new NotImplementedException();
        public void Upload(IList<IAttachment> attachments) => throw new NotImplementedException();
    }
}
