using Android.Widget;
using Chat.Core.ViewModels;
using Cirrious.MvvmCross.ViewModels;

namespace Chat.Droid.Views.Listeners
{
	/// <summary>
	/// Asks the view model for older messages when the list is scrolled to its top. A list of the
	/// same length does not ask twice: the next request waits for the older messages to arrive.
	/// </summary>
	public class MessageInfiniteScrollListener : Java.Lang.Object, AbsListView.IOnScrollListener
	{
		readonly IMvxCommand _loadPreviousMessages;
		int _requestedAtCount = -1;

		public MessageInfiniteScrollListener(NotificationsViewModel viewModel)
			: this(viewModel.LoadPreviousMessagesCommand)
		{
		}

		public MessageInfiniteScrollListener(IMvxCommand loadPreviousMessages)
		{
			_loadPreviousMessages = loadPreviousMessages;
		}

		public void OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount)
		{
			if (firstVisibleItem == 0 && totalItemCount > 0 && totalItemCount != _requestedAtCount && _loadPreviousMessages.CanExecute())
			{
				_requestedAtCount = totalItemCount;
				_loadPreviousMessages.Execute();
			}
		}

		public void OnScrollStateChanged(AbsListView view, ScrollState scrollState)
		{
		}
	}
}
