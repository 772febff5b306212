using Android.OS;
using Chat.Core.ViewModels;
using Chat.Droid.Services;
using Chat.Droid.Views.DataAdapters;
using Cirrious.MvvmCross.Binding.Droid.Views;

namespace Chat.Droid.Views
{
	/// <summary>
	/// A conversation: its messages, newest last, each in the template of its kind. Tapping a
	/// message shows its receipts until it is tapped again.
	/// </summary>
	public class BaseChatView : BaseActivity
	{
		int _selectedPosition = -1;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SetContentView(Resource.Layout.ChatView);

			var messagesList = FindViewById<MvxListView>(Resource.Id.chat_messagesListView);
			var adapter = new MessagesListDataAdapter(this, BindingContext, false, messagesList, TypedViewModel<BaseChatViewModel>());
			messagesList.Adapter = adapter;
			((Android.Widget.ListView)messagesList).ItemClick += (sender, e) =>
			{
				_selectedPosition = e.Position == _selectedPosition ? -1 : e.Position;
				adapter.UpdateSelectedPosition(_selectedPosition);
			};
		}

		protected override void OnPause()
		{
			// Stops a voice message started from the list when the screen leaves the foreground.
			CellAudioPlayer.Instance.StopIfPlaying();

			base.OnPause();
		}
	}
}
