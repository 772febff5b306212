/*
 * MvvmCross value converter that turns a ChatColor into an opaque Android Color built from its
 * red, green and blue components, ignoring parameter and culture.
 */
using System;
using Cirrious.CrossCore.Converters;
using Android.Graphics;
using System.Globalization;
using Chat.Core;

namespace Chat.Droid
{
	public class ChatColorToNativeConverter : MvxValueConverter<ChatColor, Android.Graphics.Color>
    {
        #region overrides
        protected override Android.Graphics.Color Convert(Core.ChatColor val, System.Type targetType, object parameter, CultureInfo culture)
		{
			return new Color(val.Red, val.Green, val.Blue);
		}

        #endregion
    }
}
