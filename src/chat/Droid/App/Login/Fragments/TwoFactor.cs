/*
 * Verification-code step for an ILoginTwoFactor view model. It shows the view model's prompt and
 * the phone the code went to, and offers a resend link only when the view model allows it.
 * Pressing Done, Next or a hardware Enter commits the code into Vm.Code and advances the step when
 * the view model is a LoginStep.
 */
using System;
using System.Reactive.Linq;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using CalraRen.Chat.UI.Login;

namespace chat.Droid.App.Login.Fragments
{
	internal class TwoFactor : LoginFragment<ILoginTwoFactor>
	{
		private EditText etVerificationCode;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
			Bundle savedInstanceState)
		{
			return	inflater.Inflate(Resource.Layout.two_factor_fragment, container, false);					
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);
			etVerificationCode = view.FindViewById<EditText>(Resource.Id.etVerificationCode);

			
			etVerificationCode.EditorAction += (s, e) =>
			{
				// A hardware Enter arrives as ImeNull with a key event; checking for Down handles
				// each press once rather than again on key-up.
				if (e.ActionId == ImeAction.Done ||
					e.ActionId == ImeAction.Next ||
					e.ActionId == ImeAction.ImeNull && e.Event != null && e.Event.KeyCode == Keycode.Enter && e.Event.Action == KeyEventActions.Down)
				{
					CommitEdit();

					if (Vm is LoginStep loginStep)
					{
						loginStep.Next();
					}
				}
			};
			etVerificationCode.RequestFocus();

			var claptchaContainer = view.FindViewById<TextInputLayout>(Resource.Id.claptcha_container);
			var label = view.FindViewById<TextView>(Resource.Id.txSentVia);
			label.Text = Vm?.Prompt;
			var phone = view.FindViewById<TextView>(Resource.Id.txPhoneSent);
			phone.Text = Vm?.Phone;
			var resend = view.FindViewById<TextView>(Resource.Id.txResendCode);
			if (Vm?.CanResend ?? false)
			{
				resend.Visibility = ViewStates.Visible;
				resend.Click += (sender, args) =>
				{
					Vm?.ResendCode();
				};
			}
			else
			{
				// Invisible rather than Gone keeps the link's space in the layout.
				resend.Visibility = ViewStates.Invisible;
			}
		}

		public override void CommitEdit()
		{
			if (Vm != null)
			{				
				Vm.Code = etVerificationCode.Text;
			}
		}
	}
}
