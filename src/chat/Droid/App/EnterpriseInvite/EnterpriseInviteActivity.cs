/*
 * Lets the user accept an enterprise invitation by entering a verification code, or request a new
 * invitation. The IEnterpriseInvite view model is restored by key, from saved state when present
 * and otherwise from the intent. It is saved again under the same key in OnSaveInstanceState.
 * Submit responds Yes, then waits for the next license change before closing the screen.
 */
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using chat.Droid.App.Common;
using chat.Droid.App.Common.Extensions;
using chat.Droid.Framework;
using CalraRen.Chat;
using CalraRen.Chat.Logging;
using CalraRen.Chat.Model;
using CalraRen.Chat.UI.Chat;
using CalraRen.Chat.UI.Dna.TwoFactor;
using CalraRen.Chat.UI.Popups;
using System;
using System.Reactive.Linq;
using System.Threading;

namespace chat.Droid.App.EnterpriseInvite
{
    [Activity(Label = "EnterpriseInviteActivity", WindowSoftInputMode = SoftInput.AdjustResize, Theme = "@style/DraneNexTheme")]
    public class EnterpriseInviteActivity : EvdavanBaseActivity
    {
        private static readonly Logger Log = new Logger(typeof(EnterpriseInviteActivity));

        public const string EnterpriseInviteVmKey = "EnterpriseInviteVm";

        private IEnterpriseInvite enterpriseInviteVm;

        private LinearLayout llContent;
        private RelativeLayout rlUserInput;
        private ImageView ivLogo;
        private TextView tvTitle;
        private EditText etVerificationCode;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Saved state wins over the intent, so a recreated activity gets the view model saved
            // by OnSaveInstanceState rather than the one it was first started with.
            var key = savedInstanceState != null ? savedInstanceState.GetString(EnterpriseInviteVmKey) : Intent.GetStringExtra(EnterpriseInviteVmKey);

            enterpriseInviteVm = ApplicationUtilities
                .GetInstance(this)
                .RetrieveObject<IEnterpriseInvite>(key, false);

            SetContentView(Resource.Layout.activity_enterprise_invite);

            llContent = FindViewById<LinearLayout>(Resource.Id.llContent);
            llContent.ApplyBackgroundImage(this, ApplicationUtilities.GetInstance(this).BlueLoginTheme);

            // The logo is read from a resource embedded in the assembly that defines ImageCache;
            // the decoded bitmap is recycled in OnDestroy.
            var bitmapData = typeof(ImageCache).Assembly.GetManifestResourceStream("DraneNexStaticLogo.png");
            var bitmap = BitmapFactory.DecodeStream(bitmapData);

            ivLogo = FindViewById<ImageView>(Resource.Id.ivLogo);
            ivLogo.SetImageBitmap(bitmap);

            tvTitle = FindViewById<TextView>(Resource.Id.tvTitle);
            tvTitle.Text = TranslationExtensions.TrXXX("ChatEnterpriseJoinXXX", "Join XXX", enterpriseInviteVm.CompanyName);

            etVerificationCode = FindViewById<EditText>(Resource.Id.etVerificationCode);
        }

        /// <summary>
        /// The Export attribute exposes the method to Java under this name, so a layout's onClick
        /// attribute can call it.
        /// </summary>
        [Java.Interop.Export("RequestNewInvitation")]
        public void RequestNewInvitation(View view)
        {
            enterpriseInviteVm.RequestNewInvitation();
        }

        [Java.Interop.Export("GoBack")]
        public void GoBack(View view)
        {
            Finish();
        }

        [Java.Interop.Export("Submit")]
        public async void Submit(View view)
        {
            try
            {
                enterpriseInviteVm.VerificationCode = etVerificationCode.Text;

                await enterpriseInviteVm.Respond(InviteResponse.Yes);

                // The subscription is made before the refresh is requested, so a license change
                // raised by the refresh is not missed. Take(1) closes the screen on the first
                // change only, on the captured UI context.
                ChatApp.Instance.LicenseManager.WhenLicenseChanged
                    .ObserveOn(SynchronizationContext.Current)
                    .Take(1)
                    .Subscribe(license =>
                    {
                        Finish();
                    });

                ChatApp.Instance.LicenseManager.RefreshEvdavanLicense();
            }
            catch (Exception e)
            {
                // A failed response or refresh is only logged at debug level, and the screen stays
                // open.
                Log.Debug(e.Message);
            }
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            var key = ApplicationUtilities.GetInstance(this).SaveObject(enterpriseInviteVm);
            outState.PutString(EnterpriseInviteVmKey, key);
        }

        protected override void OnDestroy()
        {
            // After the base call, the logo bitmap decoded in OnCreate is recycled, which requires
            // the image's drawable to still be a BitmapDrawable. The ImageView wrapper is then
            // disposed.
            base.OnDestroy();

            ((BitmapDrawable)ivLogo.Drawable).Bitmap.Recycle();

            ivLogo.Dispose();
        }
    }
}
