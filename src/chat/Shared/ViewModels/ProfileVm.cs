using System;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using CalraRen.API.Evdavan;
using CalraRen.Chat;
using CalraRen.Chat.Logging;
using CalraRen.Chat.Model;
using CalraRen.Chat.Storage;
using SkiaSharp;

namespace chat.Shared.ViewModels
{
    /// <summary>
    /// The user's own profile: name, status message, picture and verified contact details.
    /// </summary>
    public class ProfileVm
    {
        public const int ProfilePictureSize = 320;
        private static readonly Logger Log = new Logger(typeof(ProfileVm));

        private readonly AccountManager accountManager;
        private readonly EvdavanApp evdavanApp;
        private readonly IStorage storage;
        private readonly IGenericPlatform<IBiometrics, IKeyStore> platform;
        private readonly IObserver<string> errors;
        private readonly Subject<byte[]> whenPhoto = new Subject<byte[]>();
        private readonly Subject<Unit> whenProfileFetched = new Subject<Unit>();
        private ChatProfile loaded = new ChatProfile();
        private string photoUri;
        private byte[] photo;

        public ProfileVm(AccountManager accountManager, EvdavanApp evdavanApp, IStorage storage,
            IGenericPlatform<IBiometrics, IKeyStore> platform, IObserver<string> errors)
        {
            this.accountManager = accountManager;
            this.evdavanApp = evdavanApp;
            this.storage = storage;
            this.platform = platform;
            this.errors = errors;
            Reload();
            ChatApp.Instance.Sync.WhenSyncStatus.Where(x => x == SyncStatus.Completed).Subscribe(_ => Reload());
        }

        /// <summary>
        /// The name and status as last loaded from the storage, changed here until saved.
        /// </summary>
        public string Name { get; set; }

        public string StatusMessage { get; set; }

        public string Email => accountManager.CurrentAccount?.Email;
        public string PhoneNumber => accountManager.CurrentAccount?.Phone;
        public bool IsEmailVerified => accountManager.CurrentAccount?.EmailVerified ?? false;
        public bool IsPhoneVerified => accountManager.CurrentAccount?.PhoneVerified ?? false;

        /// <summary>
        /// The picture (PNG) each time it is loaded or changed; null when there is none.
        /// </summary>
        public IObservable<byte[]> WhenPhoto => whenPhoto;

        /// <summary>
        /// Each time the profile is loaded, also after each sync.
        /// </summary>
        public IObservable<Unit> WhenProfileFetched => whenProfileFetched;

        /// <summary>
        /// Loads the profile that sync keeps in the storage; a name or status changed here and not
        /// yet saved stays.
        /// </summary>
        public void Reload()
        {
            var profile = accountManager.CurrentAccount == null ? new ChatProfile() : storage.Profile;
            if (Name == loaded.Name)
            {
                Name = profile.Name;
            }
            if (StatusMessage == loaded.StatusMessage)
            {
                StatusMessage = profile.StatusMessage;
            }
            loaded = profile;
            whenProfileFetched.OnNext(Unit.Default);
            LoadPhoto(profile.PictureUri);
        }

        /// <summary>
        /// Sends the name and status to the server, which tells the user's contacts.
        /// </summary>
        public async Task SaveProfile()
        {
            try
            {
                await evdavanApp.Command("setProfile", new
                {
                    authorization = accountManager.CurrentAccount.Authorization, fullName = Name ?? "", status = StatusMessage ?? ""
                });
                var profile = storage.Profile;
                profile.Name = Name;
                profile.StatusMessage = StatusMessage;
                storage.Profile = loaded = profile;
            }
            catch (Exception e) when (e is HttpRequestException || e is EvdavanException)
            {
                errors.OnNext(e.Message);
            }
        }

        public void SetVerified(bool emailVerified)
        {
            if (accountManager.CurrentAccount != null)
            {
                accountManager.CurrentAccount.EmailVerified = emailVerified;
            }
        }

        /// <summary>
        /// Stores the picture on the server and makes it the profile's.
        /// </summary>
        public async void UpdatePhotoWith320Png(byte[] png)
        {
            var id = Guid.NewGuid().ToString("N");
            try
            {
                await platform.ExternalStorage.Upload(id, png);
                await evdavanApp.Command("setProfile", new {authorization = accountManager.CurrentAccount.Authorization, picture = id});
            }
            catch (Exception e) when (e is HttpRequestException || e is EvdavanException)
            {
                errors.OnNext(e.Message);
                return;
            }
            var profile = storage.Profile;
            profile.PictureUri = id;
            storage.Profile = profile;
            (photoUri, photo) = (id, png);
            whenPhoto.OnNext(png);
        }

        /// <summary>
        /// Gives the picture, fetched from the server when it changed.
        /// </summary>
        private async void LoadPhoto(string pictureUri)
        {
            if (pictureUri != photoUri)
            {
                (photoUri, photo) = (pictureUri, null);
                if (!string.IsNullOrEmpty(pictureUri))
                {
                    try
                    {
                        var bytes = await platform.ExternalStorage.Download(pictureUri);
                        if (pictureUri != photoUri)
                        {
                            return;
                        }
                        photo = bytes;
                    }
                    catch (Exception e) when (e is HttpRequestException || e is EvdavanException)
                    {
                        Log.Error(e);
                    }
                }
            }
            whenPhoto.OnNext(photo);
        }

        /// <summary>
        /// The picture as the profile keeps it: a PNG of 320 by 320 pixels, the middle square of
        /// the bitmap scaled to fit.
        /// </summary>
        public static byte[] SKBitmapToProfileFormat(SKBitmap bitmap)
        {
            var side = Math.Min(bitmap.Width, bitmap.Height);
            var source = SKRect.Create((bitmap.Width - side) / 2f, (bitmap.Height - side) / 2f, side, side);
            using (var result = new SKBitmap(ProfilePictureSize, ProfilePictureSize))
            using (var canvas = new SKCanvas(result))
            using (var paint = new SKPaint {FilterQuality = SKFilterQuality.High})
            {
                canvas.Clear(SKColors.Transparent);
                canvas.DrawBitmap(bitmap, source, SKRect.Create(0, 0, ProfilePictureSize, ProfilePictureSize), paint);
                canvas.Flush();
                using (var image = SKImage.FromBitmap(result))
                using (var data = image.Encode(SKEncodedImageFormat.Png, 100))
                {
                    return data.ToArray();
                }
            }
        }
    }
}
