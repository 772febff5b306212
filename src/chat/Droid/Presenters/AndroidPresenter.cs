/*
 * Wraps another Android view presenter and adds two behaviours before delegating every call to it.
 * Opening the call screen first stores a blurred image of the current top activity. A
 * RemoveBackEntryPresentationHint finishes the current top activity before the wrapped presenter
 * handles the hint.
 */
using Android.App;
using Android.Content.PM;
using Cirrious.CrossCore.Droid.Platform;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.CrossCore;
using Chat.Core.Hints;
using Chat.Droid.Views;
using Chat.Core.ViewModels;
using Cirrious.MvvmCross.Droid.Views;
using Cirrious.MvvmCross.Views;

namespace Chat.Droid.Presenters
{
	public class AndroidPresenter : IMvxAndroidViewPresenter
	{
		readonly IMvxAndroidViewPresenter _viewPresenter;

		public AndroidPresenter(IMvxAndroidViewPresenter viewPresenter)
		{
			_viewPresenter = viewPresenter;
		}

		/// <summary>
		/// Resolved on each access, so it is whatever activity is on top at that moment, and it may
		/// be null.
		/// </summary>
		protected Activity Activity => Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity;

		public void Show(MvxViewModelRequest request)
		{
			// The call's screen shows the one it covers, blurred.
			if (request.ViewModelType == typeof(CallViewModel))
				CallView.BackgroundImage = DroidBlurImageService.Instance.GetBackgroundImage(Activity);

			_viewPresenter.Show(request);
		}

		public void ChangePresentation(MvxPresentationHint hint)
		{
			Mvx.Trace($"!!! AndroidPresenter -> ChangePresentation: {hint}");

			// The hint is still forwarded after Finish, so the wrapped presenter sees every hint.
			if (hint is RemoveBackEntryPresentationHint && Activity != null)
			{
				Activity.Finish();
			}

			_viewPresenter.ChangePresentation(hint);
		}
	}
}
