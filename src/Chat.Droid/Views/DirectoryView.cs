using Android.App;
using Android.OS;
using Chat.Droid.Views.ListAdapters;
using Cirrious.MvvmCross.Binding.Droid.Views;

namespace Chat.Droid.Views
{
	/// <summary>
	/// The company directory: groups and contacts, searched by name. Opening a group searches inside
	/// it and shows the Up button, which leads back.
	/// </summary>
	public class DirectoryView : BaseActivity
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
		}

		public void DisplayBackButton()
		{
			ActionBar.SetDisplayHomeAsUpEnabled(true);
		}
	}
}
