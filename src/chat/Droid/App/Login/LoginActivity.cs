/*
 * Runs a step-by-step sign-in screen. A login view model exposes the current step, and the
 * activity shows one fragment per step, resizes the header and footer for that step and for the
 * visible window height, then starts the follow-up activity once the app reports a completed
 * login. On a fresh start at the email step, an AnimationCoordinator first plays a logo animation,
 * and the form is revealed when it finishes. OnCreate builds or restores the view model and
 * subscribes to login completion until Finish. OnStart subscribes to the view model's progress,
 * error, state and SSO streams, and OnStop drops those subscriptions. A biometric key check in
 * OnStart sets a flag that causes a new key to be generated once login completes.
 */
using System;
using System.IO;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Animation;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Security.Keystore;
using Android.Support.V4.Content;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using chat.Droid.App.Common.Extensions;
using chat.Droid.App.Common.SharedScreens;
using chat.Droid.App.Common.Views;
using chat.Droid.App.Login.Fragments;
using chat.Droid.App.Main;
using chat.Droid.Framework;
using CalraRen.Chat;
using CalraRen.Chat.Logging;
using CalraRen.Chat.Model;
using CalraRen.Chat.UI.Login;
using CalraRen.Chat.Utils;
using Microsoft.AppCenter;
using Plugin.CurrentActivity;
using SkiaSharp;
using SkiaSharp.Views.Android;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Java.Security;
using Javax.Crypto;
using CalraRen.Chat.Proto;
using Fragment = Android.Support.V4.App.Fragment;

namespace chat.Droid.App.Login
{
    /// <summary>
    /// AdjustResize shrinks the window when the soft keyboard opens; AdjustLayout detects this by
    /// comparing the container height with the display height.
    /// </summary>
    [Activity(Label = "DraneNex",WindowSoftInputMode = SoftInput.AdjustResize,
        ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/DraneNexTheme")]
    public class LoginActivity : FragmentActivity, AnimationCoordinator<SKCanvasView>.AnimationExtentions, AnimationCoordinator<SKCanvasView>.AnimationCallback,
        View.IOnLayoutChangeListener, ViewTreeObserver.IOnGlobalLayoutListener
    {
        /// <summary>
        /// Survives recreation through the application's object store (stored in
        /// OnSaveInstanceState, looked up in OnCreate) and is disposed in OnDestroy only when the
        /// activity is finishing.
        /// </summary>
        public ILogin LoginVM { get; private set; }
        public ProgressOverlay ProgressOverlay { get; private set; }

        /// <summary>
        /// Extra key under which CreateIntent stores the follow-up intent that NavigateAfterLogin
        /// later reads back.
        /// </summary>
        private const string AfterLoginIntentExtra= "after_login_intent_extra";

        /// <summary>
        /// ClearTop brings an existing LoginActivity to the front instead of stacking a second one;
        /// the caller's intent travels as a parcelable extra and is started after a successful
        /// login.
        /// </summary>
        public static Intent CreateIntent(Context context, Intent afterLoginIntent)
        {
            var loginIntent = new Intent(context, typeof(LoginActivity));
            loginIntent.AddFlags(ActivityFlags.ClearTop);
            loginIntent.PutExtra(AfterLoginIntentExtra, afterLoginIntent);
            return loginIntent;
        }

        /// <summary>
        /// isPaused is kept by OnPause/OnResume; when login completes while paused,
        /// navigateOnResume defers NavigateAfterLogin until the next OnResume.
        /// </summary>
        private bool isPaused;
        private bool navigateOnResume;
        private RelativeLayout rlLoginContainer;
        private ViewGroup vgHeader;
        private ViewGroup vgFooter;
        private ViewGroup llLoginToolbar;
        private ScrollView svScroller;
        private SKCanvasView skcvLogo;
        private SKBitmap bitmap;
        /// <summary>
        /// Assigned before the transaction is committed, so type checks on it see the new step even
        /// before the fragment's views exist.
        /// </summary>
        private Fragment currentFragment;

        private TextView tvScreenTitle;
        private TextView tvAppVersion;

        private ImageView ivBack;
        private ImageView ivETrust;
        private ImageView debugSettings;
        private TextView tvNext;
        private TextView tvTermsPrivacy;

        private AnimationCoordinator<SKCanvasView> coordinator;
        /// <summary>
        /// While true, AdjustLayout returns at once so it doesn't override the header height the
        /// intro animation is driving; CompletedAnimation clears it.
        /// </summary>
        private bool isAnimationOn;

        public int RealTopMargin;
        public int LogoBottom;

        /// <summary>
        /// Header heights taken from the full display height in OnCreate: the small one is one
        /// seventh of it and the large one is one third.
        /// </summary>
        private int headerHeightSmall;
        private int headerHeightLarge;

        /// <summary>
        /// Notification extras copied from the launching intent and forwarded to MainActivity when
        /// no follow-up intent was supplied.
        /// </summary>
        private string givenKeyFromNotification;
        private string eventCategory;

        /// <summary>
        /// Recreated in every OnStart and disposed in OnStop, because a disposed
        /// CompositeDisposable immediately disposes anything added to it later.
        /// </summary>
        private CompositeDisposable disposables;
        /// <summary>
        /// True only on a fresh launch at the email step with no way back; it decides between
        /// playing the intro animation and calling CompletedAnimation directly from OnStart.
        /// </summary>
        private bool needsToAnimate;

        /// <summary>
        /// Holds the login-completion subscription from OnCreate; it is disposed in Finish, not
        /// OnStop, so a login that completes while the activity is stopped still navigates.
        /// </summary>
        CompositeDisposable loginDisposable = new CompositeDisposable();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Window features must be requested before any content view is set.
            RequestWindowFeature(WindowFeatures.NoTitle);
            base.OnCreate(savedInstanceState);

            givenKeyFromNotification = Intent.GetStringExtra("KeyId");
            eventCategory = Intent.GetStringExtra("EventCategoryKey");

            SetContentView(Resource.Layout.LoginActivity);
            svScroller = FindViewById<ScrollView>(Resource.Id.sv_scroller);
            ivBack = FindViewById<ImageView>(Resource.Id.ivBack);
            tvNext = FindViewById<TextView>(Resource.Id.tvNext);
            llLoginToolbar = FindViewById<ViewGroup>(Resource.Id.llLoginToolbar);
            tvTermsPrivacy = FindViewById<TextView>(Resource.Id.tvTermsPrivacy);
            ivETrust = FindViewById<ImageView>(Resource.Id.ivETrust);
            skcvLogo = FindViewById<SKCanvasView>(Resource.Id.skcvLogo);

            // A quick login needs both extras to be non-empty; the email is handed to the account
            // manager here, and the password is applied further down once the view model exists.
            var quickLoginEmail = Intent.GetStringExtra("email");
            var password = Intent.GetStringExtra("password");

            var isQuickLogin = !string.IsNullOrEmpty(quickLoginEmail) && !string.IsNullOrEmpty(password);
            
            // On recreation the view model is looked up by the reference string saved in
            // OnSaveInstanceState; if the lookup yields null, a new view model is built below.
            if (savedInstanceState != null)
            {
                var vmRef = savedInstanceState.GetString("loginViewModel");
                LoginVM = ((DraneNex) Application).RetrieveObject<LoginVM>(vmRef);
            }
            else if (isQuickLogin)
            {
                ChatApp.Instance.AccountManager.QuickLoginEmail = quickLoginEmail;
            }

            if (LoginVM == null)
            {
                LoginVM = new LoginVM(ChatApp.Instance.Messenger, ChatApp.Instance.EvdavanApp,
                    ChatApp.Instance.AccountManager, ChatApp.Instance.PopupQueue, ChatApp.Instance.Platform);
            }

            int screenHeight = Resources.DisplayMetrics.HeightPixels;
            // For example, on a 1920 px tall display the small header is 274 px (integer division)
            // and the large one is 640 px.
            headerHeightSmall = 1 * screenHeight / 7;
            headerHeightLarge = 1* screenHeight / 3;

            LoadTrustELogo(ivETrust);
            SetUsingDraneNexText(tvTermsPrivacy);

            // Makes the current fragment push its field values into the view model before
            // advancing, so Next sees the latest input.
            tvNext.Click += (sender, args) =>
            {
                try
                {
                    if (currentFragment is ILoginFragment edt)
                    {
                        edt.CommitEdit();

                        // The security-question fragment raises IsAFieldEmpty during CommitEdit;
                        // the flag is reset and the step is not advanced, so the next tap is
                        // evaluated afresh.
                        if(currentFragment is SecurityQAFragment fragment)
                        {
                            if (fragment.IsAFieldEmpty)
                            {
                                fragment.IsAFieldEmpty = false;
                                return;
                            }
                        }
                    }

                    LoginVM.Next();
                }
                catch (Exception e)
                {
                    LoginVM.HandleError(e);
                    if (LoginVM.CanGoBack)
                    {
                        LoginVM.Back();
                    }
                }
            };

            ivBack.Click += (sender, args) => LoginVM.Back();

            // Draws whatever bitmap was last set, either an animation frame from DrawFrame or the
            // static logo from CompletedAnimation, stretched to the canvas; before either is set
            // the canvas is only cleared.
            skcvLogo.PaintSurface += (sender, args) =>
            {
                args.Surface.Canvas.Clear();
                if (bitmap != null)
                {
                    args.Surface.Canvas.DrawBitmap(bitmap, bitmap.Info.Rect, args.Info.Rect);
                }
                args.Surface.Canvas.Flush();
            };

            // Counts logo taps: the first four only increment the counter, and the fifth and every
            // later tap show a toast with the package version name and code.
            int showVersionCounter = 0;
            skcvLogo.Click += (sender, args) =>
            {
                if (showVersionCounter < 4)
                {
                    showVersionCounter++;
                    return;
                }

                var info = PackageManager.GetPackageInfo(PackageName, 0);
                Toast.MakeText(this, string.Format("Package version: {0}, version code: {1}", info.VersionName, info.VersionCode), ToastLength.Short).Show();
            };

            rlLoginContainer = FindViewById<RelativeLayout>(Resource.Id.rlLoginContainer);
            rlLoginContainer.ApplyBackgroundImage(this,
                ApplicationUtilities.GetInstance(this).BlueLoginTheme);

            vgHeader = FindViewById<ViewGroup>(Resource.Id.vgHeader);
            vgFooter = FindViewById<ViewGroup>(Resource.Id.vgFooter);

            vgFooter.RemoveView(ivETrust);

            tvScreenTitle = FindViewById<TextView>(Resource.Id.tvScreenTitle);
            // Kept hidden until the intro animation fades it in or CompletedAnimation sets it
            // fully opaque.
            tvScreenTitle.Alpha = 0;

            ProgressOverlay = FindViewById<ProgressOverlay>(Resource.Id.vgProgress);
            // Starts the obsolete-app check without waiting for it; its dialog can appear later on
            // top of the form.
            CheckIfUpdateNeeded();

            // Only on a fresh quick login: if the view model is already at the password step, it
            // fills the password and advances without user input.
            if (isQuickLogin && savedInstanceState == null && LoginVM.State is ILoginPassword quickPassword)
            {
                quickPassword.SetPassword(password);
                LoginVM.Next();
            }

            this.needsToAnimate = false;
            if (savedInstanceState == null)
            {
                // After recreation no intro is played, even if the flow is still at the first
                // email step.
                this.needsToAnimate = LoginVM.State is ILoginEmail && !LoginVM.CanGoBack;
            }
            if (this.needsToAnimate)
            {
                isAnimationOn = true;
                coordinator = new AnimationCoordinator<SKCanvasView>(this);
                // Frames are decoded and registered off the UI thread; the coordinator then calls
                // back into DrawFrame and AnimationComplete.
                RegisterCoordinatorInBackground();

                llLoginToolbar.Visibility = ViewStates.Gone;
                tvTermsPrivacy.Visibility = ViewStates.Gone;
                ivETrust.Visibility = ViewStates.Gone;
                // -1 is MATCH_PARENT, so during the intro the header fills the screen and the
                // toolbar, terms text and seal stay hidden.
                vgHeader.LayoutParameters.Height = -1;
            }

            // Login completion is handled on a dedicated event-loop thread, and only the
            // navigation step is posted back to the UI thread.
            var computationScheduler = new EventLoopScheduler();
            ChatApp.Instance.WhenLogin
                .ObserveOn(computationScheduler) //using a computation thread since we won't need to use the UI thread
                .Subscribe(_ =>
                {
                    // When OnStart found the stored biometric key unusable, a fresh AES key is
                    // generated under the same "biometrics" alias after a password login, using
                    // CBC with PKCS7 padding and requiring user authentication, the same
                    // transformation OnStart tests.
                    if (isBiometricKeyInvalidated)
                    {
                        var keyStore = KeyStore.GetInstance("AndroidKeyStore");
                        var keyGenParameters = new KeyGenParameterSpec.Builder("biometrics", KeyStorePurpose.Encrypt | KeyStorePurpose.Decrypt).SetBlockModes(KeyProperties.BlockModeCbc).SetEncryptionPaddings(KeyProperties.EncryptionPaddingPkcs7).SetUserAuthenticationRequired(true).Build();
                        var keyGenerator = KeyGenerator.GetInstance(KeyProperties.KeyAlgorithmAes, "AndroidKeyStore");
                        keyStore.Load(null);
                        keyGenerator.Init(keyGenParameters);
                        keyGenerator.GenerateKey();
                    }

                    GC.Collect();

                    // Navigation has to run on the UI thread; when the activity is paused it is
                    // deferred to OnResume through navigateOnResume.
                    RunOnUiThread(() =>
                    {
                        if (!isPaused)
                        {
                            NavigateAfterLogin();
                        }
                        else
                        {
                            navigateOnResume = true;
                        }
                    });

                    GC.Collect();
                }).AddToDisposable(loginDisposable);

        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            // Stores the view model in the application object and saves only the returned
            // reference as a string, which OnCreate passes to RetrieveObject.
            outState.PutString("loginViewModel", ((DraneNex) Application).StoreObject(LoginVM).ToString());
        }

        protected override void OnStart()
        {
            base.OnStart();

            var info = PackageManager.GetPackageInfo(PackageName, 0);
            tvAppVersion = FindViewById<TextView>(Resource.Id.tvAppVersion);
            tvAppVersion.SetTextSize(Android.Util.ComplexUnitType.Sp, 10);
            // Shows the version name and version code joined by a dot, for example "2.5" and 130
            // become "2.5.130".
            tvAppVersion.Text = info.VersionName + "." + info.VersionCode;

            // Tests the stored biometric key by initializing an encrypt cipher with it; an
            // InvalidKeyException sets isBiometricKeyInvalidated, which hides the biometric prompt
            // in UpdateView and triggers key regeneration after login.
            if ((ChatApp.Instance.Platform as AndroidPlatform).Biometrics.IsAvailable)
            {
                var androidKeyStore = KeyStore.GetInstance("AndroidKeyStore");
                androidKeyStore.Load(null);
                var key = androidKeyStore.GetKey("biometrics", null);

                try
                {
                    Cipher.GetInstance("AES/CBC/PKCS7Padding").Init(CipherMode.EncryptMode, key);
                }
                catch (Java.Security.InvalidKeyException)
                {
                    // biometrics key is invalidated, tell the user to login with their master password to restablish creds
                    isBiometricKeyInvalidated = true;
                    DialogHelper.MessageDialog(this, "master_password_required".Tr(), "biometrics_updated".Tr()).Subscribe();
                }
            }

            disposables = new CompositeDisposable();

            // Applies the background again once the initial background image has loaded, since the
            // call in OnCreate may run before that.
            ApplicationUtilities.GetInstance(this).WhenBackgroundImageLoadedInitially
                .Subscribe(_ =>
                {
                    rlLoginContainer.ApplyBackgroundImage(this,
                        ApplicationUtilities.GetInstance(this).BlueLoginTheme);
                }).AddToDisposable(disposables);

            // OnStart runs on the UI thread, so observing on the current synchronization context
            // delivers these view model events on the UI thread.
            LoginVM.WhenProgress.ObserveOn(SynchronizationContext.Current)
                .Subscribe(showProgress =>
                {
                    ProgressOverlay.Show(showProgress);
                }).AddToDisposable(disposables);

            LoginVM.WhenError.ObserveOn(SynchronizationContext.Current)
                .Subscribe(ShowLoginError).AddToDisposable(disposables);

            LoginVM.WhenState.ObserveOn(SynchronizationContext.Current)
                .Subscribe(UpdateView).AddToDisposable(disposables);

            LoginVM.WhenSsoLogin.ObserveOn(SynchronizationContext.Current)
                .Subscribe(SsoLogin).AddToDisposable(disposables);

            // A layout change only raises a flag, and the global-layout callback runs AdjustLayout
            // afterwards; removal is registered as a disposable so OnStop detaches both listeners.
            rlLoginContainer.AddOnLayoutChangeListener(this);
            rlLoginContainer.ViewTreeObserver.AddOnGlobalLayoutListener(this);
            Disposable.Create(() =>
            {
                rlLoginContainer.RemoveOnLayoutChangeListener(this);
                rlLoginContainer.ViewTreeObserver.RemoveOnGlobalLayoutListener(this);
            }).AddToDisposable(disposables);

            // Renders the current step at once, since WhenState is not assumed to replay it to a
            // new subscriber.
            UpdateView(LoginVM.State);

            // Without an intro animation the static logo and final layout are applied immediately.
            if (!this.needsToAnimate)           
                this.CompletedAnimation();
        }

        public override void Finish()
        {
            base.Finish();
            // Ends the login-completion subscription as soon as the activity is finishing, so a
            // later login event cannot start a second navigation.
            loginDisposable.Dispose();
        }

        protected override void OnStop()
        {
            base.OnStop();
            disposables.Dispose();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The view model is kept on configuration changes because OnCreate reclaims it from
            // the object store; it is only disposed when the activity really goes away.
            if (IsFinishing)
            {
                LoginVM.Dispose();
            }
        }

        private bool adjustLayoutRequested;

        public void OnLayoutChange(View v, int left, int top, int right, int bottom, int oldLeft, int oldTop, int oldRight, int oldBottom)
        {
            // Only a change in the bottom edge counts, as when the keyboard resizes the window;
            // other layout changes don't trigger AdjustLayout.
            if (oldBottom != bottom)
            {
                adjustLayoutRequested = true;
            }
        }

        public void OnGlobalLayout()
        {
            // The flag is cleared before adjusting so the layout requests made by AdjustLayout
            // don't cause an endless repeat.
            if (adjustLayoutRequested)
            {
                adjustLayoutRequested = false;
                AdjustLayout();
            }
        }

        /// <summary>
        /// Steps that show the terms and privacy line in the footer; a null view model or any other
        /// step hides it.
        /// </summary>
        private bool PrivacyPolicyVisible()
        {
            switch (LoginVM?.State)
            {
                case ILoginRegister _:
                case ILoginPassword _:
                case ILoginAddInfo _:
                case ILoginAnswerSecurityQuestion _:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The ivETrust seal appears on the email step as well as on every step that shows the
        /// privacy line.
        /// </summary>
        private bool TrustEVisible()
        {
            if (LoginVM?.State is ILoginEmail)
            {
                return true;
            }

            return this.PrivacyPolicyVisible();
        }

        private string NextButtonTitle()
        {
            switch (LoginVM?.State)
            {
                case ILoginTwoFactor twoFactor:
                    // A two-factor step reads "Next" for device approval and "Done" for any other
                    // reason.
                    return twoFactor.Reason == VerificationReason.DeviceApproval ? "Next".Tr() : "Done".Tr();
                case ILoginPassword _:
                    return "sign_in".Tr();

                case ILoginChooseSecurityQuestion _:
                   return "Save".Tr();
                case ILoginEnterprise _:
                    return "enterprise_sso_connect_button".Tr();
                default:
                    return "Next".Tr();
            }
        }

        /// <summary>
        /// Controls the forward arrow on the Next button; two-factor shows it only for device
        /// approval, matching the "Next" title there.
        /// </summary>
        private bool ShowNextArrow()
        {
            switch (LoginVM?.State)
            {
                case ILoginRegister _:
                case ILoginEmail _:
                case ILoginAddInfo _:
                case ILoginAnswerSecurityQuestion _:
                case ILoginEnterprise _:
                    return true;
                case ILoginTwoFactor twoFactor:
                    return twoFactor.Reason == VerificationReason.DeviceApproval;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Content size per step picks the header height: add-info gets the small header, email in
        /// portrait with the enable_small_content_height resource set gets the large header, and
        /// everything else is medium.
        /// </summary>
        private ContentHeight StepContentHeight()
        {
            switch (LoginVM?.State)
            {
                case ILoginAddInfo _:
                    return ContentHeight.Large;
                case ILoginEmail _:
                    if (Resources.DisplayMetrics.HeightPixels > Resources.DisplayMetrics.WidthPixels && Resources.GetBoolean(Resource.Boolean.enable_small_content_height))
                    {
                        return ContentHeight.Small;
                    }
                    return ContentHeight.Medium;
            }

            return ContentHeight.Medium;
        }

        /// <summary>
        /// Reconciles chrome and header with the current fragment and window height; UpdateView,
        /// the global-layout callback and CompletedAnimation all call it.
        /// </summary>
        private void AdjustLayout()
        {
            // Skipped while the intro animation owns the header, and while the container is
            // mid-layout so no layout is requested from within a layout pass.
            if (isAnimationOn || rlLoginContainer.IsInLayout) return;
            // True when the container is shorter than 85% of the display, for example under 1632
            // px on a 1920 px display, as when the keyboard is open; the name covers that case
            // too, not only real landscape.
            bool landscape = this.Resources.DisplayMetrics.HeightPixels * 0.85 > rlLoginContainer.Height;

            if (currentFragment is BiometricFragment)
            {
                svScroller.SetBackgroundColor(Color.Transparent);
            }
            else
            {
                svScroller.SetBackgroundColor(Color.White);
            }

            // The biometric step hides the toolbar, terms text and seal and keeps a transparent
            // scroller background; every other step gets a white background and shows chrome based
            // on the step and on window height.
            if (currentFragment is BiometricFragment)
            {
                llLoginToolbar.Visibility = ViewStates.Gone;
                tvTermsPrivacy.Visibility = ViewStates.Gone;
                ivETrust.Visibility = ViewStates.Gone;
            }
            else
            {
                llLoginToolbar.Visibility = ViewStates.Visible;
                tvTermsPrivacy.Visibility = landscape || !this.PrivacyPolicyVisible() ? ViewStates.Gone : ViewStates.Visible;
                ivETrust.Visibility = landscape || !this.TrustEVisible() ? ViewStates.Gone : ViewStates.Visible;
                ivBack.Visibility = LoginVM.CanGoBack ? ViewStates.Visible : ViewStates.Gone;
                tvNext.Text = NextButtonTitle();
                BitmapDrawable nextArrow = null;
                if (this.ShowNextArrow())
                {                    
                    // The arrow is scaled to 18 dp and tinted gray; when the arrow is not shown or
                    // the drawable has no bitmap, null clears any earlier arrow.
                    int size = ApplicationUtilities.ConvertDpToPixels(18);
                    var original = ((BitmapDrawable)ContextCompat.GetDrawable(this, Resource.Drawable.ic_arrow_forward))?.Bitmap;
                    if (original != null)
                    {
                        nextArrow = new BitmapDrawable(this.Resources, Bitmap.CreateScaledBitmap(original, size, size, filter: true));
                        nextArrow.SetColorFilter(Color.ParseColor("#555555"), PorterDuff.Mode.SrcAtop);
                    }
                }
                tvNext.SetCompoundDrawablesWithIntrinsicBounds(null, null, nextArrow, null);
            }

            // Wider-than-tall displays, and always the security-question step, collapse the header
            // to zero height, except on the biometric step, which keeps the large header.
            var shouldUseLandscapeLayout = Resources.DisplayMetrics.WidthPixels > Resources.DisplayMetrics.HeightPixels;

            if (currentFragment is Common.SharedScreens.SecurityQAFragment)
            {
                shouldUseLandscapeLayout = true;
            }

            if (shouldUseLandscapeLayout)
            {
                if(!(currentFragment is BiometricFragment))
                {
                    vgHeader.LayoutParameters.Height = 0;
                }
                else
                {
                    vgHeader.LayoutParameters.Height = headerHeightLarge;
                }
            }
            else
            {
                switch (this.StepContentHeight())
                {
                    case ContentHeight.Small:
                        vgHeader.LayoutParameters.Height = headerHeightLarge;
                        break;
                    case ContentHeight.Large:
                        vgHeader.LayoutParameters.Height = headerHeightSmall;
                        break;
                    case ContentHeight.Medium:
                        // For medium content the header is small when the window is shortened and
                        // large otherwise.
                        vgHeader.LayoutParameters.Height = landscape ? headerHeightSmall : headerHeightLarge;
                        break;
                }
            }

            // Changing LayoutParameters.Height takes effect only after a layout request.
            vgHeader.RequestLayout();
            vgFooter.RequestLayout();
        }

        public override void OnBackPressed()
        {
            // Back steps through the login flow first and only leaves the activity when the view
            // model has no earlier step.
            if (LoginVM.CanGoBack)
            {
                LoginVM.Back();
            }
            else
            {
                base.OnBackPressed();
            }
        }

        private async void CheckIfUpdateNeeded()
        {
            // The dialog is shown when this awaited call returns true; the call is not awaited by
            // OnCreate, so it finishes after the screen is already up.
            var isAppUpToDate = await ChatApp.Instance.EvdavanApp.IsChatObsolete();
            if (isAppUpToDate)
            {
                // Where(x => x) lets only the confirm choice through; the other choice just
                // dismisses the dialog and the login continues.
                DialogHelper.YesNoDialog(this,
                        "DraneNex",
                        "Please update DraneNex to the latest version.",
                        "Update the app",
                        "Continue offline",
                        true)
                    .Where(x => x)
                        .Subscribe(_ =>
                        {
                            try
                            {
                                // Opens the store listing through the market scheme; when that
                                // intent fails, the catch opens the web listing instead, and
                                // finally closes the activity in both cases.
                                StartActivity(new Intent(Intent.ActionView,
                                    Android.Net.Uri.Parse(
                                        "market://details?id=com.gallarel.android_apps.evdavan")));
                            }
                            catch
                            {
                                StartActivity(new Intent(Intent.ActionView,
                                    Android.Net.Uri.Parse(
                                        "https://play.google.com/store/apps/details?id=com.gallarel.android_apps.evdavan")));
                            }
                            finally
                            {
                                Finish();
                            }
                        });
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            isPaused = true;
        }

        protected override void OnResume()
        {
            base.OnResume();
            isPaused = false;
            // Completes a navigation that the login-completion handler deferred while the activity
            // was paused.
            if (navigateOnResume)
            {
                navigateOnResume = false;
                NavigateAfterLogin();
            }
        }

        protected override void OnPostResume()
        {
            base.OnPostResume();
            // A pending logout URL is opened in an invisible web dialog with DoLogout set, so the
            // sign-out page loads without being shown.
            var logoutUrl = ChatApp.Instance.AccountManager.GetLogoutUrl();
            if (!string.IsNullOrEmpty(logoutUrl))
            {
                var browserDialogFragment = new WebDialogFragment() { DoLogout = true, StartInvisible = true};
                browserDialogFragment.Show(SupportFragmentManager, "sso");
                browserDialogFragment.NavigateToUrl(logoutUrl);
            }
        }

        private void ShowLoginError(LoginVM.LoginError loginError)
        {
            // An expired access token offers a retry or a password reset; every other error shows
            // a plain message dialog.
            if (loginError.ErrorType == LoginErrorType.AccessTokenExpired)
            {
                DialogHelper.YesNoDialog(this, "Error".Tr(), loginError.Message, "OK".Tr(), "recovery_forgotpass".Tr(), false)
                    .Subscribe(b =>
                    {
                        // Confirming re-enables and clears the password fields, or cancels the
                        // biometric prompt; the other choice starts forgot-password when the step
                        // is the password step.
                        if (b)
                        {
                            switch (currentFragment)
                            {
                                case PasswordFragment pv:
                                    {
                                        pv.EnableFields(true);
                                        pv.ResetPasswordField();
                                        break;
                                    }
                                case BiometricFragment bf:
                                    {
                                        bf.Cancel();
                                        break;
                                    }
                            }
                        }
                        else
                        {
                            if (LoginVM.State is ILoginPassword lpw)
                            {
                                lpw.ForgotPassword();
                            }
                        }
                    });
            }
            else
            {
                // After the message is dismissed the progress overlay is hidden and all input
                // under the root container is re-enabled, but only when the current fragment is a
                // login step fragment.
                DialogHelper.MessageDialog(this, loginError.Title, loginError.Message).Subscribe(_ =>
                {
                    ProgressOverlay.Show(false);
                    if (currentFragment is ILoginFragment)
                    {
                        EnableFields(rlLoginContainer, true);
                    }
                });
            }
        }

        /// <summary>
        /// Recurses into nested groups and sets Enabled only on leaf views; ViewGroups themselves
        /// keep their own enabled state.
        /// </summary>
        public void EnableFields(ViewGroup vg, bool enabled)
        {
            for (int i = 0; i < vg.ChildCount; i++)
            {
                var child = vg.GetChildAt(i) as ViewGroup;
                if (child != null)
                {
                    EnableFields(child, enabled);
                }
                else
                {
                    vg.GetChildAt(i)
                        .Enabled = enabled;
                }
            }
        }

        private void NavigateAfterLogin()
        {
            Intent afterLoginIntent;
            // A follow-up intent passed through CreateIntent takes priority; otherwise
            // MainActivity opens, with the notification key and category forwarded when a key was
            // supplied.
            if (Intent.HasExtra(AfterLoginIntentExtra))
            {
                afterLoginIntent = (Intent) Intent.GetParcelableExtra(AfterLoginIntentExtra);
            }
            else
            {
                afterLoginIntent = new Intent(this, typeof(MainActivity));

                if (!string.IsNullOrEmpty(givenKeyFromNotification))
                {
                    afterLoginIntent.PutExtra("LaunchedAppFromNotification", true);
                    afterLoginIntent.PutExtra("KeyId", givenKeyFromNotification);
                    afterLoginIntent.PutExtra("EventCategoryKey", eventCategory);
                }

                afterLoginIntent.AddFlags(ActivityFlags.ClearTop);
            }

            StartActivity(afterLoginIntent);
            // Finishing also disposes the login-completion subscription through the Finish
            // override.
            Finish();
        }

        private void SsoLogin(SsoProviderInfo info)
        {
            var dialog = new WebDialogFragment();
            dialog.Vm = new SsoTokenVM();
            // Tokens are forwarded to the view model for every action except "commit_password".
            dialog.Vm.WhenToken
                .Where(_ => info.Action != "commit_password")
                .Subscribe(x =>
                {
                    LoginVM.OnSsoLoginToken.OnNext(x);
                });
            // The dialog starts invisible and loads the provider's login URL for the requested
            // action.
            dialog.NavigateToUrl(info.GetLoginUrl(info.Action));
            dialog.StartInvisible = true;
            dialog.Show(SupportFragmentManager, "sso");
        }

        private bool isBiometricKeyInvalidated;

        /// <summary>
        /// Maps the view model's state to a fragment and screen title; an unknown state replaces no
        /// fragment, but the title is still set, to null, which clears it.
        /// </summary>
        void UpdateView(object state)
        {
            Fragment f = null;
            string title = null;

            switch (state)
            {
                case ILoginEmail email:
                    f = new EmailFragment {Vm = email};
                    title = "fastfill_welcome".Tr("Welcome");
                    break;
                case ILoginEnterprise enterprise:
                    f = new EnterpriseFragment {Vm = enterprise};
                    title = "fastfill_welcome".Tr("Welcome");
                    break;
                case ILoginPassword password:
                    {
                        AppCenter.SetUserId(password.Account.AccountId.Email);

                        title = "rapidstart_welcome_back".Tr("Welcome Back");
                        // The biometric prompt appears only when fingerprint is enabled for the
                        // account, the key is still valid, a biometric password exists, the prompt
                        // is wanted and there is no earlier step to return to.
                        if (ChatApp.Instance.AccountManager.IsFingerprintEnabledFor(password.Account.AccountId.Email) && !isBiometricKeyInvalidated && password.HasBiometricPassword && password.ShouldShowBiometricPrompt && !LoginVM.CanGoBack)
                        {
                            tvScreenTitle.Visibility = ViewStates.Gone;
                            var bf = new BiometricFragment {Vm = password};
                            f = bf;
                            // Cancelling clears ShouldShowBiometricPrompt and renders the same
                            // state again, which then falls through to the password fragment;
                            // Take(1) stops the handler from firing more than once.
                            bf.WhenCancel.Take(1).Subscribe(_ =>
                            {
                                tvScreenTitle.Visibility = ViewStates.Visible;
                                password.ShouldShowBiometricPrompt = false;
                                UpdateView(password);
                            });
                            break;
                        }

                        tvScreenTitle.Visibility = ViewStates.Visible;

                        var pf = new PasswordFragment { Vm = password, isBiometricKeyInvalidated = isBiometricKeyInvalidated };
                        f = pf;
                        // Requesting biometrics sets ShouldShowBiometricPrompt and renders the
                        // state again, which switches to the biometric fragment when the other
                        // conditions still hold.
                        pf.WhenLaunchBiometric.Take(1).Subscribe(_ =>
                        {
                            tvScreenTitle.Visibility = ViewStates.Gone;
                            password.ShouldShowBiometricPrompt = true;
                            UpdateView(password);
                        });
                        break;
                    }
                case ILoginAnswerSecurityQuestion qa:
                    f = new SecurityAnswerFragment {Vm = qa};
                    break;
                case ILoginChangeMasterPassword changeMasterPassword:
                    f = new ChangeMasterPasswordFragment {Vm = changeMasterPassword};
                    // Passes this activity's type name under the PreviousActivity key in the
                    // fragment arguments.
                    var args = new Bundle();
                    args.PutString(GetString(Resource.String.PreviousActivity), GetType().FullName);
                    f.Arguments = args;
                    break;
                case ILoginRegister register:
                    title = "ChatSuperFastSignup".Tr("Super Fast Signup");
                    f = new RegisterFragment {Vm = register};
                    break;
                case ILoginTwoFactor twoFactor:
                    title = "ChatVerification".Tr("Verification");
                    f = new TwoFactor {Vm = twoFactor};
                    break;
                case ILoginDuo duo:
                    title = "ChatVerification".Tr("Verification");
                    f = new DuoTwoFactorFragment {Vm = duo};
                    break;
                case ILoginAddInfo addInfo:
                    title = "fastfill_welcome".Tr("Welcome");
                    f = new AddInfoFragment {Vm = addInfo};
                    break;
                case ILoginChooseSecurityQuestion chooseQA:
                    f = new Common.SharedScreens.SecurityQAFragment {Vm = chooseQA};
                    break;
            }

            if (f != null)
            {
                // The fragment is swapped before AdjustLayout so the layout reflects the new step.
                this.MakeFragmentTransaction(f);
                this.AdjustLayout();
            }

            tvScreenTitle.Text = title;
        }

        void MakeFragmentTransaction(Fragment fragment, bool isCustomAnimationEnabled = false)
        {
            currentFragment = fragment;
            // Replace removes whatever fragment is in contentFrame, so only one step is shown at a
            // time under the "loginContent" tag.
            var transaction = SupportFragmentManager.BeginTransaction()
                .Replace(Resource.Id.contentFrame, fragment, "loginContent");
            if (isCustomAnimationEnabled)
            {
                transaction.SetCustomAnimations(Resource.Animation.slide_in_right, Resource.Animation.slide_out_left);
            }
            transaction.Commit();
        }

        /// <summary>
        /// Reading the embedded logo resource and registering it runs on a thread-pool thread,
        /// keeping the decoding work off OnCreate's UI thread.
        /// </summary>
        private void RegisterCoordinatorInBackground()
        {
            Task.Run(() =>
            {
                var stream = typeof(ImageCache).Assembly.GetManifestResourceStream("DraneNexStaticLogo.png");
                coordinator.RegisterImage(stream, skcvLogo);
            });
        }

        public void DrawFrame(SKCanvasView container, SKBitmap frame)
        {
            // Called by the coordinator for each frame; PostInvalidate queues a redraw from any
            // thread, and PaintSurface then draws this bitmap.
            bitmap = frame;
            container.PostInvalidate();
        }

        public void AnimationComplete(SKCanvasView container, SKBitmap frame)
        {
            // The coordinator may call back from a background thread, so the view animation is
            // built and started on the UI thread.
            RunOnUiThread(() =>
            {
                // Shrinks the full-screen header from its current height down to the large header
                // height.
                var fromY = vgHeader.Height;
                var toY = this.headerHeightLarge;

                //Animation of background
                var animator = ValueAnimator.OfFloat(0, 1);
                const int animDuration = 2500;

                animator.Update += (sender, args) =>
                {
                    var fraction = args.Animation.AnimatedFraction;


                    // The header shrink and logo scale start 1000 ms into the 2500 ms run; at
                    // fraction 0.7 (1750 ms) progress is 750/1500 = 0.5, so the height is halfway
                    // and the logo scale is 1 - 0.5 × 0.4 = 0.8.
                    if (fraction * animDuration > 1000)
                    {
                        var inRange1 = (fraction * animDuration - 1000) / (animDuration - 1000);
                        var newHeight = (int)(fromY - ((fromY - toY) * inRange1));
                        vgHeader.LayoutParameters.Height = newHeight;
                        rlLoginContainer.RequestLayout();
                        container.ScaleX = (float)(1 - ((inRange1) * .4));
                        container.ScaleY = (float)(1 - ((inRange1) * .4));
                    }
                    // The title and email field fade in over the final 500 ms; at fraction 0.9
                    // (2250 ms) progress is 250/500 = 0.5.
                    int start = animDuration - 500;
                    if (fraction * animDuration > start)
                    {
                        var inRange = (fraction * animDuration - start) / (animDuration - start);
                        tvScreenTitle.Alpha = inRange;

                        if (ivETrust.Visibility == ViewStates.Gone)
                        {
                            ivETrust.Visibility = ViewStates.Visible;
                        }

                        if (currentFragment is EmailFragment eFrag)
                        {
                            eFrag.EtEmail.Alpha = inRange;
                            eFrag.EtEmail.ScaleX = inRange;
                            ivETrust.Alpha = inRange;
                        }
                    }
                };

                // Hides the seal and collapses the email field at the start so the final phase can
                // fade and widen them from zero.
                animator.AnimationStart += (sender, args) =>
                {
                    if (currentFragment is EmailFragment eFrag)
                    {
                        ivETrust.Alpha = 0;
                        eFrag.EtEmail.Alpha = 0;
                        eFrag.EtEmail.ScaleX = 0;
                    }
                };

                animator.AnimationEnd += (sender, args) =>
                {
                    // Applies the static logo and final layout once the animation ends.
                    CompletedAnimation();
                };

                animator.SetDuration(animDuration);
                animator.Start();
            });
        }

        /// <summary>
        /// Shared end state for both launches: after the intro animation and directly from OnStart
        /// when there is no intro.
        /// </summary>
        void CompletedAnimation()
        {

            var stream = typeof(ImageCache).Assembly.GetManifestResourceStream("DraneNexStaticLogo.png");
            bitmap = SKBitmap.Decode(stream);
            skcvLogo.PostInvalidate();
            if ((skcvLogo.LayoutParameters is FrameLayout.LayoutParams fp))
            {
                // Logo width is half the display width but at least half the bitmap width, with
                // height keeping the aspect ratio; for example, 1080 px on an 800×200 logo gives
                // 540×135.
                var width = Resources.DisplayMetrics.WidthPixels / 2;
                if (width < bitmap.Width / 2)
                {
                    width = bitmap.Width / 2;
                }

                var height = (bitmap.Height * width) / bitmap.Width;

                fp.Width = width;
                fp.Height = height;
                int margin = ApplicationUtilities.ConvertDpToPixels(15);
                // A negative top margin of 15 dp pulls the logo upward.
                fp.SetMargins(0, -margin, 0, 0);
            }

            tvScreenTitle.Alpha = 1;

            if (currentFragment is EmailFragment eFrag)
            {
                
                if (eFrag.EtEmail != null)
                {
                    eFrag.EtEmail.Alpha = 1;
                    eFrag.EtEmail.ScaleX = 1;
                    eFrag.EtEmail.RequestFocus();
                }

                ivETrust.Alpha = 1;

                var inputManager = InputMethodManager.FromContext(this);
                // Focuses the email field and asks for the soft keyboard so typing can start right
                // away.
                inputManager.ShowSoftInput(eFrag.EtEmail, ShowFlags.Implicit);
            }

            // Clearing the flag before AdjustLayout is required, since AdjustLayout returns early
            // while it is set.
            isAnimationOn = false;
            AdjustLayout();
        }

        internal void LoadTrustELogo(ImageView ivETrust)
        {
            var stream = typeof(ImageCache).Assembly.GetManifestResourceStream("TrusteCertified.png");

            // The seal image comes from an embedded resource; tapping it opens the certification
            // validation page in a browser.
            ivETrust.SetImageBitmap(BitmapFactory.DecodeStream(stream));
            ivETrust.SetOnClickListener(new ViewClickListener(() =>
            {
                StartActivity(new Intent(Intent.ActionView,
                            Android.Net.Uri.Parse(
                                $"https://privacy-policy.truste.com/certified-policy/mobile/app/en/Evdavan.com/validation.html")));
            }));
        }

        private void SetUsingDraneNexText(TextView tvTermsPrivacy)
        {
            string terms = "footer.new_terms".Tr();
            string privacy = "footer.new_privacy".Tr();
            string combined = terms + " & " + privacy;
            // The combined "terms & privacy" text is inserted into the translated sentence, and
            // each part found in the result becomes its own tap target.
            string fullText =
                "ChatTermsXXX".TrXXX("By using DraneNex you agree to its XXX", new string[] { combined });

            SpannableStringBuilder spanSSB = new SpannableStringBuilder(fullText);

            // The terms span passes 0 and the privacy span passes 1 as the first argument to
            // LaunchTermsOrPrivacyActivity.
            TextClickSpan terms_click = new TextClickSpan(() =>
            {
                ApplicationUtilities.LaunchTermsOrPrivacyActivity(this, 0, 0);
            });

            TextClickSpan privacy_click = new TextClickSpan(() =>
            {
                ApplicationUtilities.LaunchTermsOrPrivacyActivity(this, 1, 0);
            });

            // Ordinal search; if a translation does not contain the exact text, that span is
            // skipped rather than placed at a wrong index.
            int tStart = fullText.IndexOf(terms, StringComparison.Ordinal);

            if (tStart >= 0)
            {
                spanSSB.SetSpan(terms_click, tStart, tStart + terms.Length, SpanTypes.ExclusiveExclusive);
            }

            tStart = fullText.IndexOf(privacy, StringComparison.Ordinal);
            if (tStart >= 0)
            {
                spanSSB.SetSpan(privacy_click, tStart, tStart + privacy.Length, SpanTypes.ExclusiveExclusive);
            }

            // The combined phrase is colored, then the first '&' in the full text is set to black.
            tStart = fullText.IndexOf(combined, StringComparison.Ordinal);
            if (tStart >= 0)
            {

                ForegroundColorSpan spanstyle = new ForegroundColorSpan(Color.ParseColor("#CF9F24"));
                spanSSB.SetSpan(spanstyle, tStart, tStart + combined.Length,
                    SpanTypes.ExclusiveExclusive);

                tStart = fullText.IndexOf('&');

                spanstyle = new ForegroundColorSpan(Color.Black);
                spanSSB.SetSpan(spanstyle, tStart, tStart + '&'.ToString().Length,
                    SpanTypes.ExclusiveExclusive);
            }

            tvTermsPrivacy.SetText(spanSSB, TextView.BufferType.Spannable);
            // LinkMovementMethod is needed for taps on the clickable spans to reach their
            // handlers.
            tvTermsPrivacy.MovementMethod = LinkMovementMethod.Instance;
        }

        private static readonly Logger Log = new Logger(typeof(LoginActivity));
    }
}
