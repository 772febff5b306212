using System;
using Cirrious.MvvmCross.Binding;
using Cirrious.MvvmCross.Binding.Droid.Target;
using Cirrious.MvvmCross.Binding.Droid.Views;

namespace Chat.Droid
{
	/// <summary>
	/// "Enabled" of a radio group: its option buttons take the value too (a confirmed poll can no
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
			var radioGroup = (MvxRadioGroup)target;
			var enabled = (bool)value;
			radioGroup.Enabled = enabled;
			for (int i = 0; i < radioGroup.ChildCount; i++)
			{
				var button = SelectedPollingOptionBinding.FindRadioButton(radioGroup.GetChildAt(i));
				if (button != null)
					button.Enabled = enabled;
			}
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
