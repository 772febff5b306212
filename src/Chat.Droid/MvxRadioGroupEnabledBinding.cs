using System;
using Android.Views;
using Cirrious.MvvmCross.Binding;
using Cirrious.MvvmCross.Binding.Droid.Target;
using Cirrious.MvvmCross.Binding.Droid.Views;

namespace Chat.Droid
{
	/// <summary>
	/// "Enabled" of a radio group: its option rows and buttons take the value too (a confirmed poll can no
	/// longer be changed).
	/// </summary>
	public class MvxRadioGroupEnabledBinding : MvxAndroidTargetBinding
	{
		public MvxRadioGroupEnabledBinding(MvxRadioGroup target)
			: base(target)
		{
		}

		protected override void SetValueImpl(object target, object value)
		{
			SetEnabled((MvxRadioGroup)target, (bool)value);
		}

		static void SetEnabled(View view, bool enabled)
		{
			view.Enabled = enabled;
			if (view is ViewGroup group)
				for (int i = 0; i < group.ChildCount; i++)
					SetEnabled(group.GetChildAt(i), enabled);
		}

		public override MvxBindingMode DefaultMode
		{
			get { return MvxBindingMode.OneWay; }
		}

		public override Type TargetType
		{
			get { return typeof(bool); }
		}
	}
}
