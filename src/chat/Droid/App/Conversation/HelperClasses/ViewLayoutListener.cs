/*
 * Shows a tooltip with a header, body and button above a view, with its arrow aimed at the view's
 * horizontal center. It runs from the view tree's global layout callback. SetNewView lets one
 * listener be pointed at another view and other text before the next pass.
 */
using System;
using Android.Content;
using Android.Support.V4.Text;
using Android.Views;

using chat.Droid.App.Common.Views.EvdavanToolTip;
using chat.Droid.Framework;

namespace chat.Droid.App.Conversation.HelperClasses
{
    internal class ViewLayoutListener : Java.Lang.Object, ViewTreeObserver.IOnGlobalLayoutListener
    {
        private View view;
        private EvdavanToolTip.ToolTipBuilder toolTipBuilder;
        private EventHandler eventHandler;
        private string header;
        private string body;
        private string buttonText;

        public ViewLayoutListener(View view, string header, string body, string buttonText,
            EvdavanToolTip.ToolTipBuilder toolTipBuilder, EventHandler eventHandler)
        {
            SetNewView(view, header, body, buttonText, toolTipBuilder, eventHandler);
        }

        public void SetNewView(View rView, string rHeader, string rBody, string rButtonText,
            EvdavanToolTip.ToolTipBuilder rToolTipBuilder, EventHandler rEventHandler)
        {
            view = rView;
            toolTipBuilder = rToolTipBuilder;
            eventHandler = rEventHandler;
            header = rHeader;
            body = rBody;
            buttonText = rButtonText;
        }

        public void ShowView()
        {
            var resultArray = new int[2];
            view.GetLocationOnScreen(resultArray);

            // The RTL check uses the default locale, not the view's own layout direction.
            var isRTL = TextUtilsCompat.GetLayoutDirectionFromLocale(Java.Util.Locale.Default) ==
                        Android.Support.V4.View.ViewCompat.LayoutDirectionRtl;

            // In RTL the arrow offset is measured from the screen's right edge. Example: a screen
            // 1080 wide and a view at x 900 and 100 wide give left 180 and an arrow margin of 130,
            // the distance from the right edge to the view's center at 950.
            var left = !isRTL ? resultArray[0] : view.Context.Resources.DisplayMetrics.WidthPixels - resultArray[0];
            toolTipBuilder.ArrowGravity = GravityFlags.Start | GravityFlags.Top;
            toolTipBuilder.ArrowMarginLeft = !isRTL ? left + view.Width / 2 : left - view.Width / 2;
            toolTipBuilder.HeaderText(header);
            toolTipBuilder.BodyText(body);
            toolTipBuilder.Button(buttonText, eventHandler);
            toolTipBuilder.Build();
            toolTipBuilder.TooltipWindow.ShowAtTopOf(view, ApplicationUtilities.ConvertDpToPixels(20));
        }

        /// <summary>
        /// Runs on every global layout pass while registered, building and showing the tooltip
        /// again each time.
        /// </summary>
        public void OnGlobalLayout()
        {
            ShowView();
        }
    }
}
