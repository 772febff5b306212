/*
 * Android activities for an MvvmCross chat app, each taking its view model by casting ViewModel or
 * DataContext after base.OnCreate. The call screen moves its header, close and call controls on
 * every orientation change, binds three toggle buttons to the view model, gives it two video
 * containers, puts a blurred bitmap behind everything and turns the backlight off while the
 * proximity sensor reports something near. The passcode screen listens for a wrong-passcode
 * message only while it is visible and chooses among three back behaviours. The remaining
 * activities exit the process, upload a log, play a stored video and show a notification list that
 * loads more as it scrolls.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Cirrious.MvvmCross.Droid.Views;
using Chat.Core;
using Chat.Core.Interfaces;
using Chat.Core.Messages;
using Cirrious.CrossCore.Droid;
using Cirrious.CrossCore;
using Chat.Core.ViewModels;
using Android.Util;
using Chat.Core.Enums;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Android.Support.V4.Widget;
using Android.Support.V4.View;
using Android.Text;
using System.Net.Http;
using Android.Graphics;
using Cirrious.MvvmCross.ViewModels;
using Android.Graphics.Drawables;
using System.Collections.Concurrent;

namespace Chat.Droid.Views
{
	/// <summary>
	/// Call screen that hands its video containers to CallViewModel, follows its
	/// AllControlsAreHidden and ProximityDetected properties, and gives the proximity sensor
	/// service this activity as its context while resumed.
	/// </summary>
	public class CallView : BaseActivity
	{
		private RelativeLayout _viewLayoutRoot;

		private FrameLayout _viewVideoLayerMain;
		private FrameLayout _viewVideoLayerSecondary;

		public CallViewModel TypedViewModel { get; private set; }

		/// <summary>
		/// Shared by every instance. ApplyBlurredBackground recycles it after blurring, so a given
		/// bitmap serves one call screen and later ones fall back to a blank bitmap.
		/// </summary>
		public static Android.Graphics.Bitmap BackgroundImage { get; set; }

		Bitmap _backgroundForBlur;

		/// <summary>
		/// Positions are rebuilt for the new orientation, then controls are found and bound again
		/// and the proximity state is applied again before the view model refreshes its streaming
		/// controls.
		/// </summary>
		public override void OnConfigurationChanged(global::Android.Content.Res.Configuration newConfig)
		{
			base.OnConfigurationChanged(newConfig);
			
			RefreshControlsPositions(newConfig.Orientation == global::Android.Content.Res.Orientation.Landscape);

			InitControls();
			OnProximityDetectedChanged();

			TypedViewModel.UpdateStreamingControls();
		}


		/// <summary>
		/// Margins are in dp. In landscape the header text sits 10 from the top and the avatar 50
		/// from the header's bottom; in portrait these are 48 and 10. Only the close button's
		/// bottom margin changes between the two modes (20 vs 30).
		/// </summary>
		private void RefreshControlsPositions(bool isLandscape)
		{
			if (isLandscape)
			{
				HeaderControlsPosition(10, 50);
				CloseButtonPosition(true, 20, 25);
				CallControlsPosition(true, 26, 20, 25);
			}
			else
			{
				HeaderControlsPosition(48, 10);
				CloseButtonPosition(false, 30, 25);
				CallControlsPosition(false, 26, 20, 25);
			}
		}

		/// <summary>
		/// Converts dp to pixels with Convert.ToInt32, which rounds half to even: 25 dp at density
		/// 1.5 is 37.5 and gives 38, where ToPix truncates it to 37.
		/// </summary>
		private int GetDPValue(int old)
		{
			return Convert.ToInt32(TypedValue.ApplyDimension(ComplexUnitType.Dip, old, this.Resources.DisplayMetrics));
		}

		/// <summary>
		/// Builds a fresh 73x73 dp layout for the close button: left-aligned with a left margin in
		/// landscape, centred in portrait, and on the bottom edge in both. It is removed and added
		/// again because Android refuses to add a view that still has a parent.
		/// </summary>
		private void CloseButtonPosition(bool isLandscape, int bottom = 30, int left = 25)
		{
			var btnClose = FindViewById<ImageButton>(Resource.Id.btnClose);

			var viewParams = new RelativeLayout.LayoutParams(GetDPValue(73), GetDPValue(73));

			if (isLandscape)
			{
				viewParams.AddRule(LayoutRules.AlignParentLeft);
				viewParams.LeftMargin = GetDPValue(left);
			}
			else
			{
				viewParams.AddRule(LayoutRules.CenterHorizontal);
			}
			viewParams.AddRule(LayoutRules.AlignParentBottom);
			viewParams.BottomMargin = GetDPValue(bottom);

			var viewVideo = FindViewById<RelativeLayout>(Resource.Id.viewCloseRootLayout);
			viewVideo.RemoveView(btnClose);
			viewVideo.AddView(btnClose, viewParams);
		}

		/// <summary>
		/// The group name gets a full-width, 54 dp high slot at the top of the header. The avatar
		/// gets a 100x100 dp slot centred in the header and lifted from its bottom edge.
		/// </summary>
		private void HeaderControlsPosition(int headerTop, int avatarBottom)
		{
			var viewHeader = FindViewById<RelativeLayout>(Resource.Id.viewHeader);
			var tvGroupName = FindViewById<TextView>(Resource.Id.tvGroupName);
			var viewParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, GetDPValue(54));
			viewParams.AddRule(LayoutRules.AlignParentTop);
			viewParams.AddRule(LayoutRules.CenterHorizontal);
			viewParams.TopMargin = GetDPValue(headerTop);
			viewHeader.RemoveView(tvGroupName);
			viewHeader.AddView(tvGroupName, viewParams);

			var imgGroupAvatar = FindViewById<CircledMvxImageView>(Resource.Id.imgGroupAvatar);
			viewParams = new RelativeLayout.LayoutParams(GetDPValue(100), GetDPValue(100));
			viewParams.AddRule(LayoutRules.AlignParentBottom);
			viewParams.AddRule(LayoutRules.CenterInParent);
			viewParams.BottomMargin = GetDPValue(avatarBottom);
			viewHeader.RemoveView(imgGroupAvatar);
			viewHeader.AddView(imgGroupAvatar, viewParams);
		}

		/// <summary>
		/// In landscape the control row goes to the bottom-right corner, using bottomMargin and
		/// verticalMargin. In portrait it goes to the top centre, using topMargin. The end-call
		/// button is laid out like the close button, with verticalMargin as its landscape left
		/// margin.
		/// </summary>
		private void CallControlsPosition(bool isLandscape, int topMargin = 26, int bottomMargin = 20, int verticalMargin = 25)
		{
			var viewCallControls = FindViewById<LinearLayout>(Resource.Id.viewCallControls);
			var btnCallEnd = FindViewById<ImageButton>(Resource.Id.btnCallEnd);
			var viewVideoRootLayout = FindViewById<RelativeLayout>(Resource.Id.viewCallRootLayout);

			var viewParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
			if (isLandscape)
			{
				viewParams.AddRule(LayoutRules.AlignParentBottom);
				viewParams.BottomMargin = GetDPValue(bottomMargin);
				viewParams.AddRule(LayoutRules.AlignParentRight);
				viewParams.RightMargin = GetDPValue(verticalMargin);
			}
			else
			{
				viewParams.AddRule(LayoutRules.AlignParentTop);
				viewParams.TopMargin = GetDPValue(topMargin);
				viewParams.AddRule(LayoutRules.CenterHorizontal);
			}
			viewVideoRootLayout.RemoveView(viewCallControls);
			viewVideoRootLayout.AddView(viewCallControls, viewParams);

			viewParams = new RelativeLayout.LayoutParams(GetDPValue(73), GetDPValue(73));
			if (isLandscape)
			{
				viewParams.AddRule(LayoutRules.AlignParentLeft);
				viewParams.LeftMargin = GetDPValue(verticalMargin);
			}
			else
			{
				viewParams.AddRule(LayoutRules.CenterHorizontal);
			}
			viewParams.AddRule(LayoutRules.AlignParentBottom);
			viewParams.BottomMargin = GetDPValue(bottomMargin);
			viewVideoRootLayout.RemoveView(btnCallEnd);
			viewVideoRootLayout.AddView(btnCallEnd, viewParams);
		}

		/// <summary>
		/// Also runs on each configuration change, which creates and applies a new binding set each
		/// time. It must run before ApplyBlurredBackground, which adds to _viewLayoutRoot.
		/// </summary>
		private void InitControls()
		{
			_viewLayoutRoot = FindViewById<RelativeLayout>(Resource.Id.viewVideoRootLayout);
			_viewVideoLayerMain = FindViewById<FrameLayout>(Resource.Id.viewVideoLayerMain);
			_viewVideoLayerSecondary = FindViewById<FrameLayout>(Resource.Id.viewVideoLayerSecondary);

			var btnSpeaker = FindViewById<ImageButton>(Resource.Id.btnSpeaker);
			var btnMute = FindViewById<ImageButton>(Resource.Id.btnMute);
			var btnVideo = FindViewById<ImageButton>(Resource.Id.btnVideo);

			var set = this.CreateBindingSet<CallView, CallViewModel>();

			set.Bind(btnSpeaker).For(btn => btn.Selected).To(vm => vm.IsSpeakerEnabled);
			// The inverted converter makes the mute button selected while audio publishing is off.
			set.Bind(btnMute).For(btn => btn.Selected).To(vm => vm.IsAudioPublishingEnabled).WithConversion(new Core.Converters.InvertedBooleanConverter(),null);
			set.Bind(btnVideo).For(btn => btn.Selected).To(vm => vm.IsVideoPublishingEnabled);

			set.Apply();

			TypedViewModel.PrimaryStreamContainer = _viewVideoLayerMain;
			TypedViewModel.SecondaryStreamContainer = _viewVideoLayerSecondary;
			// Copies the button's Selected state, already set by the applied binding, back into
			// the view model.
			TypedViewModel.IsVideoPublishingEnabled = btnVideo.Selected;
		}

		#region Base overrides
		/// <summary>
		/// RequestWindowFeature has to come before SetContentView, because Android rejects it once
		/// content is set. TypedViewModel must be assigned before InitControls reads it.
		/// </summary>
		protected override void OnCreate(Android.OS.Bundle bundle)
		{
			base.OnCreate(bundle);

			this.RequestWindowFeature(WindowFeatures.NoTitle);

			SetContentView(Resource.Layout.View_Call);

			TypedViewModel = (CallViewModel)DataContext;

			InitControls();
			ApplyBlurredBackground();

			RefreshControlsPositions(Resources.Configuration.Orientation == global::Android.Content.Res.Orientation.Landscape);

			// The property names are matched as strings. Any other changed property is ignored
			// here.
			TypedViewModel.PropertyChanged += (sender, e) =>
			{
				switch (e.PropertyName)
				{
					case "AllControlsAreHidden":
						{
							OnAllControlsAreHiddenChanged();
						}
						break;
					case "ProximityDetected":
						{
							OnProximityDetectedChanged();
						}
						break;
				}
			};

			// Applies the current proximity state once, because the handler above runs only on
			// later changes.
			OnProximityDetectedChanged();
		}

		/// <summary>
		/// Moves the secondary video layer to 25 dp above the bottom when the controls are hidden
		/// and to 200 dp otherwise. The changed params are assigned back so the layer is laid out
		/// again.
		/// </summary>
		void OnAllControlsAreHiddenChanged()
		{
			var layoutParams = (RelativeLayout.LayoutParams)_viewVideoLayerSecondary.LayoutParameters;
			layoutParams.BottomMargin = TypedViewModel.AllControlsAreHidden ? ToPix(25) : ToPix(200);
			_viewVideoLayerSecondary.LayoutParameters = layoutParams;
		}

		/// <summary>
		/// A brightness of 0 turns off the screen and button backlights. -1 returns control to the
		/// user's system setting. The attributes object must be reassigned to Window.Attributes for
		/// either change to apply.
		/// </summary>
		void OnProximityDetectedChanged()
		{
			var attributes = Window.Attributes;

			if (TypedViewModel.ProximityDetected)
			{
				attributes.ScreenBrightness = 0;
				attributes.ButtonBrightness = 0;
				Window.Attributes = attributes; 

				((View)_viewLayoutRoot.Parent).Background = new ColorDrawable(global::Android.Graphics.Color.Black);
			}
			else
			{
				attributes.ScreenBrightness = -1;
				attributes.ButtonBrightness= -1;
				Window.Attributes = attributes;
			}
		}

		/// <summary>
		/// Same conversion as GetDPValue, except that the cast truncates instead of rounding.
		/// </summary>
		int ToPix(float dp)
		{
			return (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, dp, Resources.DisplayMetrics);
		}

		/// <summary>
		/// Without a usable shared image, a blank screen-sized RGB565 bitmap is blurred instead.
		/// The source bitmap is recycled right after blurring, even when it is the shared
		/// BackgroundImage. The resulting view is inserted at index 0 so it is drawn beneath every
		/// other child.
		/// </summary>
		void ApplyBlurredBackground()
		{
			if (BackgroundImage == null || BackgroundImage.IsRecycled)
			{
				var displaySize = new Android.Graphics.Point();
				this.WindowManager.DefaultDisplay.GetSize(displaySize);

				_backgroundForBlur = Bitmap.CreateBitmap(displaySize.X, displaySize.Y, Bitmap.Config.Rgb565);
			}
			else
			{
				_backgroundForBlur = BackgroundImage;
			}

			var backImage = DroidBlurImageService.Instance.CreateBlurredImage(_backgroundForBlur, this);
			_backgroundForBlur.Recycle();
			_backgroundForBlur = null;

			var layoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
			if ((backImage != null) && (layoutParams != null))
			{
				_viewLayoutRoot.AddView(backImage, 0, layoutParams);
			}
		}

		/// <summary>
		/// Does not call base, so back does not finish the activity. It runs the view model's
		/// CancelCall command with true.
		/// </summary>
		public override void OnBackPressed()
		{
			TypedViewModel.CancelCall.Execute(true);
		}

		protected override void OnResume()
		{
			base.OnResume();
			DroidProximitySensorService.Instance.SetSensorContext(this);
		}

		protected override void OnPause()
		{
			// The sensor context is cleared before base.OnPause, so no sensor callbacks reach this
			// paused activity.
			DroidProximitySensorService.Instance.SetSensorContext(null);

			base.OnPause();
		}
		#endregion
	}

	/// <summary>
	/// Passcode screen. It blinks its root view when the messenger reports a wrong passcode and
	/// handles back according to the passcode mode and enforcement.
	/// </summary>
	public class PasscodeView : BaseActivity
	{
		/// <summary>
		/// Non-null exactly while a subscription is held. This is what makes repeated subscribe and
		/// unsubscribe calls harmless.
		/// </summary>
		MvxSubscriptionToken _passcodeMsgToken;

		#region Base overrides
		protected override void OnCreate(Android.OS.Bundle bundle)
		{
			base.OnCreate(bundle);

			RequestWindowFeature(WindowFeatures.ActionBar);

			SetContentView(Resource.Layout.View_Passcode);

			// OnResume subscribes again later, but the null check in SubscribeToPasscodeMessage
			// keeps this to a single subscription.
			SubscribeToPasscodeMessage(true);

			ActionBar.NavigationMode = ActionBarNavigationMode.Standard;
			ActionBar.SetDisplayHomeAsUpEnabled(true);
		}

		public PasscodeViewModel TypedViewModel
		{
			get { return (PasscodeViewModel)ViewModel; }
		}
		#endregion

		#region Passcode
		void SubscribeToPasscodeMessage(bool subscribe)
		{
			if (subscribe)
			{
				if (_passcodeMsgToken == null)
					_passcodeMsgToken = Mvx.Resolve<IMvxMessenger>().Subscribe<MobilePasscodeWrongMessage>(OnMobilePasscodeWrongMessage);
			}
			else
			{
				if (_passcodeMsgToken != null)
				{
					Mvx.Resolve<IMvxMessenger>().Unsubscribe<MobilePasscodeWrongMessage>(_passcodeMsgToken);
					_passcodeMsgToken = null;
				}
			}
		}

		/// <summary>
		/// The messenger may deliver on a background thread, so the animation is started on the UI
		/// thread.
		/// </summary>
		void OnMobilePasscodeWrongMessage(MobilePasscodeWrongMessage message)
		{
			RunOnUiThread(new Action(
				() =>
				{
					var blinkAnim = Android.Views.Animations.AnimationUtils.LoadAnimation(this, Resource.Animation.Blink);
					var view = FindViewById(Resource.Id.viewPasscodeRoot);
					view.StartAnimation(blinkAnim);
				}
			));
		}
		#endregion

		protected override void OnResume()
		{
			base.OnResume();

			this.SubscribeToPasscodeMessage(true);

			// The enforcement dialog is shown again every time the screen resumes while the flag
			// is set.
			if (TypedViewModel.PasscodeEnforceSetup)
			{
				Mvx.Resolve<IDialogService>().Show(Core.Resources.LocalizedResources.Passcode_Requirement_Enable, Core.Resources.LocalizedResources.Passcode_Label);
			}
		}

		protected override void OnPause()
		{
			this.SubscribeToPasscodeMessage(false);

			base.OnPause();
		}

		protected override void OnDestroy()
		{
			this.SubscribeToPasscodeMessage(false);

			base.OnDestroy();
		}

		/// <summary>
		/// The action bar's up arrow is sent through OnBackPressed, so it follows the same
		/// three-way rule as the hardware back key.
		/// </summary>
		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			if (item.ItemId == global::Android.Resource.Id.Home)
			{
				// Handle the back button press here to emulate the Android behavior for the android.R.id.Home button
				this.OnBackPressed();
				return true;
			}

			return base.OnOptionsItemSelected(item);
		}

		/// <summary>
		/// A normal back happens only when cancelling is allowed, the mode is not Authenticate and
		/// the provider does not enforce a passcode. In Authenticate mode the cancel command runs
		/// if it can. Otherwise the home screen is launched in a new task, and this activity stays
		/// on its stack.
		/// </summary>
		public override void OnBackPressed()
		{
			if (TypedViewModel.AllowCancel
				&& (TypedViewModel.CurrentMode != Core.Model.PasscodeMode.Authenticate)
				&& (!TypedViewModel.PasscodeProvider.PasscodeEnforced))
			{
				base.OnBackPressed();
			}
			else if ((TypedViewModel.CurrentMode == Core.Model.PasscodeMode.Authenticate) && (TypedViewModel.CancelCommand.CanExecute()))
			{
				TypedViewModel.CancelCommand.Execute();
			}
			else
			{
				// ANDROID WORKAROUND; if the application closes it will present the login after pressing twice back
				// if enforced or the create passcode if delayed security. this is handled differently on ios where
				// the user cant press back at all!

				var i = new Intent(Intent.ActionMain);
				i.AddCategory(Intent.CategoryHome);
				i.SetFlags(ActivityFlags.NewTask);
				StartActivity(i);
			}
		}
	}

	/// <summary>
	/// Finishes itself as soon as it is created and then ends the whole process with status 0.
	/// </summary>
	public class Exiter : Activity
	{
		#region Base overrides
		protected override void OnCreate(Android.OS.Bundle bundle)
		{
			base.OnCreate(bundle);

			Finish();

			Java.Lang.JavaSystem.RunFinalizersOnExit(true);
			Java.Lang.JavaSystem.Exit(0);
		}
		#endregion
	}

	/// <summary>
	/// Status screen that uploads the log on request and shows the token the upload returns.
	/// </summary>
	public class StatusView : BaseActivity
	{
		Button btnPostLog;
		TextView showLog = null;

		public StatusViewModel ViewModelInstance { get { return (StatusViewModel)ViewModel; } }

		/// <summary>
		/// Reports to the base activity that this screen uses full screen.
		/// </summary>
		protected override bool IsFullScreen
		{
			get
			{
				return true;
			}
		}

		#region Base overrides
		protected override void OnCreate(Android.OS.Bundle bundle)
		{
			base.OnCreate(bundle);

			this.SetContentView(Resource.Layout.View_Status);

			btnPostLog = this.FindViewById<Button>(Resource.Id.btn_postlog);
			btnPostLog.Click += PostLogButtonClick;

			showLog = this.FindViewById<TextView>(Resource.Id.show_log);
			// Shows the label followed by the token when a token already exists, and the
			// pre-upload label otherwise.
			if(!string.IsNullOrEmpty(ViewModelInstance.LogToken))
			{
				showLog.Text = Core.Resources.LocalizedResources.Settings_LogView_Label + " " + ViewModelInstance.LogToken;
			}
			else
			{
				showLog.Text = Core.Resources.LocalizedResources.Settings_LogView_PreLabel;
			}
		}

		/// <summary>
		/// The button stays disabled while the upload is awaited, so it cannot be pressed twice.
		/// When no token results, the previous text is left unchanged.
		/// </summary>
		async void PostLogButtonClick(object sender, EventArgs e)
		{
			btnPostLog.Enabled = false;

			await ViewModelInstance.UploadLog();

			if (!string.IsNullOrEmpty(ViewModelInstance.LogToken))
			{
				showLog.Text = Core.Resources.LocalizedResources.Settings_LogView_Label + " " + ViewModelInstance.LogToken;
			}

			btnPostLog.Enabled = true;
		}
		#endregion
	}

	/// <summary>
	/// Plays the file at the view model's Path. The path is first turned into a native path by the
	/// MvvmCross file store plugin, and playback starts right away.
	/// </summary>
	public class VideoView : BaseActivity
	{
		internal VideoViewModel ViewModelInstance { get { return this.TypedViewModel<VideoViewModel>(); } }

		#region Base overrides
		protected override void OnCreate(Android.OS.Bundle bundle)
		{
			base.OnCreate(bundle);

			this.RequestWindowFeature(WindowFeatures.ActionBar);
			this.SetContentView(Resource.Layout.View_Video);

			var fileStore = Mvx.Resolve<Cirrious.MvvmCross.Plugins.File.IMvxFileStore>();

			var videoView = this.FindViewById<global::Android.Widget.VideoView>(Resource.Id.VideoView);
			var uri = global::Android.Net.Uri.Parse(fileStore.NativePath(ViewModelInstance.Path));
			videoView.SetVideoURI(uri);
			videoView.Start();
		}
		#endregion
	}

	/// <summary>
	/// Notification list whose title shows the group name and expands when clicked.
	/// </summary>
	public class NotificationsView : BaseFullTitleActivity
	{
		public NotificationsViewModel ViewModelInstance { get { return (NotificationsViewModel)ViewModel; } }

		#region Base overrides
		protected override void OnCreate(Android.OS.Bundle bundle)
		{
			base.OnCreate(bundle);

			this.RequestWindowFeature(WindowFeatures.ActionBar);
			SetContentView(Resource.Layout.View_Notifications);

			var title = AddFullTitleExpandedOnClick(Resource.Id.Messages_Title);

			var set = this.CreateBindingSet<NotificationsView, NotificationsViewModel>();
			// OneWay: title edits never flow back into GroupName.
			set.Bind(title).For(p => p.Text).To(vm => vm.GroupName).OneWay();
			set.Apply();

			var list = FindViewById<Cirrious.MvvmCross.Binding.Droid.Views.MvxListView>(Resource.Id.Messages_List);
			list.Adapter = new Chat.Droid.Views.DataAdapters.NotificationsListDataAdapter(this, BindingContext);

			// The scroll listener is given the view model so that scrolling can ask it for more
			// items.
			list.SetOnScrollListener(new Chat.Droid.Views.Listeners.MessageInfiniteScrollListener(ViewModelInstance));
		}

		protected override void OnPause()
		{
			// Any audio still playing from a list item is stopped when the screen is paused.
			Chat.Droid.Services.CellAudioPlayer.Instance.StopIfPlaying();

			base.OnPause();
		}
		#endregion
	}

}
