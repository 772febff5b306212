/*
 * A binding converter that negates a bool, so a view can bind to the opposite of a view-model
 * flag.
 */
using System;
using System.Globalization;
using Cirrious.CrossCore.Converters;

namespace Chat.Core.Converters
{
    public class InvertedBooleanConverter : MvxValueConverter<bool, bool>
    {
        protected override bool Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            return !value;
        }

        protected override bool ConvertBack(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            // Negation undoes itself, so the reverse direction is the same step as Convert.
            return !value;
        }
    }
}
