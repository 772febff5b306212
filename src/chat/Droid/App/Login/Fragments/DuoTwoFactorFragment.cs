/*
 * Shows a Duo second-factor step with the prompt text, three send options (push, text message,
 * call) and a passcode field. Each option is enabled according to the view model's available
 * modes. Tapping an option asks the ILoginDuo view model to send that kind of challenge, and
 * CommitEdit copies the typed passcode into Vm.Code. Vm is read in OnCreateView without a null
 * check, so the view model must be set before the view is created.
 */
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using CalraRen.Chat.Model;
using CalraRen.Chat.UI.Login;

namespace chat.Droid.App.Login.Fragments
{
    class DuoTwoFactorFragment : LoginFragment<ILoginDuo>
    {

        private TextView duoPush;
        private TextView duoTextMsg;
        private TextView duoCall;
        private EditText etPasscode;

        private TwoFAModes availableModes;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.duo_two_factor_fragment, container, false);

            var duoLayout = view.FindViewById<RelativeLayout>(Resource.Id.rlSetLoginMethod);
            // Removes the login-method chooser from the component layout, so only the Duo controls
            // remain.
            view.FindViewById<LinearLayout>(Resource.Id.llLoginComponents).RemoveView(duoLayout);

            view.FindViewById<TextView>(Resource.Id.txUntilDispatch).Text = Vm.Prompt;
            duoPush = view.FindViewById<TextView>(Resource.Id.txDuoPush);
            duoTextMsg = view.FindViewById<TextView>(Resource.Id.txDuoTextMessage);
            duoCall = view.FindViewById<TextView>(Resource.Id.txDuoCall);
            EnabledModes();
            etPasscode = view.FindViewById<EditText>(Resource.Id.etPasscode);
            SetupControls();
            return view;
        }

        private void EnabledModes()
        {
            availableModes = Vm.AvailableModes;
            // HasFlag tests bits, so a combined value such as Push|SMS enables both of those
            // options and leaves call disabled.
            duoPush.Enabled = availableModes.HasFlag(TwoFAModes.Push);
            duoTextMsg.Enabled = availableModes.HasFlag(TwoFAModes.SMS);
            duoCall.Enabled = availableModes.HasFlag(TwoFAModes.Call);
        }

        void SetupControls()
        {
            duoPush.Click += (sender, args) =>
            {
                Vm.Send2FA(TwoFAMode.Push);
            };

            duoTextMsg.Click += (sender, args) =>
            {
                Vm.Send2FA(TwoFAMode.SMS);
            };

            duoCall.Click += (sender, args) =>
            {
                Vm.Send2FA(TwoFAMode.Call);
            };
        }
        public override void CommitEdit()
        {
            Vm.Code = etPasscode.Text;
        }
    }
}
