/*
 * Email step of the login flow. OnViewCreated finds the views and sizes the enterprise-login
 * button and its container to 55% of the screen width. It then fills the field from the view
 * model, or from the vault username when one is set, and keeps Vm.Email in step with typing. Done
 * or Enter commits the text and advances through LoginStep.Next, while the enterprise button hands
 * off to the view model's enterprise login.
 */
using System.Linq;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Graphics;
using Android.Widget;
using Android.Text.Method;
using chat.Droid.Framework;
using CalraRen.Chat;
using CalraRen.Chat.UI.Login;
using CalraRen.Chat.UI.Popups;
using Android.Support.Design.Widget;

namespace chat.Droid.App.Login.Fragments {

    class EmailFragment : LoginFragment<ILoginEmail>
    {
        TextInputLayout tilEmail;
        internal TextInputEditText EtEmail;

        RelativeLayout rlEnt;
        TextView tvEnterpriseLogin;
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.LoginEmailFragment, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            tilEmail = view.FindViewById<TextInputLayout>(Resource.Id.til_email);

            tilEmail.Hint = TranslationExtensions.Tr("rapidstart_enter_email", "Enter Your Email Address");

            EtEmail = view.FindViewById<TextInputEditText>(Resource.Id.etEmail);

            rlEnt = view.FindViewById<RelativeLayout>(Resource.Id.rlEnt);
            tvEnterpriseLogin = view.FindViewById<TextView>(Resource.Id.tvEnterpriseLogin);
            ApplicationUtilities.StyleActionButtonSettings(tvEnterpriseLogin, 2.5, Color.ParseColor("#DDDDDD"), null);
            // The container and the button get the same width rule.
            SetLayoutParams(rlEnt.LayoutParameters);
            SetLayoutParams(tvEnterpriseLogin.LayoutParameters);

            if (Vm?.Email != null)
            {
                EtEmail.Text = Vm.Email;
            }

            EtEmail.TextChanged +=
                (s, e) =>
                {
                    // Empty text is not pushed, so clearing the field leaves the previous Vm.Email
                    // in place until CommitEdit copies the field as it is.
                    if (Vm != null && EtEmail.Text.Any())
                    {
                        Vm.Email = EtEmail.Text;
                    }
                };
            EtEmail.EditorAction += (s, e) =>
            {
                // Fires on the keyboard's Done action, or on an Enter key reported as ImeNull, and
                // only on key-down so one press does not trigger twice.
                if (e.ActionId == ImeAction.Done || (e.ActionId == ImeAction.ImeNull && e.Event != null &&
                                                         e.Event.KeyCode == Keycode.Enter &&
                                                         e.Event.Action == KeyEventActions.Down))
                {
                    PreAuthenticate();
                }
            };

            // With no view model the tap does nothing.
            tvEnterpriseLogin.Click += (s, e) => {Vm?.UseEnterpriseLogin(); };
            // Runs after the listener is attached, so the vault username reaches the view model
            // and, when set, replaces any email set above.
            var vaultUsername = chat.Droid.App.Vault.LoginFromVault.LoginFromVaultPresenter.Username;
            if (!string.IsNullOrEmpty(vaultUsername))
            {
                EtEmail.Text = vaultUsername;
            }
        }

        private void SetLayoutParams(ViewGroup.LayoutParams layaoutParams)
        {
            // Params that are not LinearLayout params are left untouched. Otherwise the width
            // becomes 55% of the screen, for example 1080 × 0.55 = 594 pixels.
            var relativeParams = layaoutParams as LinearLayout.LayoutParams;
            if (relativeParams == null)
                return;

            relativeParams.Width = (int)(Resources.DisplayMetrics.WidthPixels * 0.55f);
            relativeParams.Gravity = GravityFlags.CenterHorizontal;
        }

        void PreAuthenticate()
        {
            // Commits first so Next sees the field's current text, even when the TextChanged
            // handler skipped an empty value; Next runs only when Vm is a LoginStep.
            CommitEdit();
            (Vm as LoginStep)?.Next();
        }

        public override void CommitEdit()
        {
            if (Vm != null)
            {
                // Unlike the TextChanged handler, this copies the text even when it is empty.
                Vm.Email = EtEmail.Text;
            }
        }
    }
}
