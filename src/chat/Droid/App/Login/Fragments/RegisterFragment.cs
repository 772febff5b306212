/*
 * Registration form for an ILoginRegister view model, with full name, master password plus a
 * strength bar, phone region and phone number. OnViewCreated first fills the fields from the view
 * model. It then wires change handlers that push each non-empty edit straight back into the view
 * model. The password handler also rates the password with SysaTro and colours the bar from its
 * score. CommitEdit disables the three text fields and copies their final text, empty values
 * included, into the view model.
 */
using System;
using System.Linq;
using Android.OS;
using Android.Support.V4.App;
using Android.Text;
using Android.Views;
using Android.Widget;
using CalraRen.Chat;
using CalraRen.Chat.Model;
using chat.Droid.Framework;
using chat.Droid.App.Common.Extensions;
using CalraRen.Chat.UI.Login;

namespace chat.Droid.App.Login.Fragments
{
	class RegisterFragment : LoginFragment<ILoginRegister>
	{
		/// <summary>
		/// One rater is reused across edits; Score and ScoreColor are read right after Value is
		/// assigned.
		/// </summary>
		private readonly SysaTro sysaTro = new SysaTro();

		private ProgressBar pbPasswordStrength;

		private EditText etFullName;
		private EditText etMasterPassword;		
		private EditText etPhoneNumber;

		private string countryCode;
		private string regionPrefix;
		private string caption;
		private int sPhoneRegionPosition;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
										  Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.register_fragment, container, false);
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);
			etFullName = view.FindViewById<EditText>(Resource.Id.etFullName);
			etMasterPassword = view.FindViewById<EditText>(Resource.Id.etMasterPassword);			
			etPhoneNumber = view.FindViewById<EditText>(Resource.Id.etPhoneNumber);
			var pRegionSpinner = view.FindViewById<Spinner>(Resource.Id.sPhoneRegion);
			pbPasswordStrength = view.FindViewById<ProgressBar>(Resource.Id.pbPasswordStrength);

            var txDidYouForget = view.FindViewById<TextView>(Resource.Id.txRapidStart);
            txDidYouForget.Text = "rapidstart_only".Tr();

			var txWeSendCode = view.FindViewById<TextView>(Resource.Id.txWeSendCode);
			txWeSendCode.Text = "ChatWeWillTextYou".Tr("We'll text you a security code.") + " " + "ChatCarrierRatesMayApply".Tr("Carrier rates may apply.");


			if (Vm != null)
			{
				SpinnerHelper.SpinnerChoices(Activity, pRegionSpinner,
					Vm.PhoneRegions, x =>
					{
						countryCode = x.CountryCode;
						regionPrefix = x.RegionPrefix;
						caption = x.Caption;
						return x.Caption;
					}, null, true, false, 0);

				SpinnerHelper.ApplySpinnerColor(pRegionSpinner, Android.Graphics.Color.Black);
				SpinnerHelper.ApplySpinnerTextColor(pRegionSpinner, Android.Graphics.Color.Black);

				etFullName.Text = Vm.FullName;
				etMasterPassword.Text = Vm.Password;
				etPhoneNumber.Text = Vm.PhoneNumber;
				if (Vm.PhoneRegion != null)
				{
					// Selects the saved region by its index in PhoneRegions, which relies on the
					// spinner listing regions in that same order.
					pRegionSpinner.SetSelection(Vm.PhoneRegions.ToList().IndexOf(Vm.PhoneRegion));
				}
			}

			etFullName.TextChanged += (s, e) =>
			{
				// Clearing the field leaves Vm.FullName as it was; only CommitEdit writes an empty
				// value.
				if (Vm != null && etFullName.Text.Any())
				{
					Vm.FullName = etFullName.Text;
				}
			};
			etMasterPassword.TextChanged += (s, e) =>
			{
				if (Vm != null && etMasterPassword.Text.Any())
				{
					Vm.Password = etMasterPassword.Text;
					sysaTro.Value = Vm.Password;

					pbPasswordStrength.Progress = sysaTro.Score;
					pbPasswordStrength.ProgressDrawable.SetColorFilter(sysaTro.ScoreColor.GetColor(), Android.Graphics.PorterDuff.Mode.SrcAtop);
				}
				else
				{
					// Empty text, or no view model, resets the bar to zero with a neutral grey,
					// and Vm.Password keeps its previous value.
					pbPasswordStrength.Progress = 0;
					pbPasswordStrength.ProgressDrawable.SetColorFilter(Android.Graphics.Color.ParseColor("#555555"), Android.Graphics.PorterDuff.Mode.SrcAtop);
				}
			};
			etPhoneNumber.TextChanged += (s, e) =>
			{
				if (Vm != null && etPhoneNumber.Text.Any())
				{
					Vm.PhoneNumber = etPhoneNumber.Text;
				}
			};

			pRegionSpinner.ItemSelected += (s, e) =>
			{
				// Keeps Vm.PhoneRegion in step with the spinner at once, so CommitEdit does not
				// read the spinner.
				sPhoneRegionPosition = pRegionSpinner.SelectedItemPosition;
				Vm.PhoneRegion = Vm.PhoneRegions[sPhoneRegionPosition];
			};
		}

		public override void CommitEdit()
		{
			if (Vm != null)
			{
				// Disables the three text fields before copying their text; the region needs no
				// copy because the ItemSelected handler already set it.
				etFullName.Enabled = false;
				etMasterPassword.Enabled = false;
				etPhoneNumber.Enabled = false;

				Vm.FullName = etFullName.Text;
				Vm.Password = etMasterPassword.Text;
				Vm.PhoneNumber = etPhoneNumber.Text;
			}
		}
	}
}
