/*
 * Lets the user type an enterprise domain and, on CommitEdit, copies the field's text into the
 * ILoginEnterprise view model when one is set.
 */
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using CalraRen.Chat;
using CalraRen.Chat.Model;
using CalraRen.Chat.UI.Login;
using chat.Droid.Framework;

namespace chat.Droid.App.Login.Fragments
{
	public class EnterpriseFragment : LoginFragment<ILoginEnterprise>
	{
		private Android.Support.Design.Widget.TextInputEditText etEnterpriseDomain;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
										  Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.enterprise_fragment, container, false);
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);
			etEnterpriseDomain = view.FindViewById<Android.Support.Design.Widget.TextInputEditText>(Resource.Id.etEnterpriseDomain);
		}

		public override void CommitEdit()
		{
			// With no view model the typed domain is dropped; the field is read only here, not on
			// each keystroke.
			if (Vm != null)
			{
				Vm.EnterpriseDomain = etEnterpriseDomain.Text;
			}
		}
	}
}
