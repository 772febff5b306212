using System;
using Cirrious.MvvmCross.Binding;
using Cirrious.MvvmCross.Binding.Droid.Target;
using Cirrious.MvvmCross.Binding.Droid.Views;

namespace Chat.Droid
{
	/// <summary>
	/// "SelectedPollingOption" of a polling notification's options: the bound option's button is
	/// checked, and the option the user checks goes back to the view model (the notification's
	/// confirmed option, which the confirm button then sends).
	/// </summary>
	public class SelectedPollingOptionBinding : MvxAndroidTargetBinding
	{
		public SelectedPollingOptionBinding(MvxRadioGroup target)
			: base(target)
		{
		}

		protected override void SetValueImpl(object target, object value)
		{
			((MvxRadioGroup)target).SelectedItem = value;
		}

		public override void SubscribeToEvents()
		{
			((MvxRadioGroup)Target).SelectedItemChanged += RadioGroupSelectedItemChanged;
		}

		void RadioGroupSelectedItemChanged(object sender, EventArgs e)
		{
			FireValueChanged(((MvxRadioGroup)Target).SelectedItem);
		}

		protected override void Dispose(bool isDisposing)
		{
			if (isDisposing && Target is MvxRadioGroup radioGroup)
				radioGroup.SelectedItemChanged -= RadioGroupSelectedItemChanged;
			base.Dispose(isDisposing);
		}

		public override MvxBindingMode DefaultMode
		{
			get { return MvxBindingMode.TwoWay; }
		}

		public override Type TargetType
		{
			get { return typeof(object); }
		}
	}
}
