using System;
using Android.Graphics;
using Android.Widget;
using Cirrious.MvvmCross.Binding;
using Cirrious.MvvmCross.Binding.Droid.Target;

namespace Chat.Droid
{
	/// <summary>
	/// "Typeface": the text's style; true means bold (an unread thread), false normal, and a
	/// TypefaceStyle is taken as it is.
	/// </summary>
	public class MvxTextViewTypefaceBinding : MvxAndroidTargetBinding
	{
		public MvxTextViewTypefaceBinding(TextView target)
			: base(target)
		{
		}

		protected override void SetValueImpl(object target, object value)
		{
			var style = value is bool bold ? (bold ? TypefaceStyle.Bold : TypefaceStyle.Normal) : (TypefaceStyle)value;
			((TextView)target).SetTypeface(Typeface.Create(Typeface.Default, style), style);
		}

		public override MvxBindingMode DefaultMode
		{
			get { return MvxBindingMode.OneWay; }
		}

		public override Type TargetType
		{
			get { return typeof(TypefaceStyle); }
		}
	}
}
