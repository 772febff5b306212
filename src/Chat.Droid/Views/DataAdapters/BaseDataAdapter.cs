using Android.Content;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.Views;

namespace Chat.Droid.Views.DataAdapters
{
	/// <summary>
	/// Base of the app's list adapters: an MvxAdapter on the screen's binding context, whose data
	/// context is the screen's view model.
	/// </summary>
	public class BaseDataAdapter : MvxAdapter
	{
		public BaseDataAdapter(Context context, IMvxAndroidBindingContext bindingContext)
			: base(context, bindingContext)
		{
		}
	}
}
