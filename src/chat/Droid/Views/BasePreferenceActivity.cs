/*
 * Preference activity that passes each lifecycle step to a BaseActivityHelper, calling its hooks
 * before and after the base calls, and deactivates the BaseViewModel on stop.
 */
using Android.Views;
using Cirrious.MvvmCross.Droid.Views;

namespace Chat.Droid.Views
{
	public class BasePreferenceActivity : MvxPreferenceActivity
	{
		private BaseActivityHelper _helper;

		protected T TypedViewModel<T>() where T : Cirrious.MvvmCross.ViewModels.MvxViewModel
		{
			// A direct cast, so asking for a type the view model is not throws
			// InvalidCastException.
			return (T)ViewModel;
		}
		protected override void OnCreate(Android.OS.Bundle bundle)
		{
			base.OnCreate(bundle);
			_helper = new BaseActivityHelper(this, this.ViewModel);
			_helper.OnAfterCreate();
		}


		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			return _helper.OnOptionsItemSelected(item);
		}

		protected override void OnResume()
		{
			_helper.OnBeforeResume();
			base.OnResume();
			_helper.AfterResume();
		}

		protected override void OnPause()
		{
			_helper.OnBeforePause();
			base.OnPause();
			_helper.AfterPause();
		}

		protected override void OnStop()
		{
			base.OnStop();
			// Deactivation happens on stop, while activation happens on each resume through the
			// helper.
			this.TypedViewModel<Core.ViewModels.BaseViewModel>().OnDeactivated();
		}

        protected override void OnDestroy()
        {
            _helper.OnBeforeDestroy();
            base.OnDestroy();
        }
    }
}
