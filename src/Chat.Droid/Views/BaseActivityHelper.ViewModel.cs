using Cirrious.MvvmCross.ViewModels;

namespace Chat.Droid.Views
{
	internal sealed partial class BaseActivityHelper
	{
		/// <summary>
		/// The activity's view model as T, or null when it is of another type (as BaseActivity's).
		/// </summary>
		private T TypedViewModel<T>()
			where T : class, IMvxViewModel
		{
			return _mvxViewModel as T;
		}
	}
}
