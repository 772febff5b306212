/*
 * Holds lifecycle logic that an activity delegates to through paired hooks called around its base
 * lifecycle calls. On create it registers a broadcast receiver for two app actions, and on destroy
 * it unregisters it. On resume it subscribes to the view model's Busy changes, activates the view
 * model and makes this activity the current ActivityContext. On pause it applies the busy state
 * one last time, marks the activity inactive and clears the context. _isActive gates every
 * busy-indicator update, so a paused or destroyed activity is left alone.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Cirrious.MvvmCross.ViewModels;
using ActivityContext = Chat.Droid.Services.ActivityContext;
using Cirrious.CrossCore.WeakSubscription;
using System.ComponentModel;
using Chat.Core.ViewModels;
using Chat.Droid.Services;
using Cirrious.CrossCore;

namespace Chat.Droid.Views
{
	internal sealed partial class BaseActivityHelper
	{
		private readonly Activity _activity;
		private readonly IMvxViewModel _mvxViewModel;
		private BaseActivityBroadcastReceiver _receiver;
		private bool _isActive;
	
		public BaseActivityHelper(Activity activity, IMvxViewModel mvxViewModel)
		{
			_activity = activity;
			_mvxViewModel = mvxViewModel;
		}

		public void OnAfterCreate()
		{
			this.RegisterClearBackStackReceiver();
			_isActive = true;
		}

		public bool OnOptionsItemSelected(IMenuItem item)
		{
			// The keyboard is hidden for any item, but only Home is handled, by running the view
			// model's NavigateBack; other items return false.
			HideSoftKeyboard(_activity);
		   
		    var id = item.ItemId;
		    if (id == global::Android.Resource.Id.Home)
		    {
		        this.TypedViewModel<BaseViewModel>().NavigateBack.Execute(this);
		        return true;
		    }
		            
		    return false;
		}

        public static void HideSoftKeyboard(Activity context)
		{
			var currentFocusView = context.CurrentFocus;
			if (currentFocusView != null)
			{
				var inputMethodManager = (InputMethodManager)currentFocusView.Context.GetSystemService(Context.InputMethodService);
				inputMethodManager.HideSoftInputFromWindow(currentFocusView.WindowToken, 0); // Hide without a result
				var editText = currentFocusView as EditText;
				if (editText != null)
				{
					editText.ClearFocus();
				}
			}
		}

		public void OnBeforeResume()
		{
			_isActive = true;
		}

		public void AfterResume()
		{
			var viewModel = _mvxViewModel as BaseViewModel;
			if (viewModel != null)
			{
				viewModel.WeakSubscribe(baseViewModel_PropertyChanged);
				viewModel.OnActivated();
				// Resume is the first point where _isActive is true and the view model is known,
				// so the indicator is synced here.
				UpdateBusyState(); // this will be the first properhplace to do that ( from its Active property )
			}

            ActivityContext.ResetContext(_activity);
		}

        public void OnBeforePause()
        {
            // Runs before _isActive is cleared, so the last busy state still reaches the activity.
            UpdateBusyState();

            _isActive = false;
        }

        public void AfterPause ()
        {
            ActivityContext.ResetContext(null);
        }

		public void OnBeforeDestroy()
		{
			_isActive = false;

			// Unregisters only when OnAfterCreate registered a receiver.
			if (_receiver != null)
			{
				Mvx.TaggedTrace("[BAH]", "{0}.UnregisterClearBackStackReceiver", _activity.GetType());
				_activity.UnregisterReceiver(_receiver);
			}
		}

		/// <summary>
		/// An explicit busy value wins over the view model's Busy. For example, with busy = true
		/// and no view model, the indicator is shown; with neither of them it returns without
		/// change.
		/// </summary>
		private void UpdateBusyState(bool? busy = null)
		{
			if (!_isActive)
				return;

			var viewModel = this.TypedViewModel<BaseViewModel>();
			if ( viewModel == null && !busy.HasValue )
			{
				return;
			}
			_activity.SetProgressBarIndeterminateVisibility(busy ?? viewModel.Busy);
		}

		private void baseViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Busy")
			{
                UpdateBusyState();
			}
		}

		private void RegisterClearBackStackReceiver()
		{
			Mvx.TaggedTrace("[BAH]", "{0}.RegisterClearBackStackReceiver", _activity.GetType());
			var intentFilter = new IntentFilter();
			intentFilter.AddAction("com.fentalor.taltazo.android.v3.ACTION_CLEARBACKSTACK");
			intentFilter.AddAction("com.fentalor.taltazo.android.v3.ACTION_ACTIVITYECHO");
			_receiver = new BaseActivityBroadcastReceiver(_activity);
			_activity.RegisterReceiver(_receiver, intentFilter);
		}
	}
}
