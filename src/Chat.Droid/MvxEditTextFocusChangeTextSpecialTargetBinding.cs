using System;
using Android.Views;
using Android.Widget;
using Cirrious.MvvmCross.Binding;
using Cirrious.MvvmCross.Binding.Droid.Target;

namespace Chat.Droid
{
	/// <summary>
	/// "FocusText": the field shows the bound text, and what the user typed goes back to the view
	/// model only when the field loses focus, not on every key.
	/// </summary>
	public class MvxEditTextFocusChangeTextSpecialTargetBinding : MvxAndroidTargetBinding
	{
		public MvxEditTextFocusChangeTextSpecialTargetBinding(EditText target)
			: base(target)
		{
		}

		protected override void SetValueImpl(object target, object value)
		{
			var editText = (EditText)target;
			var text = (string)value ?? string.Empty;
			if (editText.Text != text)
				editText.Text = text;
		}

		public override void SubscribeToEvents()
		{
			((EditText)Target).FocusChange += EditTextFocusChange;
		}

		void EditTextFocusChange(object sender, View.FocusChangeEventArgs e)
		{
			if (!e.HasFocus)
				FireValueChanged(((EditText)Target).Text);
		}

		protected override void Dispose(bool isDisposing)
		{
			if (isDisposing && Target is EditText editText)
				editText.FocusChange -= EditTextFocusChange;
			base.Dispose(isDisposing);
		}

		public override MvxBindingMode DefaultMode
		{
			get { return MvxBindingMode.TwoWay; }
		}

		public override Type TargetType
		{
			get { return typeof(string); }
		}
	}
}
