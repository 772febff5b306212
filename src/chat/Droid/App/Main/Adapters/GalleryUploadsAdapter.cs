/*
 * Lists media uploads with their thumbnail, name and progress bar, and turns a row into a retry
 * prompt on request. UpdateUploads replaces the list and dispatches a DiffUtil result against the
 * previous one; before the first call the list is null and ItemCount reports zero. ShowRetry adds
 * a retry icon to the row and stores in the holder's HideRetry how to take it off again, which
 * OnBindViewHolder and the retry tap both call.
 */
using System;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Support.V7.Util;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using chat.Droid.App.Common;
using chat.Droid.App.Common.Extensions;
using chat.Droid.Framework;
using chat.Shared.Models;
using CalraRen.Chat;
using SkiaSharp.Views.Android;
using System.Collections.Generic;
using System.Linq;

namespace chat.Droid.App.Main.Adapters
{
	internal class GalleryUploadsAdapter : RecyclerView.Adapter
	{
		private List<IMediaUploadItem> data;
		private int retryId = 15;

		public void UpdateUploads(List<IMediaUploadItem> items)
		{
			var old = data?.ToList();
			data = items;
			var diff = DiffUtil.CalculateDiff(new DiffUtilCallback<IMediaUploadItem>(old, data));
			diff.DispatchUpdatesTo(this);
		}

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
			=> new GalleryUploadsAdapterViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.gallery_uploads_card, parent, false), OnCancelClick);

		public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
		{
			var item = data[position];
			if (!(viewHolder is GalleryUploadsAdapterViewHolder holder))
			{
				return;
			}
			var bmp = item.Thumbnail.ToBitmap();
			holder.IvAvatar.SetImageBitmap(bmp);
			holder.TvInfo.Text = "upload_progress_caps".Tr();
			holder.TvName.Text = item.OriginalFileName;
			// PercentComplete is scaled here, so 0.42 becomes 42, while UpdateProgress takes its
			// value already scaled.
			holder.PbProgress.Progress = (int)(item.PercentComplete * 100);
			// A row bound again shows its item afresh; a failed one hears its state again.
			holder.HideRetry?.Invoke();
		}

		public void UpdateProgress(RecyclerView.ViewHolder viewHolder, double progress)
		{
			if (!(viewHolder is GalleryUploadsAdapterViewHolder holder))
			{
				return;
			}

			holder.PbProgress.Progress = (int)progress;
		}

		public void ShowRetry(RecyclerView.ViewHolder viewHolder, IMediaUploadItem uploadItem)
		{
			if (!(viewHolder is GalleryUploadsAdapterViewHolder holder))
			{
				return;
			}

			var b = holder.ItemView;
			if (!(b is RelativeLayout rl))
			{
				return;
			}

			// A row shows a single retry icon, for the item it shows now.
			holder.HideRetry?.Invoke();
			holder.PbProgress.ProgressTintList = ColorStateList.ValueOf(Color.ParseColor("#555555"));
			var ivRetry = new ImageView(viewHolder.ItemView.Context);
			rl.AddView(ivRetry);
			ivRetry.SetImageResource(Resource.Drawable.ic_refresh);
			ivRetry.SetColorFilter(
					ApplicationUtilities.GetInstance(ivRetry.Context).CurrentTheme.TextColor.GetColor(),
					PorterDuff.Mode.SrcAtop);
			// The retry icon takes the cancel icon's layout, so it sits in the same place, and the
			// cancel icon moves 30 dp left to make room; HideRetry moves it back.
			ivRetry.LayoutParameters = holder.IvCancel.LayoutParameters;
			holder.IvCancel.TranslationX = -ApplicationUtilities.ConvertDpToPixels(30);
			holder.TvInfo.Text = "ChatMediaUploadRetry".Tr();
			EventHandler retryClick = (sender, args) =>
			{
				holder.PbProgress.ProgressTintList = ColorStateList.ValueOf(Color.ParseColor("#33FF33"));
				uploadItem.Retry();
				holder.HideRetry();
				holder.TvInfo.Text = "upload_progress_caps".Tr();
			};
			ivRetry.Click += retryClick;
			// A tap anywhere on the row retries, not only a tap on the icon.
			rl.Click += retryClick;
			// The handlers are removed once a retry fires, so a second tap does not retry again.
			holder.HideRetry = () =>
			{
				ivRetry.Click -= retryClick;
				rl.Click -= retryClick;
				rl.RemoveView(ivRetry);
				holder.IvCancel.TranslationX = 0;
				holder.HideRetry = null;
			};
		}

		public override int ItemCount => data?.Count ?? 0;

		private void OnCancelClick(GalleryUploadsAdapterClickEventArgs args)
		{
			// A holder no longer in the adapter reports a negative position, so the tap is
			// ignored.
			if (args.Position < 0) return;

			((MainActivity)args.View.Context).CancelledCount++;

			data[args.Position].Cancel();
		}
	}
}
