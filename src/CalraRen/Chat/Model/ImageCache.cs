using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CalraRen.Chat.Logging;

namespace CalraRen.Chat.Model
{
    public enum UserpicTransform
    {
        Round,
        Medium
    }

    /// <summary>
    /// The picture of someone who is not a stored contact (a family-plan member, an invitation):
    /// initials and, when there is one, the picture's address.
    /// </summary>
    public class AvatarInfo
    {
        public string Initials { get; set; }
        public string PictureUri { get; set; }
    }

    /// <summary>
    /// Image loads for one view at a time: the last passcode locked for a key is the only one
    /// whose result is still wanted.
    /// </summary>
    public class TaskGuard
    {
        private readonly ConcurrentDictionary<int, int> passcodes = new ConcurrentDictionary<int, int>();
        private int lastPasscode;

        public int LockPasscode(int key)
        {
            var passcode = Interlocked.Increment(ref lastPasscode);
            passcodes[key] = passcode;
            return passcode;
        }

        public int CurrentPasscode(int key) => passcodes.TryGetValue(key, out var passcode) ? passcode : 0;

        public bool IsCurrent(int key, int passcode) => CurrentPasscode(key) == passcode;
    }

    /// <summary>
    /// Turns streams into platform images and back: the platform's part of the image cache.
    /// </summary>
    public abstract class ImageUtils<T> where T : class
    {
        public abstract T NoImage { get; }
        public abstract float DeviceScale { get; }
        public abstract float GetWidth(T image);
        public abstract float GetHeight(T image);
        public abstract float GetPixelScale(T image);
        public abstract T ConvertToImage(Stream imageData, float pixelScale = 0);
        public abstract T ScaleWidth(T image, float newWidth, float pixelScale = 0);

        /// <summary>
        /// A round picture of the initials, width pixels across.
        /// </summary>
        public virtual T UserpicImage(string initials, int width)
        {
            using (var bitmap = (initials ?? "").UserpicImage(width, null))
            using (var stream = bitmap.ToStream(ImageQuality.Original))
            {
                return ConvertToImage(stream);
            }
        }
    }

    /// <summary>
    /// Names, constants and loading helpers of the image cache.
    /// </summary>
    public static class ImageCache
    {
        public const string ImageNotAvailableSquare = "ImageNotAvailableSquare.png";
        public const int UserPicWidth = 128;
        private const string ResourcePrefix = "resource:";

        /// <summary>
        /// The cache name of an image embedded in this assembly.
        /// </summary>
        public static string ResourceImageName(string resourceName) => ResourcePrefix + resourceName;

        internal static Stream OpenResourceImage(string name)
        {
            if (name == null || !name.StartsWith(ResourcePrefix, StringComparison.Ordinal))
            {
                return null;
            }
            return typeof(ImageCache).Assembly.GetManifestResourceStream(name.Substring(ResourcePrefix.Length));
        }

        public static ImageCacheTask<T> GetImageCacheTask<T>(this ImageCache<T> cache, string name) where T : class
        {
            return new ImageCacheTask<T>(cache, name);
        }

        /// <summary>
        /// The contact's picture; the initials picture when the contact has no picture or it
        /// cannot be loaded.
        /// </summary>
        public static ImageCacheTask<T> LoadUserPicTask<T>(this ImageCache<T> cache, BaseContact contact,
            UserpicTransform transform = UserpicTransform.Round, bool forceReload = false) where T : class
        {
            var initials = contact?.Initials ?? "";
            var pictureUri = (contact as ChatContact)?.PictureUri;
            return UserPicTask(cache, "Userpic:" + (contact?.Id ?? initials) + ":" + transform, initials, pictureUri,
                forceReload);
        }

        public static ImageCacheTask<T> LoadUserPicTask<T>(this ImageCache<T> cache, AvatarInfo avatar,
            UserpicTransform transform = UserpicTransform.Round, bool forceReload = false) where T : class
        {
            var initials = avatar?.Initials ?? "";
            return UserPicTask(cache, "Userpic:" + (avatar?.PictureUri ?? initials) + ":" + transform, initials,
                avatar?.PictureUri, forceReload);
        }

        private static ImageCacheTask<T> UserPicTask<T>(ImageCache<T> cache, string name, string initials,
            string pictureUri, bool forceReload) where T : class
        {
            if (forceReload)
            {
                cache.Remove(name);
            }
            var task = cache.GetImageCacheTask(name).ImageWidth(UserPicWidth)
                .OnError(() => cache.ImageUtils.UserpicImage(initials, UserPicWidth));
            return string.IsNullOrEmpty(pictureUri)
                ? task.OnLoad(() => cache.ImageUtils.UserpicImage(initials, UserPicWidth))
                : task.LoadStream(() => DownloadPicture(pictureUri));
        }

        /// <summary>
        /// The loader of the picture of the one who sent an invitation.
        /// </summary>
        public static Func<Task<Stream>> LoadUserPic(Invite invite)
        {
            return () => DownloadPicture(invite?.PictureUri);
        }

        private static async Task<Stream> DownloadPicture(string pictureUri)
        {
            if (string.IsNullOrEmpty(pictureUri))
            {
                throw new ArgumentException("No picture to load", nameof(pictureUri));
            }
            // Pictures come from the blob storage of the server.
            return new MemoryStream(await ChatApp.Instance.ExternalStorage.Download(pictureUri));
        }
    }

    /// <summary>
    /// Decoded images kept in memory by name; images embedded in this assembly load on first use.
    /// </summary>
    public class ImageCache<T> where T : class
    {
        private readonly ConcurrentDictionary<string, T> images = new ConcurrentDictionary<string, T>();

        public ImageCache(ImageUtils<T> imageUtils)
        {
            ImageUtils = imageUtils;
        }

        public ImageUtils<T> ImageUtils { get; }

        /// <summary>
        /// The cached image; null when it is neither cached nor embedded.
        /// </summary>
        public T GetImage(string name)
        {
            if (name == null)
            {
                return null;
            }
            if (images.TryGetValue(name, out var image))
            {
                return image;
            }
            using (var stream = ImageCache.OpenResourceImage(name))
            {
                if (stream == null)
                {
                    return null;
                }
                image = ImageUtils.ConvertToImage(stream);
            }
            if (image != null)
            {
                images[name] = image;
            }
            return image;
        }

        public void Store(string name, T image)
        {
            if (!string.IsNullOrEmpty(name) && image != null)
            {
                images[name] = image;
            }
        }

        public void Remove(string name)
        {
            if (name != null)
            {
                images.TryRemove(name, out _);
            }
        }

        /// <summary>
        /// Drops every image, as when memory runs low.
        /// </summary>
        public void Purge()
        {
            images.Clear();
        }
    }

    /// <summary>
    /// One image load: set up with LoadStream or OnLoad, ImageWidth, TaskGuard, Throttled and
    /// OnError, then started by Consumer. A cached image is handed on at once; otherwise it is
    /// loaded off the calling thread and handed on in the caller's synchronization context.
    /// A failed load with no OnError hands on null.
    /// </summary>
    public class ImageCacheTask<T> where T : class
    {
        private static readonly Logger Log = new Logger(typeof(ImageCacheTask<T>));
        private static readonly SemaphoreSlim Throttle = new SemaphoreSlim(4);

        private readonly ImageCache<T> cache;
        private readonly string name;
        private Func<Task<Stream>> streamLoader;
        private Func<T> imageLoader;
        private Func<T> errorImage;
        private int width;
        private TaskGuard guard;
        private int guardKey;
        private bool throttled;

        public ImageCacheTask(ImageCache<T> cache, string name)
        {
            this.cache = cache;
            this.name = name;
        }

        public ImageCacheTask<T> LoadStream(Func<Task<Stream>> loader)
        {
            streamLoader = loader;
            return this;
        }

        public ImageCacheTask<T> LoadStream(Func<Stream> loader)
        {
            streamLoader = loader == null ? (Func<Task<Stream>>) null : () => Task.FromResult(loader());
            return this;
        }

        public ImageCacheTask<T> OnLoad(Func<T> loader)
        {
            imageLoader = loader;
            return this;
        }

        public ImageCacheTask<T> OnError(Func<T> fallback)
        {
            errorImage = fallback;
            return this;
        }

        /// <summary>
        /// The width, in device-independent pixels, the image is scaled down to.
        /// </summary>
        public ImageCacheTask<T> ImageWidth(int imageWidth)
        {
            width = imageWidth;
            return this;
        }

        /// <summary>
        /// The result is dropped when another load locks the same key before this one ends.
        /// </summary>
        public ImageCacheTask<T> TaskGuard(TaskGuard taskGuard, int key)
        {
            guard = taskGuard;
            guardKey = key;
            return this;
        }

        public ImageCacheTask<T> Throttled()
        {
            throttled = true;
            return this;
        }

        public void Consumer(Action<T> consumer)
        {
            var cached = string.IsNullOrEmpty(name) ? null : cache.GetImage(name);
            if (cached != null)
            {
                consumer(cached);
                return;
            }

            var passcode = guard?.CurrentPasscode(guardKey) ?? 0;
            var context = SynchronizationContext.Current;
            Task.Run(async () =>
            {
                var image = await LoadAsync();
                if (guard != null && !guard.IsCurrent(guardKey, passcode))
                {
                    return;
                }
                if (context != null)
                {
                    context.Post(_ => consumer(image), null);
                }
                else
                {
                    consumer(image);
                }
            });
        }

        private async Task<T> LoadAsync()
        {
            if (throttled)
            {
                await Throttle.WaitAsync();
            }
            try
            {
                T image;
                if (imageLoader != null)
                {
                    image = imageLoader();
                }
                else if (streamLoader != null)
                {
                    using (var stream = await streamLoader())
                    {
                        image = stream == null ? null : cache.ImageUtils.ConvertToImage(stream);
                    }
                }
                else
                {
                    image = null;
                }
                if (image != null && width > 0 && cache.ImageUtils.GetWidth(image) > width * cache.ImageUtils.DeviceScale)
                {
                    image = cache.ImageUtils.ScaleWidth(image, width);
                }
                if (image != null)
                {
                    cache.Store(name, image);
                }
                return image;
            }
            catch (Exception e)
            {
                Log.Error(e);
                return errorImage?.Invoke();
            }
            finally
            {
                if (throttled)
                {
                    Throttle.Release();
                }
            }
        }
    }
}
