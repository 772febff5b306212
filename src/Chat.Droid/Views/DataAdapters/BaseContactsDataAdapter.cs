using Android.Content;
using Android.Views;
using Chat.Core.Model;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;

namespace Chat.Droid.Views.DataAdapters
{
	/// <summary>
	/// Base of the contact lists: marks the selected contacts and puts the app's logo over the
	/// avatar of contacts who use the app.
	/// </summary>
	public class BaseContactsDataAdapter : BaseDataAdapter
	{
		public BaseContactsDataAdapter(Context context, IMvxAndroidBindingContext bindingContext)
			: base(context, bindingContext)
		{
		}

		/// <summary>
		/// The check mark at the row's end is shown only for a selected contact; rows are reused, so
		/// it is set both ways.
		/// </summary>
		protected void SetupAccessory(View view, Contact contact, bool isSelected)
		{
			var accessory = view.FindViewById(Resource.Id.contact_accessory);
			if (accessory != null)
				accessory.Visibility = isSelected ? ViewStates.Visible : ViewStates.Invisible;
		}

		protected void SetupAppLogoOverContactAvatar(View view, Contact contact)
		{
			var appLogo = view.FindViewById(Resource.Id.contact_app_logo);
			if (appLogo != null)
				appLogo.Visibility = contact.IsRegisteredUser ? ViewStates.Visible : ViewStates.Gone;
		}
	}
}
