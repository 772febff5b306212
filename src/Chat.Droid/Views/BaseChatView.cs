using System.Collections.Specialized;
using Android.Content;
using Android.OS;
using Android.Widget;
using Chat.Core.Helpers;
using Chat.Core.Model;
using Chat.Core.ViewModels;
using Chat.Droid.Helpers;
using Chat.Droid.Services;
using Chat.Droid.Views.Controls;
using Chat.Droid.Views.DataAdapters;
using Chat.Droid.Views.Listeners;
using Cirrious.MvvmCross.Binding.Droid.Views;

namespace Chat.Droid.Views
{
	/// <summary>
	/// A conversation: its messages, newest last, each in the template of its kind; older ones load
	/// as the list reaches its top. Tapping a message shows its receipts until it is tapped again.
	/// A new chat first picks its recipients: the picked contacts show as tokens, and text typed
	/// among them filters the contacts. The attach button sends a picture from the camera or the
	/// library; holding the record button records an audio message, sent on release.
	/// </summary>
	public class BaseChatView : BaseActivity
	{
		int _selectedPosition = -1;
		TokenizerField _tokenizer;
		ContactsDataAdapter _contactsAdapter;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SetContentView(Resource.Layout.ChatView);
			var viewModel = TypedViewModel<BaseChatViewModel>();

			var messagesList = FindViewById<MvxListView>(Resource.Id.chat_messagesListView);
			var adapter = new MessagesListDataAdapter(this, BindingContext, false, messagesList, viewModel);
			messagesList.Adapter = adapter;
			((ListView)messagesList).ItemClick += (sender, e) =>
			{
				_selectedPosition = e.Position == _selectedPosition ? -1 : e.Position;
				adapter.UpdateSelectedPosition(_selectedPosition);
			};
			messagesList.SetOnScrollListener(new MessageInfiniteScrollListener(viewModel.LoadPreviousMessagesCommand));

			var picker = viewModel.ContactsPicker;
			_contactsAdapter = new ContactsDataAdapter(this, picker, BindingContext);
			FindViewById<MvxListView>(Resource.Id.chat_contactsListView).Adapter = _contactsAdapter;
			_tokenizer = FindViewById<TokenizerField>(Resource.Id.chat_tokenizerField);
			_tokenizer.AddNewTokenRequest += async (sender, e) => await picker.LoadFilteredLocalContacts(e.Token, true);
			_tokenizer.TokenDeleted += (sender, token) => picker.SelectedContacts.Remove((Contact)token);
			picker.SelectedContacts.CollectionChanged += SelectedContactsChanged;
			foreach (var contact in picker.SelectedContacts)
				_tokenizer.AddToken(contact);

			FindViewById(Resource.Id.chat_attachButton).Click += (sender, e) =>
			{
				// Without access to the library, the camera is the only source.
				if (Settings.LoggedUser.PhotoAccessAllowed)
					PictureChooseHelper.CreateDialog(this, (s, choice) => viewModel.AttachPictureCommand.Execute(choice.Which == 0), false, true).Show();
				else
					viewModel.AttachPictureCommand.Execute(true);
			};

			new AudioRecorder(this, FindViewById<Button>(Resource.Id.chat_recordButton),
				FindViewById<RelativeLayout>(Resource.Id.chat_composerLayout), FindViewById<RelativeLayout>(Resource.Id.chat_recordingLayout),
				FindViewById<TextView>(Resource.Id.chat_recordingTimeText), FindViewById<TextView>(Resource.Id.chat_recordingHintText),
				viewModel.SendAudioCommand);
		}

		/// <summary>The tokens follow the picked contacts, and the contacts list shows which are picked.</summary>
		void SelectedContactsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			foreach (Contact contact in e.NewItems ?? new Contact[0])
				_tokenizer.AddToken(contact);
			foreach (Contact contact in e.OldItems ?? new Contact[0])
				_tokenizer.RemoveToken(contact);
			_contactsAdapter.NotifyDataSetChanged();
		}

		protected override void OnDestroy()
		{
			TypedViewModel<BaseChatViewModel>().ContactsPicker.SelectedContacts.CollectionChanged -= SelectedContactsChanged;
			base.OnDestroy();
		}

		protected override void OnPause()
		{
			// Stops a voice message started from the list when the screen leaves the foreground.
			CellAudioPlayer.Instance.StopIfPlaying();

			base.OnPause();
		}
	}
}
