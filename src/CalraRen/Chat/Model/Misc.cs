using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SkiaSharp;

namespace CalraRen.Chat.Model
{
    /// <summary>
    /// An account known on this device.
    /// </summary>
    public interface IAccountId
    {
        string Email { get; }
        string EnterpriseDomain { get; }
    }

    public class AccountId : IAccountId
    {
        public AccountId(string email, string enterpriseDomain = null)
        {
            Email = email;
            EnterpriseDomain = enterpriseDomain;
        }

        public string Email { get; }
        public string EnterpriseDomain { get; }
    }

    /// <summary>
    /// What a single sign-on page answered.
    /// </summary>
    public class SsoLoginToken
    {
        public string Result { get; set; }
        public string Message { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string NewPassword { get; set; }
        public string EnterpriseDomain { get; set; }
        public string SessionId { get; set; }
    }

    /// <summary>
    /// The second factors an account offers.
    /// </summary>
    [Flags]
    public enum TwoFAModes
    {
        None = 0,
        Push = 1,
        SMS = 2,
        Call = 4,
        TwoFA_Generic = 8,
        TwoFA_Duo = 16,
        TwoFA_RSA = 32
    }

    /// <summary>
    /// How to send a second-factor prompt.
    /// </summary>
    public enum TwoFAMode
    {
        Push,
        SMS,
        TextMessage,
        Call
    }

    public enum PushPlatform
    {
        Fcm
    }

    public enum GifQuality
    {
        Low,
        Medium,
        High
    }

    public enum StorageTransferStatus
    {
        Pending,
        InProgress,
        Completed,
        Failed,
        Cancelled
    }

    public static class StorageTransferStatusExtensions
    {
        /// <summary>
        /// True once the transfer has ended, however it ended.
        /// </summary>
        public static bool IsCompleted(this StorageTransferStatus status)
        {
            return status == StorageTransferStatus.Completed || status == StorageTransferStatus.Failed
                                                             || status == StorageTransferStatus.Cancelled;
        }
    }

    /// <summary>
    /// A purchase made in the platform's store.
    /// </summary>
    public class PurchaseInfo
    {
        public string SKU { get; set; }
        public string Currency { get; set; }
        public double Price { get; set; }
        public string Token { get; set; }

        /// <summary>
        /// The purchase as the store wrote it, and the store's signature of it, for the server to check.
        /// </summary>
        public string Data { get; set; }
        public string Signature { get; set; }
    }

    /// <summary>
    /// An invitation to connect, received or sent.
    /// </summary>
    public class Invite
    {
        public int UserId { get; set; }
        public string Username { get; set; }
        public string Email { get; set; }
        public string PictureUri { get; set; }

        /// <summary>
        /// Null until the invitation is answered.
        /// </summary>
        public string Response { get; set; }
    }

    /// <summary>
    /// The invitations the server reported.
    /// </summary>
    public class InvitesUpdate
    {
        public InvitesUpdate(IEnumerable<Invite> received)
        {
            Received = received?.ToArray() ?? new Invite[0];
        }

        public IEnumerable<Invite> Received { get; }
    }

    /// <summary>
    /// The default region of phone numbers typed without a country code.
    /// </summary>
    public static class Region
    {
        public static string DefaultCountryCode { get; private set; }

        /// <summary>
        /// Takes a two-letter ISO country code in any case.
        /// </summary>
        public static void SetDefaultCountryCode(string isoCode)
        {
            if (!string.IsNullOrWhiteSpace(isoCode))
            {
                DefaultCountryCode = isoCode.Trim().ToUpperInvariant();
            }
        }
    }

    /// <summary>
    /// Something to attach to a message or to upload to the gallery.
    /// </summary>
    public interface IAttachment : IDisposable
    {
        string FileName { get; }
        string MediaType { get; }
        SKBitmap Thumbnail { get; }
        long SizeInBytes { get; }
        Task<Stream> ThumbnailAsync();
        Task<Stream> BodyAsync();
    }

    /// <summary>
    /// A picture from the user's gallery attached again; its body is in the gallery.
    /// </summary>
    public class AttachmentGallery : IAttachment
    {
        public AttachmentGallery(GalleryItem galleryItem, SKBitmap thumbnail)
        {
            GalleryItem = galleryItem;
            Thumbnail = thumbnail;
        }

        public GalleryItem GalleryItem { get; }
        public string FileName => GalleryItem.Id;
        public string MediaType => GalleryItem.MediaType;
        public SKBitmap Thumbnail { get; }
        public long SizeInBytes => 0;

        public Task<Stream> ThumbnailAsync()
        {
            return Task.FromResult(Thumbnail?.ToStream(ImageQuality.Normal));
        }

        public Task<Stream> BodyAsync()
        {
            // The body is the gallery item's blob, fetched when this device doesn't have it.
            return new UI.Chat.GalleryCache().GetImage(new ChatMessageAttachment {Id = GalleryItem.Id, Key = GalleryItem.Key});
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A picture in memory, encoded at the quality when it is read.
    /// </summary>
    public class AttachmentImageAsync : IAttachment
    {
        private readonly SKBitmap bitmap;
        private readonly ImageQuality quality;

        public AttachmentImageAsync(SKBitmap bitmap, ImageQuality quality)
        {
            this.bitmap = bitmap;
            this.quality = quality;
            FileName = Guid.NewGuid().ToString("N") + (quality == ImageQuality.Original ? ".png" : ".jpg");
        }

        public string FileName { get; }
        public string MediaType => quality == ImageQuality.Original ? "image/png" : "image/jpeg";
        public SKBitmap Thumbnail => bitmap.GetThumbnail();
        public long SizeInBytes => bitmap.ByteCount;

        public Task<Stream> ThumbnailAsync()
        {
            return Task.FromResult(Thumbnail.ToStream(ImageQuality.Normal));
        }

        public Task<Stream> BodyAsync()
        {
            return Task.FromResult(bitmap.ToStream(quality));
        }

        public void Dispose()
        {
            bitmap.Dispose();
        }
    }
}

namespace CalraRen.Chat.Model
{
    /// <summary>
    /// A country's phone numbering: its ISO code (CountryCode) and dialling code (RegionPrefix,
    /// without the '+').
    /// </summary>
    public class PhoneRegion
    {
        public PhoneRegion(string countryCode, string regionPrefix, string name)
        {
            CountryCode = countryCode;
            RegionPrefix = regionPrefix;
            Name = name;
        }

        public string CountryCode { get; }
        public string RegionPrefix { get; }
        public string Name { get; }
        public string Caption => $"{Name} (+{RegionPrefix})";

        /// <summary>
        /// The number with this region's dialling code, e.g. "+15550001234", without the national
        /// trunk 0 (which Italy keeps); null when it has no digits.
        /// </summary>
        public string FullNumber(string number)
        {
            var digits = new string((number ?? "").Where(char.IsDigit).ToArray());
            digits = digits.StartsWith("0") && CountryCode != "IT" ? digits.Substring(1) : digits;
            return digits.Length == 0 ? null : "+" + RegionPrefix + digits;
        }

        /// <summary>
        /// The regions the phone fields offer.
        /// </summary>
        public static PhoneRegion[] All { get; } =
        {
            new PhoneRegion("US", "1", "United States"),
            new PhoneRegion("CA", "1", "Canada"),
            new PhoneRegion("GB", "44", "United Kingdom"),
            new PhoneRegion("IE", "353", "Ireland"),
            new PhoneRegion("IL", "972", "Israel"),
            new PhoneRegion("DE", "49", "Germany"),
            new PhoneRegion("FR", "33", "France"),
            new PhoneRegion("ES", "34", "Spain"),
            new PhoneRegion("IT", "39", "Italy"),
            new PhoneRegion("NL", "31", "Netherlands"),
            new PhoneRegion("IN", "91", "India"),
            new PhoneRegion("AU", "61", "Australia")
        };
    }
}
