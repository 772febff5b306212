using System;
using Android.Widget;
using Cirrious.MvvmCross.Binding;
using Cirrious.MvvmCross.Binding.Droid.Target;

namespace Chat.Droid
{
	/// <summary>
	/// "Query" of a search view: the bound text fills the box, and each change the user makes goes
	/// back to the view model.
	/// </summary>
	public class SearchViewQueryBinding : MvxAndroidTargetBinding
	{
		public SearchViewQueryBinding(SearchView target)
			: base(target)
		{
		}

		protected override void SetValueImpl(object target, object value)
		{
			var searchView = (SearchView)target;
			var query = (string)value ?? string.Empty;
			if (searchView.Query != query)
				searchView.SetQuery(query, false);
		}

		public override void SubscribeToEvents()
		{
			((SearchView)Target).QueryTextChange += SearchViewQueryTextChange;
		}

		void SearchViewQueryTextChange(object sender, SearchView.QueryTextChangeEventArgs e)
		{
			FireValueChanged(e.NewText);
		}

		protected override void Dispose(bool isDisposing)
		{
			if (isDisposing && Target is SearchView searchView)
				searchView.QueryTextChange -= SearchViewQueryTextChange;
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
