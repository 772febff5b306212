// The app's tooltip builder used by ViewLayoutListener (missing from the first commit; written from that caller).
using System;
using Android.Views;

namespace chat.Droid.App.Common.Views.EvdavanToolTip
{
    public static class EvdavanToolTip
    {
        /// <summary>
        /// Takes a tooltip's arrow position, texts and button, and builds its TooltipWindow. Only
        /// the conversation screen shows such a tooltip; filling the tooltip layout is part of
        /// that job.
        /// </summary>
        public class ToolTipBuilder
        {
            public GravityFlags ArrowGravity { get; set; }

            public int ArrowMarginLeft { get; set; }

            public TooltipWindow TooltipWindow { get; private set; }

            public void HeaderText(string text)
            {
                throw new NotImplementedException();
            }

            public void BodyText(string text)
            {
                throw new NotImplementedException();
            }

            public void Button(string text, EventHandler handler)
            {
                throw new NotImplementedException();
            }

            public void Build()
            {
                throw new NotImplementedException();
            }
        }
    }
}
