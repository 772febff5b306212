using System;
using Android.Widget;
using Cirrious.MvvmCross.Binding;
using Cirrious.MvvmCross.Binding.Droid.Target;

namespace Chat.Droid
{
	/// <summary>
	/// "Progress": a transfer's progress as a double from 0 to 1, shown on the bar's own scale.
	/// </summary>
	public class MvxProgressBarDoubleProgressBinding : MvxAndroidTargetBinding
	{
		public MvxProgressBarDoubleProgressBinding(ProgressBar target)
			: base(target)
		{
		}

		protected override void SetValueImpl(object target, object value)
		{
			var progressBar = (ProgressBar)target;
			progressBar.Progress = (int)Math.Round(Convert.ToDouble(value) * progressBar.Max);
		}

		public override MvxBindingMode DefaultMode
		{
			get { return MvxBindingMode.OneWay; }
		}

		public override Type TargetType
		{
			get { return typeof(double); }
		}
	}
}
