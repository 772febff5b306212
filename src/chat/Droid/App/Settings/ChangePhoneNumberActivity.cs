/*
 * Runs a two-page phone-number change inside a ViewFlipper: page 0 takes the new number and
 * region, and page 1 takes the verification code. A Next tap on page 0 subscribes a finishing
 * observer and then awaits changePhoneVm.Save, passing it a deferred observable. Each subscription
 * to that observable moves the screen to page 1 (when the number is valid) and receives
 * verificationCodeSubject. Codes of at least six characters are pushed into that subject on later
 * Next taps. CancelPressed returns to page 0 and replaces the subject. Only the view model
 * survives recreation, through the saved-state bundle.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Views;
using Android.Widget;
using chat.Droid.App.Common;
using chat.Droid.App.Common.Extensions;
using chat.Droid.Framework;
using CalraRen.Chat;
using CalraRen.Chat.Utils;
using chat.UI.Settings;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace chat.Droid.App.Settings
{
    [Activity(
        Label = "ChangePhoneNumberActivity",
        WindowSoftInputMode = SoftInput.AdjustResize,
        Theme = "@style/DraneNexTheme")]
    public class ChangePhoneNumberActivity : EvdavanBaseActivity
    {
        private IChangePhone changePhoneVm;
        private readonly CompositeDisposable disposables = new CompositeDisposable();
        private CompositeDisposable codeDisposable = new CompositeDisposable();
        private const string ChangePhoneVMKey = "changePhoneVM";
        /// <summary>
        /// Replaced on every CancelPressed, so it is not readonly. A subscriber keeps whichever
        /// instance was current when it subscribed.
        /// </summary>
        private Subject<string> verificationCodeSubject = new Subject<string>();
        /// <summary>
        /// Defer runs ShowVerification on each subscription, not when the property is read, and
        /// then hands out the current subject.
        /// </summary>
        private IObservable<string> VerificationCodeObservable =>
            Observable.Defer(() =>
            {
                ShowVerification();
                return verificationCodeSubject;
            });

        private Toolbar toolbar;
        private TextView toolbarTitle;
        private ViewFlipper vfContentSwitcher;

        // Change Phone View
        private EditText etCurrentPhoneNumber;
        private EditText etNewPhoneNumber;
        private Spinner spRegion;
        private LinearLayout llNext;

        // Verification View
        private TextView tvHeader;
        private TextView tvPhoneNumber;
        private TextView tvResend;
        private TextInputLayout tilCode;
        private EditText etCode;

        // Title/Footer
        private ImageView ivBack;
        private ImageView ivNext;
        private TextView tvNext;

        /// <summary>
        /// Holds the result of the last awaited Save. The code subscriber closes the screen only if
        /// this is already true when a code arrives.
        /// </summary>
        private bool isSaved = false;
        /// <summary>
        /// Advances only from page 0 and only while the view model reports a valid number, so
        /// repeated subscriptions never move past page 1.
        /// </summary>
        private void ShowVerification()
        {
            if (changePhoneVm.IsPhoneValid && vfContentSwitcher.DisplayedChild == 0)
            {
                vfContentSwitcher.ShowNext();
                tvNext.Text = CalraRen.Chat.TranslationExtensions.Tr("Save");
                ivBack.Visibility = ViewStates.Visible;
                ivNext.Visibility = ViewStates.Gone;

                toolbar.SetNavigationIcon(Resource.Drawable.ic_arrow_back_black_24dp);
                toolbarTitle.Text = CalraRen.Chat.TranslationExtensions.Tr("ChatVerification");
                toolbar.SetTheme(ApplicationUtilities.GetInstance(this).CurrentTheme);
            }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (IsFinishing) return;

            SetContentView(Resource.Layout.ChangeEmailActivity);

            if (savedInstanceState == null)
            {
                changePhoneVm = new ChangePhoneVM(ChatApp.Instance.EvdavanApp, ChatApp.Instance.AccountManager.CurrentAccount, ChatApp.Instance.Platform.Dialogs);
            }
            else
            {
                var key = savedInstanceState.GetString(ChangePhoneVMKey);
                changePhoneVm = ApplicationUtilities.GetInstance(this).RetrieveObject<IChangePhone>(key);
            }
            // Subscribes before the views below are looked up. Callbacks are posted through the
            // synchronization context current in OnCreate, so they run after this method has
            // assigned llNext and etCurrentPhoneNumber.
            BuildSubscriptions();

            var container = FindViewById<CoordinatorLayout>(Resource.Id.chm_container);
            container.ApplyBackgroundImage(this, ApplicationUtilities.GetInstance(this).CurrentTheme);
            container.ApplyForegroundColors(ThemeHelper.GetColor(ApplicationUtilities.GetInstance(this).CurrentTheme.NavigationForegroundColor), false);

            toolbar = this.SetupToolbar(CalraRen.Chat.TranslationExtensions.Tr("ChatChangePhoneNumber"), Resource.Drawable.ic_close_black_24dp);
            toolbarTitle = toolbar.FindViewById<TextView>(Android.Resource.Id.Title);

            vfContentSwitcher = FindViewById<ViewFlipper>(Resource.Id.vf_chm_switcher);
            InitChangePhoneView();
            InitVerificationView();

            ivBack = FindViewById<ImageView>(Resource.Id.iv_back);
            ivBack.SetColorFilter(Android.Graphics.Color.ParseColor("#555555"));
            // The back arrow is hidden because the screen starts on page 0.
            ivBack.Visibility = ViewStates.Gone;
            ivNext = FindViewById<ImageView>(Resource.Id.iv_next);
            ivNext.SetColorFilter(Android.Graphics.Color.ParseColor("#555555"));
            tvNext = FindViewById<TextView>(Resource.Id.tv_next);
            tvNext.SetTextColor(Android.Graphics.Color.ParseColor("#555555"));
            llNext = FindViewById<LinearLayout>(Resource.Id.ll_next);

            tvNext.Text = CalraRen.Chat.TranslationExtensions.Tr("Next");

            // The footer back arrow returns from the verification page.
            ivBack.Click += (sender, args) => CancelPressed();
            // On page 0 this sets up the finishing observer before Save subscribes to the deferred
            // observable, then waits for Save's result.
            llNext.Click += async (sender, args) =>
            {
                var verificationCode = "";
                if (vfContentSwitcher.DisplayedChild == 0)
                {
                    BuildCodeSubscriber();
                    verificationCode = etNewPhoneNumber.Text;
                    isSaved = await changePhoneVm.Save(VerificationCodeObservable);
                }
                else
                {
                    verificationCode = etCode.Text;
                }
                // Entries shorter than six characters are not pushed, so such a tap does nothing
                // more.
                if (verificationCode.Length >= 6)
                {
                    verificationCodeSubject.OnNext(verificationCode);
                }
            };
        }

        /// <summary>
        /// Only the view model is stored. The page index, isSaved and the subject start over after
        /// recreation.
        /// </summary>
        protected override void OnSaveInstanceState(Bundle outState)
        {
            outState.PutString(ChangePhoneVMKey, ApplicationUtilities.GetInstance(this).SaveObject(changePhoneVm));
            base.OnSaveInstanceState(outState);
        }

        /// <summary>
        /// Undoes ShowVerification's view changes. It then disposes the subject, so any subscriber
        /// still holding the old subject gets no more codes, and later subscriptions receive the
        /// new one.
        /// </summary>
        private void CancelPressed()
        {
            vfContentSwitcher.ShowPrevious();
            tvNext.Text = CalraRen.Chat.TranslationExtensions.Tr("Next");
            ivBack.Visibility = ViewStates.Gone;
            ivNext.Visibility = ViewStates.Visible;

            toolbar.SetNavigationIcon(Resource.Drawable.ic_close_black_24dp);
            toolbarTitle.Text = CalraRen.Chat.TranslationExtensions.Tr("ChatChangePhoneNumber");
            toolbar.SetTheme(ApplicationUtilities.GetInstance(this).CurrentTheme);

            verificationCodeSubject.Dispose();
            verificationCodeSubject = new Subject<string>();
        }

        /// <summary>
        /// On the verification page, Home steps back one page. Otherwise it leaves as Back does.
        /// The base result is returned in both cases.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                if (vfContentSwitcher.DisplayedChild == 1) CancelPressed();
                else OnBackPressed();
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// The current number field is read-only and is filled from the view model. Each edit of
        /// the new number is pushed to the view model and mirrored onto the verification page's
        /// number label.
        /// </summary>
        private void InitChangePhoneView()
        {
            etCurrentPhoneNumber = FindViewById<EditText>(Resource.Id.et_chm_cur_phonenumber);
            etNewPhoneNumber = FindViewById<EditText>(Resource.Id.et_chm_new_phonenumber);
            spRegion = FindViewById<Spinner>(Resource.Id.sp_chm_region);
            spRegion.ApplySpinnerColor(ThemeHelper.GetColor(ApplicationUtilities.GetInstance(this).CurrentTheme.ActionBackgroundColor));

            var tilCurrentPhoneNumber = FindViewById<TextInputLayout>(Resource.Id.til_cur_phonenumber);
            var tilNewPhoneNumber = FindViewById<TextInputLayout>(Resource.Id.til_new_phonenumber);
            tilNewPhoneNumber.SetAccentColor(ApplicationUtilities.ToggleTILAccentColor(etNewPhoneNumber), ThemeHelper.GetColor(ApplicationUtilities.GetInstance(this).CurrentTheme.ActionBackgroundColor));
            tilNewPhoneNumber.SetHintTextAppearance(Resource.Style.TILhintColor);

            etCurrentPhoneNumber.Enabled = false;
            etCurrentPhoneNumber.TextChanged += (sender, args) =>
            {
                tilCurrentPhoneNumber.SetAccentColor(ApplicationUtilities.ToggleTILAccentColor(etCurrentPhoneNumber), ThemeHelper.GetColor(ApplicationUtilities.GetInstance(this).CurrentTheme.ActionBackgroundColor));
            };
            etNewPhoneNumber.TextChanged += (sender, args) =>
            {
                tilNewPhoneNumber.SetAccentColor(ApplicationUtilities.ToggleTILAccentColor(etNewPhoneNumber), ThemeHelper.GetColor(ApplicationUtilities.GetInstance(this).CurrentTheme.ActionBackgroundColor));
                changePhoneVm.NewPhoneNumber = etNewPhoneNumber.Text;
                tvPhoneNumber.Text = changePhoneVm.NewPhoneNumber;
            };

            SpinnerHelper.SpinnerChoices(this, spRegion, changePhoneVm.PhoneRegions, region => region.Caption, ApplicationUtilities.GetInstance(this).CurrentTheme);
            // Indexes PhoneRegions by the spinner position, which relies on the spinner listing
            // regions in the same order as that list.
            spRegion.ItemSelected += (sender, args) =>
            {
                changePhoneVm.PhoneRegion = changePhoneVm.PhoneRegions[spRegion.SelectedItemPosition];
            };

            llNext = FindViewById<LinearLayout>(Resource.Id.ll_next);
        }
        /// <summary>
        /// Wires the code-entry page. Resend goes straight to the view model and does not change
        /// the page.
        /// </summary>
        private void InitVerificationView()
        {
            tvHeader = FindViewById<TextView>(Resource.Id.tv_chm_header);
            tvPhoneNumber = FindViewById<TextView>(Resource.Id.tv_chm_phone_number);
            tvResend = FindViewById<TextView>(Resource.Id.tv_chm_resend);
            tilCode = FindViewById<TextInputLayout>(Resource.Id.til_chm_code);
            etCode = FindViewById<EditText>(Resource.Id.et_chm_code);

            tvHeader.Text = CalraRen.Chat.TranslationExtensions.TrXXX("ChatEnterSecurityCode", "Enter the security code sent to XXX:", "");
            tvResend.Text = CalraRen.Chat.TranslationExtensions.Tr("recovery_resend_code");
            tilCode.Hint = CalraRen.Chat.TranslationExtensions.Tr("verification_code", "Verification Code");

            tvResend.SetTextColor(ThemeHelper.GetColor(ApplicationUtilities.GetInstance(this).CurrentTheme.ActionBackgroundColor));
            tvResend.Click += (sender, args) => changePhoneVm.ResendVerificationCode();

            tilCode.SetAccentColor(ApplicationUtilities.ToggleTILAccentColor(etCode), ThemeHelper.GetColor(ApplicationUtilities.GetInstance(this).CurrentTheme.ActionBackgroundColor));
            tilCode.SetHintTextAppearance(Resource.Style.TILhintColor);
            etCode.TextChanged += (sender, args) =>
            {
                tilCode.SetAccentColor(ApplicationUtilities.ToggleTILAccentColor(etCode), ThemeHelper.GetColor(ApplicationUtilities.GetInstance(this).CurrentTheme.ActionBackgroundColor));
            };
        }
        /// <summary>
        /// Reacts to view-model property names: IsPhoneValid enables or disables the Next area, and
        /// CurrentPhoneNumber refreshes the read-only field.
        /// </summary>
        private void BuildSubscriptions()
        {
            changePhoneVm.PropertyChanged.ObserveOn(SynchronizationContext.Current).Subscribe(x =>
            {
                if (x == nameof(changePhoneVm.IsPhoneValid))
                {
                    llNext.Enabled = changePhoneVm.IsPhoneValid;
                }
                else if (x == nameof(changePhoneVm.CurrentPhoneNumber))
                {
                    // The number is prefixed with the Unicode left-to-right mark, so it keeps
                    // left-to-right order inside right-to-left text.
                    etCurrentPhoneNumber.Text = "\u200E" + changePhoneVm.CurrentPhoneNumber;
                }
            }).AddToDisposable(disposables);
        }

        /// <summary>
        /// Drops the previous code subscription so repeated Next taps do not stack observers.
        /// Because the observable is deferred, subscribing here already runs ShowVerification.
        /// </summary>
        private void BuildCodeSubscriber()
        {
            codeDisposable.Dispose();
            codeDisposable = new CompositeDisposable();

            VerificationCodeObservable.Subscribe(_ =>
            {
                if(isSaved){
                    Finish();
                }
            }).AddToDisposable(codeDisposable);
        }
        /// <summary>
        /// Ends the property and code subscriptions along with the activity.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            disposables.Dispose();
            codeDisposable.Dispose();
        }
    }
}
