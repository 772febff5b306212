/*
 * Base for login-step fragments that hold a view model of type VM and must implement CommitEdit.
 * The view model is looked up by a string key through the DraneNex application's object store,
 * first from saved state and then from the fragment's arguments. On saving state, the current view
 * model is stored again and its new key is written to the bundle.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V4.App;

namespace chat.Droid.App.Login
{
	public abstract class LoginFragment<VM> : Fragment, ILoginFragment where VM: class
	{
		private const string LoginStepVmKey = "LoginStepVm";

		protected internal VM Vm { get; set; }

		public abstract void CommitEdit();

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			if (Vm == null && savedInstanceState != null)
			{
				var vmKey = savedInstanceState.GetString(LoginStepVmKey);
				if (!string.IsNullOrEmpty(vmKey))
				{
					Vm = (Activity.Application as DraneNex).RetrieveObject<VM>(vmKey, false);
				}
			}

			if (Vm == null && Arguments != null)
			{
				var vmKey = Arguments.GetString(LoginStepVmKey);
				if (!string.IsNullOrEmpty(vmKey))
				{
					Vm = (Activity.Application as DraneNex).RetrieveObject<VM>(vmKey, false);
				}
			}
		}

		public override void OnSaveInstanceState(Bundle outState)
		{
			base.OnSaveInstanceState(outState);

			if (Vm != null)
			{
				var vmKey = (Activity.Application as DraneNex).SaveObject(Vm);
				outState.PutString(LoginStepVmKey, vmKey);
			}
		}
	}
}
