using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
}
