/*
 * Drives the two-factor setup screen, where a switch turns two-factor on or off in a view model
 * and a spinner picks the method. The spinner's adapter inflates the chosen method's fields into a
 * shared container. Setup takes two presses of the Next button, and the isInitSave flag decides
 * which phase a press runs. The first press calls InitSave with an expiry-choice dialog; once the
 * view model signals When2FAInitiated, the code fields appear and the next press calls Save with
 * the entered code. The WhenSaved handler then closes the activity or shows backup codes before
 * closing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using chat.Droid.App.Common.Extensions;
using chat.Droid.App.Duo;
using chat.Droid.App.TwoFactorAuthentication.Adapters;
using chat.Droid.Framework;
using CalraRen.API.Evdavan;
using CalraRen.Chat;
using CalraRen.Chat.Logging;
using CalraRen.Chat.Model;
using CalraRen.Chat.UI.Dna.TwoFactor;
using CalraRen.Chat.Utils;

namespace chat.Droid.App.TwoFactorAuthentication.Fragments
{
    public class TwoFactorAuthenticationBodyFragment : Android.Support.V4.App.Fragment
    {
        private static readonly Logger Log = new Logger(typeof(TwoFactorAuthenticationBodyFragment));

        /// <summary>
        /// Holds the theme and view-model subscriptions so that OnDestroy can dispose all of them
        /// together.
        /// </summary>
        private readonly CompositeDisposable subscriptions = new CompositeDisposable();
        /// <summary>
        /// Read once, when the fragment instance is constructed.
        /// </summary>
        private readonly ITheme currentTheme = ChatApp.Instance.ThemeManager.CurrentTheme;
        private Spinner spTwoFactorChoices;
        private Switch sOtp;
        private TextView tvNext;
        private TextView tvRevert;
        private TextView tvNextStep;
        private TextView tvSendCode;
        private ITwoFactor twoFactorVM;
        private View view;
        private RelativeLayout rlContent;
        private RelativeLayout rlChoiceCorresponder;
        /// <summary>
        /// False means the next press of Next starts InitSave; true, set by the When2FAInitiated
        /// handler, means the press submits a code. Picking a spinner item or cancelling the Duo
        /// activity sets it back to false.
        /// </summary>
        private bool isInitSave;
        private EditText etPhoneNumber;
        private TextView tvTwoFactorEnterTotp;
        private TextInputLayout tilTwoFactorTotpGroup;
        private EditText et2FATotp;
        private EditText etRsaEmail;
        private EditText etRsaSecurId;
        private TwoFactorSpinnerAdapter spTwoFactorAdapter;
        private RelativeLayout rlOtpToolbar;
        /// <summary>
        /// Argument key under which the caller stores the key of the saved view model.
        /// </summary>
        public const string TwoFactorVmKey = "2FaVmKey";
        /// <summary>
        /// Lets switching off call Save("") only when two-factor was on when the screen opened, and
        /// at most once.
        /// </summary>
        private bool twoFactorInitiallyOn;
        /// <summary>
        /// Request code for DuoActivity, checked in OnActivityResult.
        /// </summary>
        const int DuoResult = 3;
        private Spinner spRegions;

        /// <summary>
        /// Phone regions from the first text-message choice; First throws if the view model offers
        /// no such choice.
        /// </summary>
        PhoneRegion[] Regions => twoFactorVM.TwoFactorChoices.OfType<ITextMessage2Fa>().First().PhoneRegions;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Keeps this instance, and so its fields and cached view, across configuration
            // changes; OnCreateView then returns the cached view.
            RetainInstance = true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            if (view != null)
                return view;

            view = inflater.Inflate(Resource.Layout.two_factor_authentication_body_layout, container, false);

            view.FindViewById<TextView>(Resource.Id.two_factor_first_option_text).Text = "dna_method_otp".Tr();
            view.FindViewById<TextView>(Resource.Id.two_factor_first_option_desc).Text = "otp_oneline_desc".Tr();

            sOtp = view.FindViewById<Switch>(Resource.Id.two_factor_first_option_switch);
            // Stays disabled until CorrelateTwoFactorWithUi reads the view model's state into it.
            sOtp.Enabled = false;

            rlOtpToolbar = view.FindViewById<RelativeLayout>(Resource.Id.two_factor_keyboard_toolbar);

            tvRevert = view.FindViewById<TextView>(Resource.Id.two_factor_btn_cancel);
            tvNextStep = view.FindViewById<TextView>(Resource.Id.two_factor_btn_next_step);

            rlContent = view.FindViewById<RelativeLayout>(Resource.Id.two_factor_authentication_container);
            tvNext = view.FindViewById<TextView>(Resource.Id.two_factor_body_btn);
            tvSendCode = view.FindViewById<TextView>(Resource.Id.two_factor_resend);

            // The first callback mirrors tvNext's text into tvNextStep. The second shows the
            // keyboard toolbar only while the keyboard is up and the switch is on.
            Activity.SetBottomBarStatusDynamically(view, () => tvNext.TextChanged += (sender, args) => tvNextStep.Text = tvNext.Text, keyboardShown => rlOtpToolbar.Visibility = keyboardShown && sOtp.Checked ? ViewStates.Visible : ViewStates.Invisible);

            var chatApp = ChatApp.Instance;

            var switchColorState = currentTheme.ActionBackgroundColor.GetColor().SwitchColorStateList(currentTheme.NavigationForegroundColor.GetColor());
            sOtp.ThumbDrawable.SetTintList(switchColorState);
            sOtp.TrackDrawable.SetTintList(switchColorState);

            rlChoiceCorresponder = view.FindViewById<RelativeLayout>(Resource.Id.two_factor_body_choice_corresponder);
            spTwoFactorChoices = view.FindViewById<Spinner>(Resource.Id.spinner_otp_choice);

            // Without the argument no view model can be found, so creation fails at once.
            var twoFactorVmKey = Arguments.GetString(TwoFactorVmKey) ?? throw new Exception($"Two Factor VM not found");
            twoFactorVM = Activity.GetInstance().RetrieveObject<ITwoFactor>(twoFactorVmKey, true);
            // Snapshot taken before the switch is bound, for the turn-off rule in
            // CorrelateTwoFactorWithUi.
            twoFactorInitiallyOn = twoFactorVM.IsOn;
            CorrelateTwoFactorWithUi();

            // Reapplies background, foreground and button colours each time the messenger reports
            // a theme update.
            chatApp.Messenger.WhenThemeUpdated.Subscribe(x =>
            {
                view.ApplyBackgroundImage(Activity, currentTheme);
                ((RelativeLayout)view).ApplyForegroundColors(currentTheme.NavigationForegroundColor.GetColor());
                ((BitmapDrawable)view.FindViewById<ImageView>(Resource.Id.two_factor_body_img_top_icon).Drawable).ClearColorFilter();
                view.FindViewById(Resource.Id.two_factor_middle_hairline).SetBackgroundColor(Color.ParseColor("#55FFFFFF"));
                view.FindViewById(Resource.Id.two_factor_bottom_hairline).SetBackgroundColor(Color.ParseColor("#55FFFFFF"));
                tvNext.SetTextColor(Activity.GetInstance().CurrentTheme.ActionBackgroundColor.GetColor());
                tvNextStep.SetTextColor(Color.ParseColor("#555555"));
            }).AddToDisposable(subscriptions);

            tvSendCode.StyleActionButtonSettings(0.5, Color.DarkGray, Typeface.DefaultBold);
            // Each tap asks the view model to send the SMS code again.
            tvSendCode.Click += (sender, args) => twoFactorVM.ResendSMS();

            // Both buttons start detached. tvSendCode is added back only after a text-message
            // init, and InflateAndLoadViewData removes it again.
            rlContent.RemoveView(tvRevert);
            rlContent.RemoveView(tvSendCode);
            return view;
        }

        /// <summary>
        /// Two-way binding: the view model sets the switch's initial state, and later toggles write
        /// IsOn back and show or hide the method views. The handler is attached before the spinner
        /// and subscriptions are set up.
        /// </summary>
        void CorrelateTwoFactorWithUi()
        {
            sOtp.Enabled = true;
            sOtp.Checked = twoFactorVM.IsOn;
            sOtp.CheckedChange += (sender, args) =>
            {
                twoFactorVM.IsOn = args.IsChecked;
                SetViewVisibilities(args.IsChecked ? ViewStates.Visible : ViewStates.Invisible);
                if (args.IsChecked)
                    InflateAndLoadViewData();
                else
                {
                    // Turning off a setup that was not on when the screen opened has nothing to
                    // save, so the handler returns here.
                    if (!twoFactorInitiallyOn)
                        return;

                    // Cleared before saving so a later on-off toggle does not save the empty code
                    // again.
                    twoFactorInitiallyOn = false;
                    twoFactorVM.Save("");
                }

                tvNextStep.Enabled = args.IsChecked;
            };
            SetViewVisibilities(sOtp.Checked ? ViewStates.Visible : ViewStates.Invisible);
            SetupSpinnerAndButton();
            BuildTwoFactorSubscriptions();
        }

        /// <summary>
        /// Shows or hides the spinner, the method container and the Next button together.
        /// </summary>
        private void SetViewVisibilities(ViewStates vs)
        {
            spTwoFactorChoices.Visibility = vs;
            rlChoiceCorresponder.Visibility = vs;
            tvNext.Visibility = vs;
        }

        private void BuildTwoFactorSubscriptions()
        {
            // The emitted string x is used as the authenticator secret key; the other methods
            // ignore it.
            twoFactorVM.When2FAInitiated.Subscribe(x =>
            {
                isInitSave = true;
                Log.Debug("2fa init");

                // Text-message and authenticator layouts share the verify_code field, which
                // SaveClicked later reads as the code.
                if (twoFactorVM.SelectedTwoFactorMethod is ITextMessage2Fa || twoFactorVM.SelectedTwoFactorMethod is IAuthenticator2Fa)
                {
                    et2FATotp = rlChoiceCorresponder.FindViewById<EditText>(Resource.Id.verify_code);
                    et2FATotp.RequestFocus();
                }


                switch (twoFactorVM.SelectedTwoFactorMethod)
                {
                    case ITextMessage2Fa _:
                        tvTwoFactorEnterTotp.Visibility = ViewStates.Visible;
                        tilTwoFactorTotpGroup.Visibility = ViewStates.Visible;
                        rlContent.AddView(tvSendCode);
                        break;
                    case IAuthenticator2Fa vm:
                        rlChoiceCorresponder.Visibility = ViewStates.Visible;
                        // If an installed app accepts the otpauth link it is opened, and the
                        // inline QR code and secret are skipped.
                        if (HandleGoogleAuth(x))
                            break;

                        tvNext.Text = "Save".Tr();

                        var qrView = rlChoiceCorresponder.FindViewById<ImageView>(Resource.Id.monetization_qr);

                        var secretKeyView = rlChoiceCorresponder.FindViewById<TextView>(Resource.Id.two_factor_authenticator_secret_key);
                        var secretKeyHeading = rlChoiceCorresponder.FindViewById<TextView>(Resource.Id.two_factor_scan_qr_code);
                        qrView.Visibility = secretKeyView.Visibility = secretKeyHeading.Visibility = ViewStates.Visible;
                        secretKeyView.Text = x;

                        // ObserveOn uses the context current when this handler runs, so the bitmap
                        // decode and SetImageBitmap run there.
                        vm.GetQrCode(x).ObserveOn(SynchronizationContext.Current).Take(1).Subscribe(qrBytes => // returns first and completes sequence as opposed to .ToTask()
                        {
                            var image = BitmapFactory.DecodeByteArray(qrBytes, 0, qrBytes.Length);
                            qrView.SetImageBitmap(image);
                        });

                        break;
                    case IRsa2Fa vm:
                        rlChoiceCorresponder.Visibility = ViewStates.Visible;
                        // RSA uses two fields: the user field is prefilled from the view model,
                        // and the second takes the code that SaveClicked reads.
                        etRsaEmail = rlChoiceCorresponder.FindViewById<Android.Support.Design.Widget.TextInputEditText>(Resource.Id.verify_code_1);
                        etRsaSecurId = rlChoiceCorresponder.FindViewById<Android.Support.Design.Widget.TextInputEditText>(Resource.Id.verify_code_2);
                        etRsaEmail.Text = vm.RSAUser;
                        var securityIdIl = rlChoiceCorresponder.FindViewById<Android.Support.Design.Widget.TextInputLayout>(Resource.Id.verify_code_1_hint_text);
                        var securityPinIl = rlChoiceCorresponder.FindViewById<Android.Support.Design.Widget.TextInputLayout>(Resource.Id.verify_code_2_hint_text);

                        tvNext.Text = "Save".Tr();
                        break;
                    case IDuo2Fa vm:
                    {
                        // Hands both view models to DuoActivity as saved-object keys; a cancelled
                        // result comes back to OnActivityResult under DuoResult.
                        var intent = new Intent(Activity, typeof(DuoActivity));
                        intent.PutExtra("TwoFactorVmKey", Activity.GetInstance().SaveObject(twoFactorVM));
                        intent.PutExtra("Duo2FaKey", Activity.GetInstance().SaveObject(vm));
                        StartActivityForResult(intent, DuoResult);
                        break;
                    }
                }
            }).AddToDisposable(subscriptions);

            // Duo and RSA finish the activity straight after saving. Other methods show a dialog
            // only when backup codes come back; otherwise the screen stays open.
            twoFactorVM.WhenSaved.ObserveOn(SynchronizationContext.Current).Subscribe(x =>
            {
                if (twoFactorVM.SelectedTwoFactorMethod is IDuo2Fa || twoFactorVM.SelectedTwoFactorMethod is IRsa2Fa) // auto save
                    Activity.Finish();
                else if (x?.backup_codes != null)
                    Show2FaTextDlg(x.backup_codes);
            }).AddToDisposable(subscriptions);
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // A cancelled Duo flow returns to the first phase, so the next press starts InitSave
            // again.
            if (resultCode == (int)Result.Canceled && requestCode == DuoResult)
                isInitSave = false;
        }

        /// <summary>
        /// Lists the description, a blank line, then one backup code per line. Confirming the
        /// dialog sets the result to Ok and finishes the activity.
        /// </summary>
        private void Show2FaTextDlg(IEnumerable<string> backupCodes)
        {
            var textMessage = new StringBuilder();
            textMessage.Append("two_factor_backup_codes_desc2".Tr() + "\n\n");

            foreach (var code in backupCodes)
                textMessage.Append(code + "\n");

            DialogHelper.MessageDialog(Activity, "two_factor_backup_codes".Tr(), textMessage.ToString(), null, null, null).Subscribe(_ =>
            {
                Activity.SetResult(Result.Ok);
                Activity.Finish();
            });
        }

        /// <summary>
        /// Builds an otpauth TOTP link labelled with the current account's email and carrying the
        /// secret. Returns false when no app can handle it, so the caller shows the QR code
        /// instead.
        /// </summary>
        private bool HandleGoogleAuth(string secretKey)
        {
            var authIntent = new Intent(Intent.ActionView);
            authIntent.SetData(Android.Net.Uri.Parse("otpauth://totp/Lockbox:" + ChatApp.Instance.AccountManager.CurrentAccount.Email + "?secret=" + secretKey + "&issuer=Lockbox"));
            if (!Activity.CanIntentBeHandled(authIntent)) return false;
            StartActivity(authIntent);
            return true;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Ends the theme, init and save subscriptions along with the fragment.
            subscriptions.Dispose();
        }

        private void SetupSpinnerAndButton()
        {
            spTwoFactorAdapter = new TwoFactorSpinnerAdapter(Activity, twoFactorVM);
            spTwoFactorChoices.ApplySpinnerColor(currentTheme.ActionBackgroundColor.GetColor());
            // Each selection returns to the first phase, hides the old method's fields and sets
            // the adapter's current choice on the view model. While the switch is off the spinner
            // is invisible, so the choice is stored but no views are inflated.
            spTwoFactorChoices.ItemSelected += (s, e) =>
            {
                isInitSave = false;
                rlChoiceCorresponder.Visibility = ViewStates.Gone;
                twoFactorVM.SelectedTwoFactorMethod = spTwoFactorAdapter.TwoFactor;
                if (spTwoFactorChoices.Visibility == ViewStates.Invisible)
                    return;

                InflateAndLoadViewData();
            };
            spTwoFactorChoices.Adapter = spTwoFactorAdapter;

            // Both buttons run the same two-phase handler.
            tvNext.Click += SaveClicked;
            tvNextStep.Click += SaveClicked;
        }

        /// <summary>
        /// Drops any resend button from a previous text-message init, then lets the adapter fill
        /// the container and set tvNext for the chosen method. Only text message needs the extra
        /// wiring in ShowSmsCodeView.
        /// </summary>
        private void InflateAndLoadViewData()
        {
            if (rlContent.FindViewById<TextView>(tvSendCode.Id) != null)
                rlContent.RemoveView(tvSendCode);

            spTwoFactorAdapter.ChosenTwoFactorCase(spTwoFactorAdapter.TwoFactor, rlChoiceCorresponder, tvNext);
            if (!(twoFactorVM.SelectedTwoFactorMethod is ITextMessage2Fa smsVM))
                return;
            ShowSmsCodeView(smsVM);
        }

        private void SaveClicked(object sender, EventArgs e)
        {
            // First phase: store inputs needed before init and ask the view model to start setup.
            if (isInitSave == false)
            {
                // etPhoneNumber is set by ShowSmsCodeView, which runs whenever text message is the
                // inflated choice.
                if (twoFactorVM.SelectedTwoFactorMethod is ITextMessage2Fa smsVM)
                    smsVM.PhoneNumber = etPhoneNumber.Text;

                // Index of the current expiry among the choices, used as the dialog's preselected
                // item. With choice keys A, B, C and B selected, this gives 1; a selection not in
                // the list gives -1.
                var twoF = Array.IndexOf(twoFactorVM.ExpirationChoices.Select(x => x.Item1).ToArray(), twoFactorVM.SelectedExpiration);

                // The dialog's picked tuple is reduced to its expiration value before InitSave
                // receives it.
                IObservable<TwoFactorExpiration> expireChoiceObservable = DialogHelper
                    .SingleChoiceDialog(Activity, "How_long_do_you_want_two_factor_code_valid".Tr(), twoFactorVM.ExpirationChoices, x => x.Item2, twoF).Select(x => x.Item1);
                twoFactorVM.InitSave(expireChoiceObservable); // not calling Save() until user enters valid 2fa code
            }
            else
            {
                // Stays empty unless RSA or a code field supplies a value, so other methods such
                // as Duo save with an empty code.
                var tvCode = "";

                if (twoFactorVM.SelectedTwoFactorMethod is IRsa2Fa vm)
                {
                    vm.RSAUser = etRsaEmail.Text;
                    tvCode = etRsaSecurId.Text;
                }

                // For text message and authenticator setup the code field overrides tvCode.
                // et2FATotp is kept once found, but it only supplies the code for those methods.
                switch (et2FATotp)
                {
                    case null:
                    case EditText _ when !(twoFactorVM.SelectedTwoFactorMethod is ITextMessage2Fa || twoFactorVM.SelectedTwoFactorMethod is IAuthenticator2Fa):
                        break;
                    default:
                        tvCode = et2FATotp.Text;
                        break;
                }

                twoFactorVM.Save(tvCode);
            }
        }

        /// <summary>
        /// Also caches the code label, the code input group and the region spinner. The
        /// When2FAInitiated handler later shows the first two for text message.
        /// </summary>
        void ShowSmsCodeView(ITextMessage2Fa smsVM)
        {
            rlChoiceCorresponder.Visibility = ViewStates.Visible;
            etPhoneNumber = rlChoiceCorresponder.FindViewById<EditText>(Resource.Id.phone_number);
            etPhoneNumber.RequestFocus();
            etPhoneNumber.Text = smsVM.PhoneNumber;
            etPhoneNumber.SetSelection(etPhoneNumber.Text.Length); // setting the cursor at the end
            InputMethodManager.FromContext(Activity).ShowSoftInput(etPhoneNumber, ShowFlags.Implicit);
            var inputLayout = rlChoiceCorresponder.FindViewById<TextInputLayout>(Resource.Id.enter_your_phone_number_hint_text);
            tvTwoFactorEnterTotp = rlChoiceCorresponder.FindViewById<TextView>(Resource.Id.enter_code);
            tilTwoFactorTotpGroup = rlChoiceCorresponder.FindViewById<TextInputLayout>(Resource.Id.verify_code_hint_text);
            spRegions = rlChoiceCorresponder.FindViewById<Spinner>(Resource.Id.select_cell_registry);

            // Maps the selected position straight into Regions, so the spinner's items must be in
            // the same order as that array.
            spRegions.ItemSelected += (sender, eventArgs) =>
            {
                smsVM.PhoneRegion = Regions[spRegions.SelectedItemPosition];
            };
        }
    }
}
