/*
 * Binding target "TextColor": sets a TextView's text colour, one-way from view model to view.
 */
using System;
using Android.Graphics;
using Android.Widget;
using Cirrious.MvvmCross.Binding;
using Cirrious.MvvmCross.Binding.Droid.Target;

namespace Chat.Droid
{
	/// <summary>
	/// "TextColor": the text's colour.
	/// </summary>
	public class MvxTextViewTextColorBinding : MvxAndroidTargetBinding
	{
		public MvxTextViewTextColorBinding(TextView target)
			: base(target)
		{
		}

		/// <summary>
		/// The value must already be an Android Color; another type fails at the cast.
		/// </summary>
		protected override void SetValueImpl(object target, object value)
		{
			((TextView)target).SetTextColor((Color)value);
		}

		public override MvxBindingMode DefaultMode
		{
			get { return MvxBindingMode.OneWay; }
		}

		public override Type TargetType
		{
			get { return typeof(Color); }
		}
	}
}
