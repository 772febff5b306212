/*
 * Adapts a group's contact list so that each row has video and audio call buttons, and reports
 * button clicks through two delegate properties. The first time a row is built, a ViewHolder kept
 * in the row's Tag finds both buttons, sets whether the video button is shown, and attaches their
 * click handlers. Every later bind only swaps the holder's Contact, so a click reports the contact
 * the recycled row shows at that moment.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Chat.Core.ViewModels;
using Chat.Core.Model;

namespace Chat.Droid.Views.DataAdapters
{
	public class GroupInfoContactsDataAdapter : BaseDataAdapter
	{
		public delegate void VideoCallClickedEvent(Contact contact);
		public VideoCallClickedEvent VideoCallClicked { get; set; }

		public delegate void AudioCallClickedEvent(Contact contact);
		public AudioCallClickedEvent AudioCallClicked { get; set; }

		public GroupInfoContactsDataAdapter(Context context, IMvxAndroidBindingContext bindingContext) : base(context, bindingContext)
		{
		}

		protected override View GetBindableView(View convertView, object dataContext, int templateId)
		{
			var cell = base.GetBindableView(convertView, dataContext, templateId);

			// Initialize the ViewHolder if not already done
			if (cell.Tag == null)
			{
				ViewHolder viewHolder = new ViewHolder(cell);
				// Video button visibility is set only when the holder is created, from the view
				// model's VideoCallEnabled flag at that time; the cast throws if DataContext is
				// not a BaseViewModel.
				viewHolder.BtnVideoCall.Visibility = ((BaseViewModel)BindingContext.DataContext).VideoCallEnabled ? ViewStates.Visible : ViewStates.Gone;
				viewHolder.BtnVideoCall.Click += (sender, e) =>
				{
					if (VideoCallClicked != null)
					{
						// Reads the holder's current Contact at click time, not the dataContext
						// captured at creation, so recycled rows report the right contact.
						VideoCallClicked(viewHolder.DataContext);
					}
				};

				viewHolder.BtnAudioCall.Click += (sender, e) =>
				{
					if (AudioCallClicked != null)
					{
						AudioCallClicked(viewHolder.DataContext);
					}
				};

				cell.Tag = viewHolder;
			}


			// fill in your items
			((ViewHolder)cell.Tag).DataContext = (Contact)dataContext;

			return cell;
		}

		/// <summary>
		/// Extends Java.Lang.Object because Android's View.Tag holds only Java objects.
		/// </summary>
		class ViewHolder : Java.Lang.Object
		{
			public ImageButton BtnVideoCall { get; private set; }
			public ImageButton BtnAudioCall { get; private set; }
			public Contact DataContext { get; set; }

			public ViewHolder(View cell)
			{
				BtnVideoCall = cell.FindViewById<ImageButton>(Resource.Id.contact_video);
				BtnAudioCall = cell.FindViewById<ImageButton>(Resource.Id.contact_audio);
			}
		}
	}
}
