/*
 * Binds the recipients of a message detail screen into a RecyclerView. The adapter reads each row
 * straight from the owning activity's MessageDetailVm.Recipients, so row count and content follow
 * whatever that array holds when the list lays out. Each bind first resets the reused row's avatar
 * bitmap and status icon, then takes one of two paths: a progress path that tints and fills a
 * progress bar, or a faded path whose alpha and optional status icon depend on read state. The
 * view holder looks up the row's views once and removes the call button from the row.
 */
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using chat.Droid.App.Common.Extensions;
using chat.Droid.Framework;
using chat.Shared.UI.Chat;
using CalraRen.Chat;
using CalraRen.Chat.Model;

namespace chat.Droid.App.MessageDetail.Adapters
{
	/// <summary>
	/// Holds no list of its own; the activity's view model is the only source of rows, and the
	/// activity calls NotifyDataSetChanged when that model reports changes.
	/// </summary>
	class RecipientsAdapter : RecyclerView.Adapter
	{
		readonly MessageDetailActivity messageDetailActivity;

		public RecipientsAdapter(MessageDetailActivity activity)
		{
			messageDetailActivity = activity;
		}
		
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater
                .From(parent.Context)
                .Inflate(Resource.Layout.item_message_detail_recipients, parent, false);

            return new RecipientsAdapterViewHolder(itemView);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            var item = messageDetailActivity.MessageDetailVm.Recipients[position];
            if (!(viewHolder is RecipientsAdapterViewHolder holder))
            {
                return;
            }

            (holder.IvAvatar?.Drawable as BitmapDrawable)?.Bitmap?.Recycle();
            (holder.IvAvatar?.Drawable as BitmapDrawable)?.Bitmap?.Dispose();
            holder.IvAvatar.SetImageBitmap(null);

            holder.TvName.Text = item.Participant.DisplayName;
            holder.TvSdInfo.Text = item.StatusText;
            // Clears any icon left from an earlier binding; only the read case further down adds
            // one back.
            holder.TvSdInfo.SetCompoundDrawablesRelativeWithIntrinsicBounds(null, null, null, null);

            var contact = item.Participant.LookupContact(ChatApp.Instance.Sync.Storage);

            ApplicationUtilities.SetAvatar(holder.IvAvatar, contact);

            // RemainingTimeFraction is read with .Value in this branch, so it relies on the
            // fraction having a value whenever ShowProgress is true.
            if (item.ShowProgress)
            {
                holder.IvAvatar.ImageAlpha = 255;
                holder.PbSdProgress.ProgressTintList = ColorStateList.ValueOf(item.RemainingTimeFraction.Value
                    .ProgressColor().GetColor());
                // The fraction is scaled to whole percent for the bar, e.g. 0.42 becomes 42.
                holder.PbSdProgress.Progress = (int) (item.RemainingTimeFraction * 100).Value;
                holder.TvName.SetTextColor(ApplicationUtilities
                    .GetInstance(holder.ItemView.Context)
                    .CurrentTheme.TextColor.GetColor());
                holder.TvSdInfo.SetTextColor(ApplicationUtilities
                    .GetInstance(holder.ItemView.Context)
                    .CurrentTheme.TextColor.GetColor());
                holder.PbSdProgress.Visibility = ViewStates.Visible;
            }
            else
            {
                // Rows fade to half alpha (128 of 255) unless the recipient has read the message
                // or opened a self-destruct message; the same alpha is applied to the avatar and
                // passed to the name and status text colors.
                byte alpha = 128;
                if (item.HasReadNotProtectedMessage || item.OpenedSelfDestructMessage)
                {
                    alpha = 255;
                }
                
                holder.IvAvatar.ImageAlpha = alpha;
                holder.TvName.SetTextColor(ApplicationUtilities
                    .GetInstance(holder.ItemView.Context)
                    .CurrentTheme.TextColor.GetColor(alpha));
                holder.TvSdInfo.SetTextColor(ApplicationUtilities
                    .GetInstance(holder.ItemView.Context)
                    .CurrentTheme.TextColor.GetColor(alpha));
                if (item.HasReadNotProtectedMessage)
                {

                    var cResources = holder.TvSdInfo.Context.Resources;
                    // The icon is scaled to fit 14 dp square and tinted with the same
                    // alpha-adjusted text color, so it matches the status text beside it.
                    var iconSize = ApplicationUtilities.ConvertDpToPixels(14);
                    var icon = BitmapUtilities.CreateScaledBitmap(BitmapFactory.DecodeResource(cResources, Resource.Drawable.ic_visible), iconSize,
                        iconSize, BitmapUtilities.ScalingLogic.FIT);
                    var attentionDrawable = new BitmapDrawable(cResources, icon);

                    attentionDrawable.SetColorFilter(ApplicationUtilities
                            .GetInstance(holder.ItemView.Context)
                            .CurrentTheme.TextColor.GetColor(alpha),
                        Android.Graphics.PorterDuff.Mode.SrcAtop);

                    // A 5 dp gap separates the icon from the status text.
                    holder.TvSdInfo.CompoundDrawablePadding = ApplicationUtilities.ConvertDpToPixels(5);
                    holder.TvSdInfo.SetCompoundDrawablesRelativeWithIntrinsicBounds(attentionDrawable, null, null,
                        null);
                }

                // The progress bar is hidden in this branch, so a reused row that showed progress
                // before does not keep it.
                holder.PbSdProgress.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Counted from the same array that OnBindViewHolder indexes by position.
        /// </summary>
        public override int ItemCount => messageDetailActivity.MessageDetailVm.Recipients.Length;
	}

    /// <summary>
    /// Finds the row's views once per holder; when the row root is a ViewGroup, the call button
    /// from the item layout is removed from it.
    /// </summary>
    public class RecipientsAdapterViewHolder : RecyclerView.ViewHolder
    {
        public TextView TvName, TvSdInfo;
        public ImageView IvAvatar;

        public ProgressBar PbSdProgress;

        public RecipientsAdapterViewHolder(View itemView) : base(itemView)
        {
            TvName = itemView.FindViewById<TextView>(Resource.Id.tv_name);
            TvSdInfo = itemView.FindViewById<TextView>(Resource.Id.tv_sd_info);
            IvAvatar = itemView.FindViewById<ImageView>(Resource.Id.iv_avatar);
            PbSdProgress = itemView.FindViewById<ProgressBar>(Resource.Id.pb_sd_progress);
            var ivCall = itemView.FindViewById<ImageView>(Resource.Id.iv_call);

            if (itemView is ViewGroup vg)
            {
                vg.RemoveView(ivCall);
            }
        }
    }
}
