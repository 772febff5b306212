/*
 * Fills the chat message list. It sorts each Message into one of nineteen view type ids by its Id,
 * its sender and its content type, and a static table maps each id to a layout. Android uses
 * ViewTypeCount and GetItemViewType to recycle rows by type. GetBindableViewOptimized binds a row
 * through the base adapter and gives the types in _holderSupportedViews a MessageViewHolder. On
 * every bind it sets margins, the arrow, the sender header, receipt info and click handlers, using
 * the neighbouring messages. NotifyDataSetChanged keeps the on-screen row steady, and
 * UpdateSelectedPosition rebinds the rows whose selection changed.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Android.Content;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using Cirrious.MvvmCross.Binding;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.Views;
using Cirrious.MvvmCross.Binding.ExtensionMethods;
using Chat.Core.Helpers;
using Chat.Core.Model;
using Chat.Core.ViewModels;
using Chat.Droid.Services;
using Chat.Droid.Views.Controls;
using CellAudioPlayer = Chat.Droid.Services.CellAudioPlayer;

namespace Chat.Droid.Views.DataAdapters
{
	public class MessagesListDataAdapter :
		MvxAdapter
	{
		/// <summary>
		/// Kept in the row's Tag so recycled rows skip the FindViewById lookups; fields that don't
		/// apply to a row's type stay null, and later steps test for null to skip them.
		/// </summary>
		internal class MessageViewHolder : Java.Lang.Object
		{
			public View MessageBody { get; set; }
			public View SenderInformationView { get; set; }
			public View ReceiptInformationView { get; set; }
			public View MessageArrow { get; set; }
			public View SenderHeadView { get; set; }
			public View SenderHeadImage { get; set; }

			public MvxImageView MessageImage { get; set; }

			/// <summary>
			/// The click handler last attached to MessageImage, kept so a rebind can detach it
			/// before attaching one for the new message.
			/// </summary>
			public EventHandler MessageImageClickHandler { get; set; }

			//For Audio and Video
			//For Audio related...
			public Button ButtonPlay { get; set; }

			public TextView AudioTime { get; set; }

			/// <summary>
			/// Shared by audio and video rows; whichever handler was attached last is stored here
			/// so the next bind can remove it.
			/// </summary>
			public EventHandler ButtonPlayClickHandler { get; set; }

			public Message Message { get; set; }
			public TextView AwayMessageView { get; set; }
		}

		/// <summary>
		/// View type ids run from 0 to 18 with no gaps, which Android needs because GetItemViewType
		/// must return a value below ViewTypeCount; each id must also have an entry in the template
		/// mapping.
		/// </summary>
		const int systemViewId = 0;
		const int receivedViewId = 1;
		const int sentViewId = 2;
		const int emptyViewId = 3;
		const int separatorMessageViewId = 4;
		const int sentImageViewId = 5;
		const int receivedImageViewId = 6;
		const int receivedAudioViewId = 7;
		const int sentAudioViewId = 8;
		const int sentVideoViewId = 9;
		const int receivedVideoViewId = 10;
		const int unknownReceivedViewId = 11;
		const int unknownSentViewId = 12;
		const int awayViewReceivedId = 13;
		const int awayViewSentId = 14;
		const int callVideoViewReceivedId = 15;
		const int callVideoViewSentId = 16;
		const int callAudioViewReceivedId = 17;
		const int callAudioViewSentId = 18;

		/// <summary>
		/// Maps each view type id to its layout; call and sent away rows reuse the plain left_cell
		/// and right_cell layouts.
		/// </summary>
		static readonly Dictionary<int, int> _viewTypeToTemplateMapping;
		/// <summary>
		/// Only these types get a holder; system, empty, separator and call rows get none, so they
		/// receive no margin, visibility or handler work.
		/// </summary>
		static readonly List<int> _holderSupportedViews;

		/// <summary>
		/// Read from Settings.Me once, at construction, and compared with Message.Sender to tell
		/// sent messages from received ones.
		/// </summary>
		int _currentUserId;
		bool _isGroupView;
		int _margin4dp;
		int _margin1dp;

		private ListView _listView;
		/// <summary>
		/// Row whose receipt info is forced visible; -1 means no row is selected.
		/// </summary>
		int _selectedPosition = -1;
		private BaseChatViewModel _viewModel;

		public MessagesListDataAdapter(Context context, IMvxAndroidBindingContext bindingContext, bool isGroupView, ListView view, BaseChatViewModel viewModel) : base(context, bindingContext)
		{
			_listView = view;
			_viewModel = viewModel;
			_currentUserId = Settings.Me;
			_isGroupView = isGroupView;
			ConfigureDips();
		}

		/// <summary>
		/// Dip values are turned into pixels once here, rather than on every bind.
		/// </summary>
		void ConfigureDips()
		{
			_margin4dp = HelperFunctions.TranslateDipToPx(4);
			_margin1dp = HelperFunctions.TranslateDipToPx(1);
		}

		protected override View GetView(int position, View convertView, ViewGroup parent, int templateId)
		{
			if (ItemsSource == null)
			{
				MvxBindingTrace.Trace(Cirrious.CrossCore.Platform.MvxTraceLevel.Error,
					"GetView called when ItemsSource is null");
				return null;
			}

			object item = GetRawItem(position);
			// The templateId passed in is replaced inside, since the layout depends on the message
			// type.
			return GetBindableViewOptimized(convertView, item, templateId, position);
		}

		protected override void BindBindableView(object source, IMvxListItemView viewToUse)
		{
			base.BindBindableView(source, viewToUse);
		}

		protected View GetBindableViewOptimized(View convertView, object source, int templateId, int position)
		{
			var message = (Message)source;
			var messageType = ConvertMessageToViewType(message);
			// Example: a received Photo gives id 6, which maps to left_image_cell.
			templateId = ConvertTemplateTypeToResource(messageType);
			// Android hands back only a view of the same type for recycling, so a reused holder
			// always fits this row's type.
			var holder = convertView?.Tag as MessageViewHolder;
			var isSender = message.Sender == _currentUserId;

			var cell = base.GetBindableView(convertView, source, templateId);
			// A holder is built only once per row view; the steps after it run on every bind.
			if (holder == null && _holderSupportedViews.Contains(messageType))
			{
				holder = new MessageViewHolder
				{
					Message = message,
					MessageBody = cell.FindViewById<View>(Resource.Id.messageBody),
					ReceiptInformationView = cell.FindViewById<View>(Resource.Id.receivedInformationView),
					MessageImage = cell.FindViewById<MvxImageView>(Resource.Id.chatImage),
				};

				if (messageType == receivedViewId || messageType == sentViewId||messageType==awayViewSentId)
				{
					// Received text rows look up messageTextContent; the other two types in this
					// branch look up awayMessageView.
					var textView = cell.FindViewById<TextView>(messageType == receivedViewId ? Resource.Id.messageTextContent : Resource.Id.awayMessageView);
					if (textView != null)
						textView.Touch += (sender, args) =>
						{
							var view = (TextView)sender;
							if (view.MovementMethod != null)
								view.MovementMethod = TextViewClickMovement.Instance;
							// Leaving the event unhandled lets the TextView go on with its own
							// touch handling after the movement method is set.
							args.Handled = false;
						};
				}

				// Sender views are looked up only for received rows, so for sent rows they stay
				// null and the header and sender info steps below skip them.
				if (!isSender)
				{
					holder.SenderInformationView = cell.FindViewById<View>(Resource.Id.senderInformationView);
					holder.SenderHeadView = cell.FindViewById<View>(Resource.Id.senderHeadView);
					holder.SenderHeadImage = cell.FindViewById<View>(Resource.Id.senderHeadImage);
				}

				if (messageType == receivedAudioViewId || messageType == sentAudioViewId)
				{
					holder.ButtonPlay = cell.FindViewById<Button>(Resource.Id.audioButtonPlay);
					holder.AudioTime = cell.FindViewById<TextView>(Resource.Id.messageTextContent);
				}

				if (messageType == receivedVideoViewId || messageType == sentVideoViewId)
				{
					// Video rows reuse the audioButtonPlay id as their play button.
					holder.ButtonPlay = cell.FindViewById<Button>(Resource.Id.audioButtonPlay);
				}
			    if (messageType == awayViewReceivedId)
			    {
			        holder.AwayMessageView = cell.FindViewById<TextView>(Resource.Id.awayMessageText);
			    }
                if (messageType == awayViewSentId)
			    {
			        holder.AwayMessageView = cell.FindViewById<TextView>(Resource.Id.awayMessageView);
			    }
				holder.MessageArrow = cell.FindViewById<View>(Resource.Id.messageArrow);

				cell.Tag = holder;

				if (messageType == unknownSentViewId || messageType == unknownReceivedViewId)
				{
					var textView = cell.FindViewById<View>(Resource.Id.messageBody);
					if (textView != null)
					{
						// Removing before adding makes sure the handler is attached only once.
						textView.Click -= OnUnsupportedViewClick;
						textView.Click += OnUnsupportedViewClick;
					}
				}
			}
			if (holder != null)
			{
				holder.Message = message;

				var count = ItemsSource.Count();
				bool showDateSeparator = false;

				// The previous message (above this row) and the next one (below it) decide
				// spacing, grouping and which decorations show.
				Message previousMessage = null, nextMessage = null;
				if (position > 0)
					previousMessage = GetRawItem(position - 1) as Message;

				var layoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
				var topMargin = _margin4dp;
				var bottomMargin = _margin4dp;
				// Sent bubbles get 4dp on the left and received bubbles get 4dp on the right.
				var leftMargin = isSender ? _margin4dp : 0;
				var rightMargin = !isSender ? _margin4dp : 0;

				if (previousMessage != null)
				{
					bool sameSender = previousMessage.Sender == message.Sender;
					// This value, taken from the previous message, becomes the top argument of the
					// final SetMargins call; example: same sender above gives a 1dp gap, otherwise
					// 4dp.
					bottomMargin = sameSender ? _margin1dp : _margin4dp;

					// Sender info shows only in group chats when the sender differs from the
					// message above; for the first row it is left as it was.
					if (holder.SenderInformationView != null)
						holder.SenderInformationView.Visibility = (_isGroupView || _viewModel.IsGroup) && !sameSender
							? ViewStates.Visible
							: ViewStates.Gone;
				}

				if (position < count - 1)
					nextMessage = GetRawItem(position + 1) as Message;

				// The arrow and sender head show only on the last message of a run from one
				// sender, or on a row with no next message.
				var displayCaret = true;

				if (messageType != awayViewReceivedId && nextMessage != null)
				{
					bool sameSender = nextMessage.Sender == message.Sender;
					topMargin = sameSender ? _margin1dp : _margin4dp;
					layoutParams.SetMargins(layoutParams.LeftMargin, layoutParams.TopMargin, layoutParams.RightMargin,
						topMargin);

					// Invisible rather than Gone, so the arrow's space is kept and bubbles in a
					// run stay aligned.
					holder.MessageArrow.Visibility = sameSender ? ViewStates.Invisible : ViewStates.Visible;

					displayCaret = !sameSender;
				}

				if (holder.ReceiptInformationView != null)
				{
					// Receipt info shows on the last message and on the selected row, and each
					// such bind asks the view model to refresh that message's status.
					bool shouldShowReceivedInfo = nextMessage == null || position == _selectedPosition;
					holder.ReceiptInformationView.Visibility = shouldShowReceivedInfo
						? ViewStates.Visible
						: ViewStates.Gone;

					if (shouldShowReceivedInfo)
						_viewModel.RefreshMessageStatus.Execute(message);
				}

				if (holder.SenderHeadView != null)
				{
					// The head view keeps its space when hidden, so the bubble doesn't shift,
					// while the image is removed from layout.
					holder.SenderHeadView.Visibility = displayCaret ? ViewStates.Visible : ViewStates.Invisible;
					holder.SenderHeadImage.Visibility = displayCaret ? ViewStates.Visible : ViewStates.Gone;
				}

				// SetMargins takes (left, top, right, bottom): the gap from the previous message
				// goes on top and the gap to the next one goes below.
				layoutParams.SetMargins(leftMargin, bottomMargin, rightMargin, topMargin);
				if (holder.MessageBody != null)
					holder.MessageBody.LayoutParameters = layoutParams;

				if (holder.MessageImage != null)
				{
					EventHandler clickHandler = null;
					// Hook up clicks on the Image, if needed.
					clickHandler = new EventHandler((sender, e) =>
					{
						// The view model is read from BindingContext when clicked, not from
						// _viewModel.
						var viewModel = (BaseChatViewModel) BindingContext.DataContext;
						if (viewModel.ShowImage.CanExecute(null))
							viewModel.ShowImage.Execute(message);
					});
					// First make sure we do not register our handler multiple times
					if (holder.MessageImageClickHandler != null)
						holder.MessageImage.Click -= holder.MessageImageClickHandler;

					holder.MessageImage.Click += clickHandler;

					holder.MessageImageClickHandler = clickHandler;
				}

				if (holder.ButtonPlay != null)
				{
					if (messageType == receivedAudioViewId || messageType == sentAudioViewId)
					{
						EventHandler audioClickHandler = new EventHandler(
							(sender, args) => { CellAudioPlayer.Instance.PlayAudio(holder, message); });

						//First Make sure we don't register our handler multiple times
						if (holder.ButtonPlayClickHandler != null)
							holder.ButtonPlay.Click -= holder.ButtonPlayClickHandler;

						holder.ButtonPlay.Click += audioClickHandler;

						holder.ButtonPlayClickHandler = audioClickHandler;

						// The message Id at bind time is passed on so late duration results can be
						// matched to the holder's current message.
						var oldId = message.Id;
						// With no Url yet, the row shows 0:00 and waits for the Url to be set; the
						// listener removes itself after the first non-null Url, so it runs once.
						if (message.Url == null)
						{
							SetEmptyAudioDuration(holder);
							//If we don't have the url yet, update the duration once it has been loaded
							System.ComponentModel.PropertyChangedEventHandler urlLoaded = null;
							urlLoaded = (sender, e) =>
							{
								if (e.PropertyName == "Url" && message.Url != null)
								{
									//We do not need to register after we got the Url, we only care once...
									message.PropertyChanged -= urlLoaded;

									UpdateAudioDuration(holder, message, message.Id);
								}
							};

							message.PropertyChanged += urlLoaded;
						}
						else
						{
							UpdateAudioDuration(holder, message, oldId);
						}
					}
					else if (messageType == receivedVideoViewId || messageType == sentVideoViewId)
					{
						EventHandler videoClickHander = new EventHandler((sender, args) =>
						{
							var viewModel = (BaseChatViewModel) BindingContext.DataContext;
							if (viewModel.ShowVideo.CanExecute(null))
								viewModel.ShowVideo.Execute(message);
						});

						//First Make sure we don't register our handler multiple times
						if (holder.ButtonPlayClickHandler != null)
							holder.ButtonPlay.Click -= holder.ButtonPlayClickHandler;

						holder.ButtonPlay.Click += videoClickHander;

						holder.ButtonPlayClickHandler = videoClickHander;
					}
				}
                // Makes the escalation contact's name inside DisplayBody clickable, opening the
                // escalation chat. IndexOf returns -1 when the name is not in the text, and then
                // no span is set.
                if (holder.AwayMessageView != null && holder.Message.EscalationContact != null)
                {
                    // Makes the escalation contact's name a link; IndexOf finds the first match
                    // only, and the text is still set when there is no match.
                    var displayBody = holder.Message.DisplayBody;
                    Contact contact = holder.Message.EscalationContact;
                    var boldTextindex = displayBody.IndexOf(contact.Name);

                    BaseChatViewModel viewModel=(BaseChatViewModel)BindingContext.DataContext;
                    var buttonSpan = new MyClickableSpan {
                        Click = () => {viewModel.NavigateToEscalationChat.Execute(holder.Message); }
                    };
                    var ss = new SpannableString(displayBody);
                    if (boldTextindex >= 0)
                        ss.SetSpan(buttonSpan,boldTextindex, boldTextindex + contact.Name.Length, 0);
	                // LinkMovementMethod is needed for the ClickableSpan to receive taps.
	                holder.AwayMessageView.MovementMethod = LinkMovementMethod.Instance;
                    holder.AwayMessageView.TextFormatted = ss;
                }
			}

			return cell;
		}

		/// <summary>
		/// If the player is playing this holder, the player updates the time itself. Otherwise
		/// GetAudioDuration may return a duration at once and may also call back later. The
		/// callback writes only while the holder still shows the same message Id, so a recycled row
		/// is not overwritten. Text changes are posted to the UI thread and skipped when no current
		/// activity is known.
		/// </summary>
		void UpdateAudioDuration(MessageViewHolder holder, Message message, string messageId)
		{
			var audioService = CellAudioPlayer.Instance;

			if (audioService == null || holder == null)
			{
				return;
			}

			// If the audio player is playing we can display the data from the player.
			if (audioService.IsPlaying && audioService.AudioCellInstance == holder)
			{
				audioService.UpdateAssociatedCellTime();
			}
			else
			{
				string duration = audioService.GetAudioDuration(message.Url, (durationUpdated) =>
				{
					// This should do updates in the case where the url is downloaded after the fact but before the message is closed.
					// The message will not change in the scenario where we load the view from the model.
					if (holder.Message != null && holder.Message.Id == messageId)
					{
						if (holder.AudioTime != null)
						{
							var context = ActivityContext.Current;
							TextView time = holder.AudioTime;
							if (context != null && time != null)
							{
								context.RunOnUiThread(() =>
								{
									System.Console.WriteLine("Updating Total Duration2 to {0}", durationUpdated);
									time.Text = durationUpdated;
								});
							}
						}
					}
				});

				if (!string.IsNullOrWhiteSpace(duration))
				{
					var context = ActivityContext.Current;
					TextView time = holder.AudioTime;
					if (context != null && time != null)
					{
						context.RunOnUiThread(() =>
						{
							System.Console.WriteLine("Updating Total Duration1 to {0}", duration);
							time.Text = duration;
						});
					}
				}
			}
		}

		/// <summary>
		/// Shows 0:00 as a placeholder until the audio Url and duration are known.
		/// </summary>
		void SetEmptyAudioDuration(MessageViewHolder holder)
		{
			var context = ActivityContext.Current;
			TextView time = holder.AudioTime;
			if (context != null && time != null)
			{
				context.RunOnUiThread(() =>
				{
					time.Text = "0:00";
				});
			}
		}

		/// <summary>
		/// Shared by unsupported sent and received rows; it does nothing when there is no view
		/// model or the command can't run.
		/// </summary>
		void OnUnsupportedViewClick(object sender, EventArgs e)
		{
			if (_viewModel != null && _viewModel.ShowUnsupportedMessage.CanExecute(null))
			{
				_viewModel.ShowUnsupportedMessage.Execute(null);
			}
		}

		/// <summary>
		/// The special Ids are checked before the sender, so they pick the same row type for
		/// anyone. Content types not listed for a side fall through to systemViewId. Example: a
		/// sent Audio message gives id 8, right_audio_cell.
		/// </summary>
		int ConvertMessageToViewType(Message message)
		{
			if (message.Id == "-d" || message.Id == "gc")
				return emptyViewId;
			if (message.Id == "--")
				return separatorMessageViewId;
			
			if (message.Sender == _currentUserId)
			{
				if (message.ContentType == ContentType.Text)
					return sentViewId;
				if (message.ContentType == ContentType.Unknown)
					return unknownSentViewId;
				if (message.ContentType == ContentType.Photo || message.ContentType == ContentType.Image)
					return sentImageViewId;
				
				if (message.ContentType == ContentType.Audio || message.ContentType == ContentType.AudioMessage)
					return sentAudioViewId;
				if (message.ContentType == ContentType.Video)
					return sentVideoViewId;
				if (message.ContentType == ContentType.Escalation)
					return awayViewSentId;
				if (message.ContentType == ContentType.VideoCall || message.ContentType == ContentType.MissedVideoCall)
					return callVideoViewSentId;
				if (message.ContentType == ContentType.AudioCall || message.ContentType == ContentType.MissedAudioCall)
					return callAudioViewSentId;

			}
			else
			{
				if (message.ContentType == ContentType.Text)
					return receivedViewId;
				if (message.ContentType == ContentType.Unknown)
					return unknownReceivedViewId;
				if (message.ContentType == ContentType.Photo || message.ContentType == ContentType.Image)
					return receivedImageViewId;
				if (message.ContentType == ContentType.Audio || message.ContentType == ContentType.AudioMessage)
					return receivedAudioViewId;
				if (message.ContentType == ContentType.Video)
					return receivedVideoViewId;
				if (message.ContentType == ContentType.Escalation)
					return awayViewReceivedId;
				if (message.ContentType == ContentType.VideoCall || message.ContentType == ContentType.MissedVideoCall)
					return callVideoViewReceivedId;
				if (message.ContentType == ContentType.AudioCall || message.ContentType == ContentType.MissedAudioCall)
					return callAudioViewReceivedId;
			}

			return systemViewId;
		}

		public override int ViewTypeCount
		{
			get
			{
				// 19, one per view type id, so a new id needs a mapping entry to keep
				// GetItemViewType in range.
				return _viewTypeToTemplateMapping.Count;
			}
		}

		public override int GetItemViewType(int position)
		{
			var item = GetRawItem(position) as Message;
			return ConvertMessageToViewType(item);
		}

		int ConvertTemplateTypeToResource(int templateTypeId)
		{
			// An id missing from the mapping throws KeyNotFoundException.
			return _viewTypeToTemplateMapping[templateTypeId];
		}

		/// <summary>
		/// Keeps the visible row in place when data changes: the first row on screen that is still in
		/// the list afterwards (a date row is made anew) keeps its offset, whether rows came above it
		/// (an older page) or only below it (a new message). For example, if row 3 is at the top and
		/// 20 rows come above it, the list scrolls to row 23 with the same pixel offset. When the list
		/// is at the very top (index 0), no adjustment is made.
		/// </summary>
		public override void NotifyDataSetChanged(NotifyCollectionChangedEventArgs e) 
		{

			// The first row's index and its pixel offset below the top padding are read before the
			// base call rebinds and moves the rows.
			int index = _listView.FirstVisiblePosition;
			View v = _listView.GetChildAt(0);
			int top = (v == null) ? 0 : (v.Top - _listView.PaddingTop);
			// Data contexts of the rows now on screen, in order, used after the update to find a
			// row that is still in the list.
			var shown = new List<object>();
			for (int i = 0; i < _listView.ChildCount; i++)
				shown.Add((_listView.GetChildAt(i) as IMvxListItemView)?.DataContext);

			base.NotifyDataSetChanged(e);

			if (index > 0) 
			{
				int kept = shown.FindIndex(row => row != null && GetPosition(row) >= 0);
				// The kept row's new position minus its place on screen gives the new index of the
				// first visible row.
				if (kept >= 0)
					index = GetPosition(shown[kept]) - kept;
				_listView.SetSelectionFromTop(index, top);
			}
		}

		/// <summary>
		/// Example: selected row 5 and then 7 rebinds 5 (its receipt info hides unless it is last)
		/// and 7; choosing the same position rebinds nothing.
		/// </summary>
		internal void UpdateSelectedPosition(int position)
		{
			int oldSelectedPosition = _selectedPosition;
			_selectedPosition = position;

			if (oldSelectedPosition != -1 && oldSelectedPosition != position)
				UpdateViewAtPosition(oldSelectedPosition);

			if (oldSelectedPosition != position && position != -1)
				UpdateViewAtPosition(position);
		}

		/// <summary>
		/// Only visible rows are rebound; the child index is counted from the first visible
		/// position, and that child is passed as the view to reuse.
		/// </summary>
		private void UpdateViewAtPosition(int updatePositionAt)
		{
			if (_listView == null)
				return;

			var start = _listView.FirstVisiblePosition;
			var end = _listView.LastVisiblePosition;
			if (start <= updatePositionAt && end >= updatePositionAt)
			{
				View v = _listView.GetChildAt(updatePositionAt - start);
				GetView(updatePositionAt, v, _listView);
			}
		}

		static MessagesListDataAdapter()
		{
			_viewTypeToTemplateMapping = new Dictionary<int, int>
			{
				{systemViewId, Resource.Layout.main_left},
				{receivedViewId, Resource.Layout.left_cell},
				{sentViewId, Resource.Layout.right_cell},
				{sentImageViewId, Resource.Layout.right_image_cell},
				{emptyViewId, Resource.Layout.presence_message_cell},
				{separatorMessageViewId, Resource.Layout.time_and_date_cell},
				{receivedImageViewId, Resource.Layout.left_image_cell},
				{receivedAudioViewId, Resource.Layout.left_audio_cell},
				{sentAudioViewId, Resource.Layout.right_audio_cell},
				{sentVideoViewId, Resource.Layout.right_video_cell},
				{receivedVideoViewId, Resource.Layout.left_video_cell},
				{unknownReceivedViewId, Resource.Layout.left_unsupported_cell},
				{unknownSentViewId, Resource.Layout.right_unsupported_cell},
				{awayViewReceivedId, Resource.Layout.left_away_cell},
                {awayViewSentId, Resource.Layout.right_cell},
				{callVideoViewReceivedId, Resource.Layout.left_cell},
				{callVideoViewSentId, Resource.Layout.right_cell},
				{callAudioViewReceivedId, Resource.Layout.left_cell},
				{callAudioViewSentId, Resource.Layout.right_cell}
			};

			// Every id here also has a layout in the mapping above.
			_holderSupportedViews = new List<int>
			{
				receivedViewId,
				receivedAudioViewId,
				receivedImageViewId,
				sentViewId,
				sentImageViewId,
				sentAudioViewId,
				sentVideoViewId,
				receivedVideoViewId,
				unknownReceivedViewId,
				unknownSentViewId,
				awayViewReceivedId,
				awayViewSentId
			};
		}
	}
    /// <summary>
    /// Runs the Click action when the span is tapped; it does nothing when Click is null.
    /// </summary>
    public class MyClickableSpan : ClickableSpan
    {
        public Action Click;
        public override void OnClick(View widget)
        {
            if (Click != null) Click();
        }
    }

}
