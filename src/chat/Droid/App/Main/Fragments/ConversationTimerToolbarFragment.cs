/*
 * Lets the user pick a message self-destruct interval on a seek bar and, when opened as a dialog,
 * send that interval for one message. OnCreateView inflates the layout, styles it for dialog or
 * embedded mode, themes the seek bar and its two-layer circular thumb, then hooks ProgressChanged
 * to UpdateTimer. UpdateTimer turns the bar position into a fraction for TimerScore, shows its
 * text and pushes its minutes to the hosting ConversationActivity's view model. In dialog mode the
 * send button passes the static MessageId and the current minutes to SelfDestructMessage and then
 * dismisses.
 */
using System;
using Android.Animation;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.Content.Res;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using chat.Droid.App.Common.Extensions;
using chat.Droid.App.Conversation;
using chat.Droid.Framework;
using CalraRen.Chat;
using CalraRen.Chat.Model;
using CalraRen.Chat.UI.Chat;
using Orientation = Android.Widget.Orientation;

namespace chat.Droid.App.Main.Fragments
{
    public class ConversationTimerToolbarFragment : DialogFragment
    {
        /// <summary>
        /// Bundle key read in both OnStart and OnCreateView; when true the fragment sizes and
        /// styles itself as a bottom-aligned dialog window, otherwise as embedded content.
        /// </summary>
        public const string LaunchedAsDialog = "LaunchedAsDialog";

        private static readonly int ShadowDiameter = ApplicationUtilities.ConvertDpToPixels(20.5);
        private static readonly float ShadowRadius = ApplicationUtilities.ConvertDpToPixels(10.25);
        private static readonly int Diameter = ApplicationUtilities.ConvertDpToPixels(20);
        private static readonly float Radius = ApplicationUtilities.ConvertDpToPixels(10);
        private static readonly int Margin = ApplicationUtilities.ConvertDpToPixels(5);
        private static readonly int Inset = ApplicationUtilities.ConvertDpToPixels(0.33);

        /// <summary>
        /// RoundRectShape takes eight values, two per corner, so equal radii of half the Diameter
        /// turn the square drawable into a circle.
        /// </summary>
        private readonly float[] radii = { Radius, Radius, Radius, Radius, Radius, Radius, Radius, Radius };
        private readonly float[] shadowRadii = { ShadowRadius, ShadowRadius, ShadowRadius, ShadowRadius, ShadowRadius, ShadowRadius, ShadowRadius, ShadowRadius };
        private readonly TimerScore timerScore = new TimerScore();

        /// <summary>
        /// Static, so every instance shares it; only the send button handler reads it, so it has to
        /// be set before that button is tapped.
        /// </summary>
        public static string MessageId;
        
        private SeekBar sbTimer;
        private TextView tvTimer;
        private ImageView ivSend;

        ITheme currentTheme => ChatApp.Instance.ThemeManager.CurrentTheme;

        public static ConversationTimerToolbarFragment NewInstanceAsDialogFragment(Bundle bundle)
        {
            return new ConversationTimerToolbarFragment { Arguments = bundle };
        }

        public override void OnStart()
        {
            base.OnStart();

			// Window size is applied again here in dialog mode as well as in OnCreateView;
			// embedded mode leaves the window alone.
			if (Arguments != null && Arguments.GetBoolean(LaunchedAsDialog, false))
			{
				Dialog.Window.SetLayout(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            }
        }

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
		    var view = inflater.Inflate(Resource.Layout.conversation_timer_dialog, container, false);

			sbTimer = view.FindViewById<SeekBar>(Resource.Id.timer_selector_seekbar);
			tvTimer = view.FindViewById<TextView>(Resource.Id.timer_selected_text);
		    ivSend = view.FindViewById<ImageView>(Resource.Id.send_button);

            var timerLayoutParams = sbTimer.LayoutParameters as RelativeLayout.LayoutParams;
		    var topLayout = view.FindViewById<RelativeLayout>(Resource.Id.timer_selector_top_layout);

            if (Arguments != null && Arguments.GetBoolean(LaunchedAsDialog, false))
			{
                topLayout.Background = null;
                var window = Dialog.Window;
			    window.SetLayout(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			    window.SetGravity(GravityFlags.Bottom);
			    window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));

			    // With Margin at 5dp the top and bottom margins come to about 8.75dp each, and the
			    // right margin is 30dp.
			    timerLayoutParams.SetMargins(0, (int) (Margin * 1.75), ApplicationUtilities.ConvertDpToPixels(30), (int) (Margin * 1.75));
                timerLayoutParams.AddRule(LayoutRules.CenterVertical);
			    ivSend.SetColorFilter(this.currentTheme.ActionBackgroundColor.GetColor(), PorterDuff.Mode.SrcAtop);
			    ivSend.Visibility = ViewStates.Visible;
                ivSend.Click += (sender, args) =>
			    {
			        // Outside a ConversationActivity nothing is sent, but the dialog still
			        // dismisses.
			        if (Activity is ConversationActivity activity)
			        {
			            activity.ConversationVm.SelfDestructMessage(MessageId, timerScore.IntervalMinutes);
			        }

			        Dismiss();
			    };
            }
			else
			{
			    topLayout.Background = new ColorDrawable(this.currentTheme.NavigationForegroundColor.GetColor());

                timerLayoutParams.SetMargins(0, Margin, 0, Margin);
			    // Clears the rule that dialog mode adds, so the same layout params give the
			    // embedded layout.
			    timerLayoutParams.RemoveRule(LayoutRules.CenterVertical);
			    ivSend.Visibility = ViewStates.Gone;
            }

			sbTimer.LayoutParameters = timerLayoutParams;
		    var timerSelectContainer = view.FindViewById<RelativeLayout>(Resource.Id.timer_selector_container);
		    
		    var timerLayerBackground = timerSelectContainer.Background;
		    timerLayerBackground.SetColorFilter(this.currentTheme.NavigationForegroundColor.GetColor(), PorterDuff.Mode.SrcAtop);

			var timerAnimator = new StateListAnimator();
		    timerAnimator.AddState(new int[0], ObjectAnimator.OfFloat(this, "elevation", 2));
		    timerSelectContainer.StateListAnimator = timerAnimator;
		    
		    var seekProgressColor = ColorStateList.ValueOf(this.currentTheme.ActionBackgroundColor.GetColor());
            var seekBackgroundColor = ColorStateList.ValueOf(Color.ParseColor("#555555"));
		    var seekRemainingProgressColor = Color.ParseColor("#555555");

            sbTimer.ProgressTintList = seekProgressColor;
		    sbTimer.SecondaryProgressTintList = ColorStateList.ValueOf(seekRemainingProgressColor);
            sbTimer.BackgroundTintList = seekBackgroundColor;

		    
            // The thumb stacks two circles of equal size: a darker shadow under a lighter
            // indicator.
            var shadow = CircleDrawable(radii, Color.ParseColor("#AAAAAA"), Diameter);
		    var indicator = CircleDrawable(radii, Color.ParseColor("#CCCCCC"), Diameter);

			var thumb = new LayerDrawable(new Drawable[] {shadow, indicator});
            // Shadow is pushed down by two insets and the indicator is raised by one, so the
            // shadow shows along the lower edge.
            thumb.SetLayerInset(0, Inset, Inset * 2, Inset, 0);
		    thumb.SetLayerInset(1, 0, 0, 0, Inset);

            sbTimer.SetThumb(thumb);
			sbTimer.ProgressChanged += TimerChanged;

	        // Runs once before any user input so the label and the view model match the bar's
	        // starting position.
	        UpdateTimer();
            return view;
		}

		/// <summary>
		/// Colours the shape with an SrcAtop filter; setting the intrinsic size is what gives the
		/// thumb its diameter.
		/// </summary>
		private static ShapeDrawable CircleDrawable(float[] rads, Color color, int diam)
		{
		    var drawable = new ShapeDrawable(new RoundRectShape(rads, null, null));
            drawable.SetColorFilter(color, PorterDuff.Mode.SrcAtop);
            drawable.SetIntrinsicWidth(diam);
            drawable.SetIntrinsicHeight(diam);

			return drawable;
		}

	    private void TimerChanged(object sender, SeekBar.ProgressChangedEventArgs e)
	    {
	        UpdateTimer();
	    }

	    private void UpdateTimer()
	    {
	        // Float cast avoids integer division: Progress 25 of Max 100 gives a Score of 0.25
	        // rather than 0.
	        timerScore.Score = (float) sbTimer.Progress / sbTimer.Max;
	        tvTimer.Text = timerScore.IntervalText;
	        if (Activity is ConversationActivity activity)
	        {
	            // Updated on every change, even in embedded mode where no send button exists.
	            activity.ConversationVm.MinutesToDestroy = timerScore.IntervalMinutes;
	        }
	    }
	}
}
