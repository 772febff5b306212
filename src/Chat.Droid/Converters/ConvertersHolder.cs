using System;
using System.Globalization;
using Chat.Core.Model;
using Cirrious.CrossCore.Converters;

namespace Chat.Droid.Converters
{
	/// <summary>
	/// The converters that bindings name, each under its field's name (Setup lists this holder).
	/// </summary>
	public static class ConvertersHolder
	{
		public static readonly IMvxValueConverter LoginPlaceholderValue = new LoginPlaceholderValueConverter();

		/// <summary>
		/// The login email field's hint for the screen type; on the single sign-on screen the
		/// parameter names the organisation whose email is asked for.
		/// </summary>
		class LoginPlaceholderValueConverter : MvxValueConverter<LoginScreenType, string>
		{
			protected override string Convert(LoginScreenType value, Type targetType, object parameter, CultureInfo culture)
			{
				var email = Android.App.Application.Context.GetString(Resource.String.hint_email);
				var organization = parameter as string;
				return value == LoginScreenType.Sso && !string.IsNullOrEmpty(organization) ? $"{organization} {email.ToLowerInvariant()}" : email;
			}
		}
	}
}
