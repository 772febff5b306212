using System;
using Android.Graphics;
using Android.Views;
using Cirrious.MvvmCross.Binding;
using Cirrious.MvvmCross.Binding.Droid.Target;

namespace Chat.Droid
{
	/// <summary>
	/// "BackgroundColor": paints the view with the bound colour (a ChatColor goes through
	/// ChatColorToNativeConverter first).
	/// </summary>
	public class MvxViewBackgroundColorBinding : MvxAndroidTargetBinding
	{
		public MvxViewBackgroundColorBinding(View target)
			: base(target)
		{
		}

		protected override void SetValueImpl(object target, object value)
		{
			((View)target).SetBackgroundColor((Color)value);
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
