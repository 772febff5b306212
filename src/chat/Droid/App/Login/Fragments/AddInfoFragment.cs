/*
 * Collects a full name, phone region and phone number for an ILoginAddInfo view model. OnCreate
 * builds a list of phone prefixes from the view model's regions. OnViewCreated binds the widgets
 * and fills the region spinner with each region's caption. CommitEdit copies the entered values
 * back into the view model.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Android.OS;
using Android.Views;
using Android.Widget;
using CalraRen.Chat;
using chat.Droid.Framework;
using CalraRen.Chat.Model;
using CalraRen.Chat.UI.Login;

namespace chat.Droid.App.Login.Fragments
{
	public class AddInfoFragment : LoginFragment<ILoginAddInfo>
	{
		/// <summary>
		/// Each entry pairs "+prefix" with "code (+prefix)"; for example, country code "US" with
		/// region prefix "1" gives ("+1", "US (+1)").
		/// </summary>
		private readonly List<Tuple<string, string>> phonePrefixes = new List<Tuple<string, string>>();

		private Spinner spRegions;

		private EditText etFullName;

		private EditText etPhoneNumber;


		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// Vm stays null when no key was found in the arguments or the saved state, and then
			// this list stays empty.
			if (Vm != null)
			{
				Vm.PhoneRegions.ForEach(x =>
					phonePrefixes.Add(new Tuple<string, string>("+" + x.RegionPrefix, x.CountryCode + " (+" + x.RegionPrefix + ")")));
			}
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.add_info_fragment, container, false);
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			spRegions = view.FindViewById<Spinner>(Resource.Id.sPhoneRegion);
			etFullName = view.FindViewById<EditText>(Resource.Id.etFullName);
			etPhoneNumber = view.FindViewById<EditText>(Resource.Id.etPhoneNumber);
			SpinnerHelper.SpinnerChoices(Activity, spRegions, Vm?.PhoneRegions, region =>
			{
				return region.Caption;
			}, null, true, false, 4);
			
			SpinnerHelper.ApplySpinnerColor(spRegions, Android.Graphics.Color.Black);
			SpinnerHelper.ApplySpinnerTextColor(spRegions, Android.Graphics.Color.Black);

			var txWeSendCode = view.FindViewById<TextView>(Resource.Id.txWeSendCode);
			txWeSendCode.Text = "ChatWeWillTextYou".Tr("We'll text you a security code.") + " " + "ChatCarrierRatesMayApply".Tr("Carrier rates may apply.");
		}

		public override void CommitEdit()
		{
			if (Vm != null)
			{
				Vm.FullName = etFullName.Text;
				// Maps the spinner position back into PhoneRegions, so the spinner's items must be
				// in the same order as that list.
				Vm.PhoneRegion = Vm.PhoneRegions[spRegions.SelectedItemPosition];
				Vm.PhoneNumber = etPhoneNumber.Text;
			}
		}
	}
}
