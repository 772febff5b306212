/*
 * Master-password step of login, with an account picker and optional biometric entry. The spinner
 * lists the view model's known accounts plus a trailing add-new entry. Picking that last entry
 * goes to new-account creation, while picking an account switches the form between enterprise
 * mode, where the password input is hidden, and master-password mode. Typing pushes the password
 * to the view model as it changes, and Done or Enter runs Login, which commits the chosen account
 * and password and then calls Next. A biometric tap hides the keyboard and emits on
 * WhenLaunchBiometric for whoever subscribes; isBiometricKeyInvalidated, which this class only
 * reads, keeps the biometric button hidden.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Support.Design.Widget;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using chat.Droid.App.Common;
using chat.Droid.App.Common.Extensions;
using chat.Droid.Framework;
using CalraRen.Chat;
using CalraRen.Chat.Droid.App.Login.Adapters;
using CalraRen.Chat.Model;
using CalraRen.Chat.UI.Login;
using CalraRen.Chat.Utils;

namespace chat.Droid.App.Login.Fragments
{
    class PasswordFragment : LoginFragment<ILoginPassword>
    {
        /// <summary>
        /// The fragment pushes events into this Subject, but outside code sees it only as the
        /// IObservable in WhenLaunchBiometric.
        /// </summary>
        private readonly Subject<Unit> whenLaunchBiometric = new Subject<Unit>();
        private readonly CompositeDisposable disposables = new CompositeDisposable();
        /// <summary>
        /// When true, the biometric button stays hidden even if the view model reports a biometric
        /// password.
        /// </summary>
        protected internal bool isBiometricKeyInvalidated = false;

        RelativeLayout rlForm;
        EditText etPassword;
        Spinner sAccounts;
        TextView tvBiometricLogin;
        TextInputLayout tilMasterPassword;
        TextView tvForgotPassword;
        InputMethodManager inputManager;

        public IObservable<Unit> WhenLaunchBiometric => whenLaunchBiometric;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Keeps this fragment object, along with fields such as isBiometricKeyInvalidated and
            // the subject, across activity re-creation. The view is still rebuilt, so
            // OnViewCreated runs again each time.
            this.RetainInstance = true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.LoginPasswordFragment, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // With no view model, asks the activity's login view model to show the password step
            // again and leaves this view unwired; the host activity is expected to be a
            // LoginActivity.
            if (Vm == null)
            {
                (Activity as LoginActivity).LoginVM.ShowLoginPassword();
                return;
            }

            rlForm = view.FindViewById<RelativeLayout>(Resource.Id.rlForm);

            tilMasterPassword = view.FindViewById<TextInputLayout>(Resource.Id.til_master_password);

            tvBiometricLogin = view.FindViewById<TextView>(Resource.Id.tvBiometricLogin);
            if (Vm.HasBiometricPassword && !isBiometricKeyInvalidated)
            {
                tvBiometricLogin.Visibility = ViewStates.Visible;
            }
            else
            {
                tvBiometricLogin.Visibility = ViewStates.Gone;
            }

            tvForgotPassword = view.FindViewById<TextView>(Resource.Id.tvForgotPassword);
            // Caps the link at the screen width over 1.9, for example 1080 / 1.9 ≈ 568.4,
            // truncated to 568 pixels.
            tvForgotPassword.SetMaxWidth((int)(Resources.DisplayMetrics.WidthPixels / 1.9));
            tvForgotPassword.Click += (sender, args) =>
            {
                Vm.ForgotPassword();
            };

            etPassword = view.FindViewById<EditText>(Resource.Id.etPassword);
            etPassword.RequestFocus();

            inputManager = InputMethodManager.FromContext(Activity);

            // Edits as they happen are sent with true, while CommitEdit sends the final value with
            // false.
            etPassword.TextChanged +=
                (s, e) => { Vm.SetPassword(e.Text.ToString(), true); };

            etPassword.EditorAction += (s, e) =>
            {
                if (e.ActionId == ImeAction.Done || (e.ActionId == ImeAction.ImeNull && e.Event != null &&
                                                         e.Event.KeyCode == Keycode.Enter &&
                                                         e.Event.Action == KeyEventActions.Down))
                {
                    Login();
                }
            };

            sAccounts = view.FindViewById<Spinner>(Resource.Id.sAccounts);
            sAccounts.ApplySpinnerColor(Color.Black);

            // The add-new AccountId is appended after the known accounts, so it is always the last
            // item, which AccountSelected relies on; every item is wrapped in an AccountInfoProxy
            // for the adapter.
            var accounts = (Vm as ILoginAccount)?.KnownAccounts
                .Concat(new[] { new AccountId(TranslationExtensions.Tr("add_new")) })
                .Select(x => new AccountInfoProxy(x))
                .ToArray();

            sAccounts.Adapter = new AccountsSpinnerAdapter(accounts);
            if ((Vm as ILoginAccount)?.AccountId != null)
            {
                // Matches the current account by enterprise domain when it has one, otherwise by
                // email. For example, a current domain of "corp" selects the first item whose
                // EnterpriseDomain is "corp", whatever its email.
                var selected = Array.FindIndex(accounts, x =>
                {
                    if (!string.IsNullOrEmpty((Vm as ILoginAccount).AccountId.EnterpriseDomain))
                    {
                        return (Vm as ILoginAccount).AccountId.EnterpriseDomain == x.EnterpriseDomain;
                    }

                    return (Vm as ILoginAccount).AccountId.Email == x.Email;
                });

                // FindIndex returns -1 when nothing matches, and the spinner then keeps its
                // default selection.
                if (selected >= 0)
                {
                    sAccounts.SetSelection(selected);
                }
            }
            sAccounts.ItemSelected += AccountSelected;

            tvBiometricLogin.Click += (sender, args) =>
            {
                var imm = (InputMethodManager) Context.GetSystemService(Context.InputMethodService);
                imm.HideSoftInputFromWindow(view.WindowToken, 0);
                // Emits the single Unit value; the subscriber decides what biometric flow to
                // start.
                whenLaunchBiometric.OnNext(default);
            };
        }

        public override void OnStop()
        {
            base.OnStop();
            disposables.Dispose();
        }

        public void AccountSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            // Reacts only to events from this fragment's own spinner.
            if (sender == sAccounts)
            {
                int index = e.Position;
                // The last position is the add-new entry. For example, with three known accounts
                // Count is 4, so position 3 calls GoToNewAccount.
                if (index == sAccounts.Adapter?.Count - 1)
                {
                    Vm.GoToNewAccount();
                    return;
                }

                // Items that are not IAccountId are ignored; a matching account becomes the view
                // model's AccountId before the form is switched.
                if ((sAccounts.Adapter.GetItem(e.Position) is IAccountId account))
                {
                    (Vm as ILoginAccount).AccountId = account;
                    if (!string.IsNullOrEmpty(account.EnterpriseDomain))
                    {
                        // In enterprise mode the keyboard is hidden and the field holds the
                        // account email unmasked, but the whole input layout is then hidden along
                        // with the forgot-password and biometric buttons.
                        inputManager.HideSoftInputFromWindow(etPassword.WindowToken, HideSoftInputFlags.ImplicitOnly);

                        tilMasterPassword.Hint = TranslationExtensions.Tr("last_login");
                        tilMasterPassword.PasswordVisibilityToggleEnabled = false;
                        etPassword.TransformationMethod = null;
                        etPassword.Text = account.Email;

                        tilMasterPassword.Visibility = ViewStates.Gone;
                        tvForgotPassword.Visibility = ViewStates.Gone;
                        if (Vm.HasBiometricPassword)
                        {
                            tvBiometricLogin.Visibility = ViewStates.Gone;
                        }
                    }
                    else
                    {
                        tilMasterPassword.Hint = TranslationExtensions.Tr("EvdavanMasterPassword");

                        // Clears the email left from enterprise mode, then restores masking and
                        // the visibility toggle; the toggle drawable is saved, cleared and put
                        // back around these calls.
                        etPassword.Text = "";
                        var visDrawable = tilMasterPassword.PasswordVisibilityToggleDrawable;
                        tilMasterPassword.PasswordVisibilityToggleDrawable = null;
                        tilMasterPassword.PasswordVisibilityToggleEnabled = true;
                        etPassword.TransformationMethod = PasswordTransformationMethod.Instance;
                        tilMasterPassword.PasswordVisibilityToggleDrawable = visDrawable;
                        etPassword.RequestFocus();

                        tilMasterPassword.Visibility = ViewStates.Visible;
                        tvForgotPassword.Visibility = ViewStates.Visible;
                        inputManager.ShowSoftInput(etPassword, ShowFlags.Implicit);
                        // The biometric button comes back only under the same rule OnViewCreated
                        // uses.
                        if (Vm.HasBiometricPassword && !isBiometricKeyInvalidated)
                        {
                            tvBiometricLogin.Visibility = ViewStates.Visible;
                        }
                    }
                }
            }
        }

        internal void ResetPasswordField()
        {
            // Setting Text fires TextChanged, so the empty password also reaches the view model as
            // a live edit.
            etPassword.Text = "";
        }

        /// <summary>
        /// Passes the form container to the activity, which does the enabling or disabling.
        /// </summary>
        internal void EnableFields(bool enabled)
        {
            (Activity as LoginActivity).EnableFields(rlForm, enabled);
        }

        void Login()
        {
            // Commits first so Next runs with the selected account and password already on the
            // view model.
            CommitEdit();
            (Vm as LoginStep)?.Next();
        }

        public override void CommitEdit()
        {
            if (Vm != null)
            {
                // If nothing is selected, or the item is not an IAccountId, nothing is committed.
                var account = sAccounts.SelectedItem as IAccountId;
                if (account != null)
                {
                    (Vm as ILoginAccount).AccountId = account;
                    // Enterprise accounts commit an empty password, because the field then holds
                    // the account email rather than a password.
                    if (string.IsNullOrEmpty(account.EnterpriseDomain))
                    {
                        Vm.SetPassword(etPassword.Text, false);
                    }
                    else
                    {
                        Vm.SetPassword(string.Empty, false);
                    }
                }
            }
        }
    }
}
