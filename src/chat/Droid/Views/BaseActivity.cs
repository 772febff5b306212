/*
 * Base activity for the app's MvvmCross screens. OnCreate sends every screen except the splash
 * view back to the splash screen and terminates the app when settings say it is not initialized.
 * It then creates a BaseActivityHelper for the view model, and the later lifecycle overrides call
 * that helper's hooks around the base calls, so they rely on OnCreate having run.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Cirrious.CrossCore;
using Cirrious.MvvmCross.Droid.Views;
using Cirrious.MvvmCross.ViewModels;

using Chat.Core.ViewModels;
using Chat.Core.Helpers;
using Chat.Droid.Services;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.CrossCore.Droid.Platform;
using Cirrious.CrossCore.Platform;
using Chat.Droid.Views.Dialogs;

namespace Chat.Droid.Views
{
    public class BaseActivity : MvxActivity
    {
        /// <summary>
        /// Casts the bound view model to T. If the cast throws, it traces the actual type and
        /// returns null, so callers get null instead of an exception.
        /// </summary>
        protected T TypedViewModel<T>()
            where T : MvxViewModel
        {
            try
            {
                return (T)ViewModel;
            }
            catch (Exception)
            {
                Mvx.TaggedTrace("[BA]", "Unable to cast VM of type: {0}", ViewModel.GetType());
            }

            return null;
        }

        /// <summary>
        /// Subclasses return true to make OnCreate request a window without a title bar.
        /// </summary>
        protected virtual bool IsFullScreen { get { return false; } }

        BaseActivityHelper _helper;        

        protected override void OnCreate(Bundle bundle)
        {
            if (!(this is SplashView) && !Settings.AppIsInitialized)
            {
                Console.WriteLine("[TaltaZo - BA] Handle forced termination, Activity: {0}", GetType());
                // We dont want to run OnCreate method since it can lead to crashes if the app is terminated
                StartActivity(new Intent(this, typeof(SplashScreen)));
                HelperFunctions.TerminateApp();
            }
            base.OnCreate(bundle);

            // Window features have to be requested before a content view is set, and subclasses
            // call SetContentView only after base.OnCreate returns.
            RequestWindowFeature(WindowFeatures.IndeterminateProgress);

            if (IsFullScreen)
            {
                RequestWindowFeature(WindowFeatures.NoTitle);                
            }

            // OnOptionsItemSelected, OnResume, OnPause and OnDestroy all dereference this field.
            _helper = new BaseActivityHelper(this, ViewModel);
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

            // In case the have forgotten to notify VM that is leaving the screen
            TypedViewModel<BaseViewModel>().OnDeactivated();
		}

		protected override void OnDestroy()
		{			
			_helper.OnBeforeDestroy();
            base.OnDestroy();
		}

		public override void StartActivityForResult(Intent intent, int requestCode)
		{
            // With no matching activity, the intent is traced and dropped instead of being
            // started.
            var availableActivities = PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MetaData);

            if (availableActivities.Count > 0)
            {
                base.StartActivityForResult(intent, requestCode);
            }
            else
            {                
                MvxTrace.Trace("No responder found for {0}/{1}", intent.Action, intent.DataString);
            }
		}
    }
}
