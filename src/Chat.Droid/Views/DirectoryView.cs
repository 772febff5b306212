using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Chat.Core.Model;
using Chat.Core.ViewModels;
using Chat.Droid.Views.ListAdapters;
using Cirrious.MvvmCross.Binding.Droid.Views;

namespace Chat.Droid.Views
{
	/// <summary>
	/// The company directory: groups and contacts, searched by name. Opening a group searches inside
	/// it and shows the Up button, which leads back. The next page loads when the loading row at the
	/// list's end comes into sight.
	/// </summary>
	public class DirectoryView : BaseActivity, AbsListView.IOnScrollListener
	{
		/// <summary>
		/// The extra information the screen was opened with; each group opened from its list searches
		/// with it too. Null when the screen was opened without any.
		/// </summary>
		public string ExtraInfoForList
		{
			get { return Intent.GetStringExtra("ExtraInfoForList"); }
		}

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SetContentView(Resource.Layout.DirectoryView);

			var list = FindViewById<MvxListView>(Resource.Id.directory_listView);
			list.Adapter = new DirectoryListDataAdapter(this, BindingContext);
			list.SetOnScrollListener(this);
		}

		public void DisplayBackButton()
		{
			ActionBar.SetDisplayHomeAsUpEnabled(true);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			if (item.ItemId != Android.Resource.Id.Home || !ActionBar.DisplayOptions.HasFlag(ActionBarDisplayOptions.HomeAsUp))
				return base.OnOptionsItemSelected(item);

			// Up leaves the group for the whole directory.
			ActionBar.SetDisplayHomeAsUpEnabled(false);
			TypedViewModel<DirectoryViewModel>().NewSearchCommand.Execute(new DirectoryNavigationData(null, ExtraInfoForList, null));
			return true;
		}

		public void OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount)
		{
			if (totalItemCount > 0 && firstVisibleItem + visibleItemCount >= totalItemCount)
				TypedViewModel<DirectoryViewModel>().LoadMore();
		}

		public void OnScrollStateChanged(AbsListView view, ScrollState scrollState)
		{
		}
	}
}
