/*
 * Drives a fingerprint login step. While the fragment is resumed, it asks the ILoginPassword view
 * model for a biometric password. A non-empty result sets the password and advances the step when
 * the view model is a LoginStep. An empty result shakes the fingerprint image, and the end of the
 * shake starts the scan again, so failed scans repeat until the fragment pauses. Subscriptions
 * live in a CompositeDisposable that OnResume creates and OnPause disposes. The cancel button only
 * publishes on WhenCancel, for a listener to act on.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using CalraRen.Chat;
using CalraRen.Chat.Utils;
using chat.Droid.Framework;
using CalraRen.Chat.Logging;
using CalraRen.Chat.UI.Login;

namespace chat.Droid.App.Login.Fragments
{
    class BiometricFragment : LoginFragment<ILoginPassword>
	{
        private static Logger log = new Logger(typeof(EmailFragment));
		private readonly Subject<Unit> whenCancel = new Subject<Unit>();
		public IObservable<Unit> WhenCancel => whenCancel;

		private ImageView ivFingerprint;
		private Animation shake;
		private CompositeDisposable subscriptions;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
									 Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.finger_scan_fragment, container, false);
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			ivFingerprint = view.FindViewById<ImageView>(Resource.Id.ivFingerprint);
			ivFingerprint.Click += (sender, args) => 
			{
                Toast.MakeText(Activity, "kc_animation.txt02".Tr(), ToastLength.Short).Show();
			};
            
            shake = AnimationUtils.LoadAnimation(Activity, Resource.Animation.hw_shake);
            shake.AnimationEnd += (sender, e) => StartFingerScanner();

			var btnCancel = view.FindViewById<TextView>(Resource.Id.btnCancel);
			btnCancel.Click += (s, e) => Cancel();
		}

		public override void OnResume()
		{
			base.OnResume();
			subscriptions = new CompositeDisposable();
			StartFingerScanner();
		}

		public void Cancel()
		{
            whenCancel.OnNext(Unit.Default);
		}

		private void StartFingerScanner()
		{
			// subscriptions is null outside the OnResume–OnPause span, so a shake that ends after
			// pause does not start a new scan.
			if (Vm != null && subscriptions != null)
			{
				Vm.GetBiometricPassword().Subscribe(pwd =>
				{
                    if (!string.IsNullOrEmpty(pwd))
                    {
                        Vm.SetPassword(pwd, false);
                        if (Vm is LoginStep loginStep)
                        {
                            loginStep.Next();
                        }
                    }
                    else
                    {
                        ivFingerprint.StartAnimation(shake);
                    }

				}).AddToDisposable(subscriptions);
			}
		}

		public override void OnPause()
		{
			base.OnPause();
			// Disposing ends any pending biometric request subscription, and nulling the field
			// blocks StartFingerScanner until the next resume.
			subscriptions.Dispose();
			subscriptions = null;
		}   

		public override void CommitEdit()
		{
		}
	}
}
