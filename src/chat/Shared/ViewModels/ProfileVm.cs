using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using CalraRen.API.Evdavan;
using CalraRen.Chat;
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

        private readonly AccountManager accountManager;
        private readonly EvdavanApp evdavanApp;
        private readonly IStorage storage;
        private readonly IGenericPlatform<IBiometrics, IKeyStore> platform;
        private readonly IObserver<string> errors;
        private readonly Subject<byte[]> whenPhoto = new Subject<byte[]>();
        private readonly Subject<Unit> whenProfileFetched = new Subject<Unit>();

        public ProfileVm(AccountManager accountManager, EvdavanApp evdavanApp, IStorage storage,
            IGenericPlatform<IBiometrics, IKeyStore> platform, IObserver<string> errors)
        {
            this.accountManager = accountManager;
            this.evdavanApp = evdavanApp;
            this.storage = storage;
            this.platform = platform;
            this.errors = errors;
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
        /// Loads the profile that sync keeps in the storage.
        /// </summary>
        public void Reload()
        {
            var profile = accountManager.CurrentAccount == null ? null : storage.Profile;
            Name = profile?.Name;
            StatusMessage = profile?.StatusMessage;
            whenProfileFetched.OnNext(Unit.Default);
            whenPhoto.OnNext(null);
        }

        public Task SaveProfile()
        {
            throw new NotImplementedException();
        }

        public void SetVerified(bool emailVerified)
        {
            throw new NotImplementedException();
        }

        public void UpdatePhotoWith320Png(byte[] png)
        {
            throw new NotImplementedException();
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
