/*
 * Finds the views of one upload row, colours its text and cancel icon with the current theme, and
 * sizes the avatar and the info margins in pixels converted from dp. The cancel icon reports the
 * row's view and its adapter position at tap time to the listener the adapter passes in.
 */
using System;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using chat.Droid.App.Common.Extensions;
using chat.Droid.Framework;
using CalraRen.Chat;

namespace chat.Droid.App.Main.Adapters
{
	public class GalleryUploadsAdapterViewHolder : RecyclerView.ViewHolder
	{
		public ImageView IvAvatar;
		public ImageView IvCancel;
		public TextView TvName;
		public TextView TvInfo;
		public ProgressBar PbProgress;
		/// <summary>Takes the retry icon off the row; null while none is shown.</summary>
		public Action HideRetry;
		
		/// <summary>
		/// Each holder converts these once: 4 dp of vertical margin and a 50 dp square for the
		/// avatar.
		/// </summary>
		private readonly int verticalMargin = ApplicationUtilities.ConvertDpToPixels(4);
		private readonly int square = ApplicationUtilities.ConvertDpToPixels(50);
		public GalleryUploadsAdapterViewHolder(View itemView, Action<GalleryUploadsAdapterClickEventArgs> clickListener) : base(itemView)
		{
			IvAvatar = itemView.FindViewById<ImageView>(Resource.Id.iv_avatar);
			IvCancel = itemView.FindViewById<ImageView>(Resource.Id.iv_cancel);
			TvName = itemView.FindViewById<TextView>(Resource.Id.tv_name);
			TvInfo = itemView.FindViewById<TextView>(Resource.Id.tv_info);
			PbProgress = itemView.FindViewById<ProgressBar>(Resource.Id.pb_progress);
			PbProgress.Progress = 0;
			TvName.SetTextColor(ApplicationUtilities.GetInstance(itemView.Context).CurrentTheme.TextColor.GetColor());
			TvInfo.SetTextColor(ApplicationUtilities.GetInstance(itemView.Context).CurrentTheme.TextColor.GetColor());
			IvCancel.SetColorFilter(
				ApplicationUtilities.GetInstance(itemView.Context).CurrentTheme.TextColor.GetColor(),
				PorterDuff.Mode.SrcAtop);

			// Both casts require the views to sit in a RelativeLayout; the parameters are changed
			// in place rather than assigned back.
			var rl = (RelativeLayout.LayoutParams)TvInfo.LayoutParameters;
			rl.TopMargin = verticalMargin;
			rl.BottomMargin = verticalMargin;
			var p = (ViewGroup.LayoutParams)(RelativeLayout.LayoutParams)IvAvatar.LayoutParameters;
			p.Width = square;
			p.Height = square;
			// AdapterPosition is read when the tap happens, so it follows moves made by later list
			// updates.
			IvCancel.Click += (sender, e) => { clickListener(new GalleryUploadsAdapterClickEventArgs {View = itemView, Position = AdapterPosition}); };
		}

	}

	public class GalleryUploadsAdapterClickEventArgs : EventArgs
	{
		public View View { get; set; }
		public int Position { get; set; }
	}
}
