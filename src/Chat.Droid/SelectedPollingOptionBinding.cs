using System;
using Android.Views;
using Android.Widget;
using Cirrious.MvvmCross.Binding;
using Cirrious.MvvmCross.Binding.BindingContext;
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
			var radioGroup = (MvxRadioGroup)target;
			for (int i = 0; i < radioGroup.ChildCount; i++)
			{
				var child = radioGroup.GetChildAt(i);
				var button = FindRadioButton(child);
				if (button != null && value != null && Equals(OptionOf(child), value))
				{
					radioGroup.Check(button.Id);
					return;
				}
			}
			radioGroup.ClearCheck();
		}

		public override void SubscribeToEvents()
		{
			((MvxRadioGroup)Target).CheckedChange += RadioGroupCheckedChange;
		}

		void RadioGroupCheckedChange(object sender, RadioGroup.CheckedChangeEventArgs e)
		{
			var radioGroup = (MvxRadioGroup)Target;
			for (int i = 0; i < radioGroup.ChildCount; i++)
			{
				var child = radioGroup.GetChildAt(i);
				if (FindRadioButton(child)?.Id == e.CheckedId)
				{
					FireValueChanged(OptionOf(child));
					return;
				}
			}
		}

		internal static RadioButton FindRadioButton(View view)
		{
			if (view is RadioButton button)
				return button;
			if (view is ViewGroup group)
			{
				for (int i = 0; i < group.ChildCount; i++)
				{
					var found = FindRadioButton(group.GetChildAt(i));
					if (found != null)
						return found;
				}
			}
			return null;
		}

		static object OptionOf(View child)
		{
			return (child as IMvxDataConsumer)?.DataContext;
		}

		protected override void Dispose(bool isDisposing)
		{
			if (isDisposing && Target is MvxRadioGroup radioGroup)
				radioGroup.CheckedChange -= RadioGroupCheckedChange;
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
