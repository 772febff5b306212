/*
 * Binds a spinner's selected item both ways through its MvxAdapter: a view-model value selects its
 * position, and the user's pick is sent back. _currentValue holds the last item set or sent, so
 * the ItemSelected event that follows SetSelection, or a repeated pick, is not echoed back.
 */
using System;
using Android.Widget;
using Cirrious.MvvmCross.Binding;
using Cirrious.MvvmCross.Binding.Droid.Target;
using Cirrious.MvvmCross.Binding.Droid.Views;

namespace Chat.Droid
{
	/// <summary>
	/// "SelectedItem" of a spinner whose adapter is an MvxAdapter: the bound item is selected, and
	/// the item the user picks goes back to the view model.
	/// </summary>
	public class SpinnerSelectedItemBinding : MvxAndroidTargetBinding
	{
		object _currentValue;

		public SpinnerSelectedItemBinding(Spinner target)
			: base(target)
		{
		}

		protected override void SetValueImpl(object target, object value)
		{
			var spinner = (Spinner)target;
			var position = ((MvxAdapter)spinner.Adapter).GetPosition(value);
			// A value the adapter does not hold has a negative position; the selection and
			// _currentValue then stay as they were.
			if (position < 0)
				return;
			_currentValue = value;
			spinner.SetSelection(position);
		}

		public override void SubscribeToEvents()
		{
			((Spinner)Target).ItemSelected += SpinnerItemSelected;
		}

		void SpinnerItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
		{
			// The event gives only a position, so the item is read back from the adapter.
			var item = ((MvxAdapter)((Spinner)Target).Adapter).GetRawItem(e.Position);
			if (Equals(item, _currentValue))
				return;
			_currentValue = item;
			FireValueChanged(item);
		}

		protected override void Dispose(bool isDisposing)
		{
			if (isDisposing && Target is Spinner spinner)
				spinner.ItemSelected -= SpinnerItemSelected;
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
