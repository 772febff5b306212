using Android.App;
using Android.Content;
using Android.Views;
using Cirrious.MvvmCross.Droid.Views;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;
using Chat.Core.ViewModels;

namespace Chat.Droid.Presenters
{
	public class MvxAndroidViewPresenterEx : MvxAndroidViewPresenter
	{
		protected override Intent CreateIntentForRequest(MvxViewModelRequest request)
		{
			var intent = base.CreateIntentForRequest(request);

			// Login view should always open new instance of MainActivity
			// Clear backstack should clear back stack of activities
			if ((request.ParameterValues != null && request.ParameterValues.ContainsKey("clearBackStack")) ||
			    request.ViewModelType == typeof (LoginViewModel))
			{
				intent.AddFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask | ActivityFlags.ClearTop | ActivityFlags.SingleTop);
			}

			// Those view models should remove all activities on top of their existing instance
			if (request.ViewModelType == typeof (ThreadsViewModel) ||
			    request.ViewModelType == typeof (SettingsViewModel) ||
			    request.ViewModelType == typeof (DirectoryViewModel))
			{
				// Brings an existing instance forward and closes activities above it instead of
				// stacking a duplicate.
				intent.AddFlags(ActivityFlags.ClearTop);
			}

			return intent;
		}
	}
}
