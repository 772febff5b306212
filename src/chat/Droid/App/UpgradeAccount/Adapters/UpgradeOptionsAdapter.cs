/*
 * Shows upgrade options as selectable cards in a RecyclerView and keeps one of them highlighted.
 * SelectedIdx holds the highlighted position. Binding highlights the row at that position and
 * resets every other row. A tap repaints the previous card, highlights the tapped one, tells its
 * model item it was chosen and then moves SelectedIdx. The adapter keeps the RecyclerView it is
 * attached to, so a tap can find the previously selected holder. UpdateOptions applies a DiffUtil
 * comparison between an old snapshot and the new list instead of a full refresh.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V4.Content;
using Android.Support.V4.Graphics.Drawable;
using Android.Support.V4.View;
using Android.Support.V7.Widget;
using Android.Support.V7.Util;
using Android.Util;
using Android.Views;
using Android.Widget;
using chat.Droid.App.Common;
using chat.Shared.ViewModels;
using chat.Droid.App.Common.Extensions;
using chat.Droid.Framework;
using System;
using System.Collections.ObjectModel;
using static chat.Droid.Framework.ApplicationUtilities;
using static chat.Droid.App.Common.Extensions.ThemeHelper;

namespace chat.Droid.App.UpgradeAccount.Adapters
{
    public class UpgradeOptionsAdapter : RecyclerView.Adapter
    {
        public class AccountOptionViewHolder : RecyclerView.ViewHolder
        {
            internal LinearLayout LlUpgradeOptionItem;
            internal TextView TvStorageAmt;
            internal TextView TvPricing;

            private UpgradeOptionsAdapter upgradeOptionsAdapter { get; }

            public AccountOptionViewHolder(UpgradeOptionsAdapter upgradeOptionsAdapter, View itemView) : base (itemView)
            {
                this.upgradeOptionsAdapter = upgradeOptionsAdapter;

                LlUpgradeOptionItem = itemView.FindViewById<LinearLayout>(Resource.Id.llUpgradeOptionItem);
                TvStorageAmt = itemView.FindViewById<TextView>(Resource.Id.tvStorageAmt);
                TvPricing = itemView.FindViewById<TextView>(Resource.Id.tvPricing);

                // Mutate gives this card its own drawable copy, so stroke and fill changes don't
                // leak to other views sharing the same resource.
                var res = ContextCompat.GetDrawable(LlUpgradeOptionItem.Context, Resource.Drawable.bg_upgrade_option_item).Mutate();
                if (res is GradientDrawable bgDrawable)
                {
                    bgDrawable.SetStroke(ConvertDpToPixels(1), ThemeHelper.GetColor(ApplicationUtilities.GetInstance(itemView.Context).CurrentTheme.TextColor));
                    bgDrawable.SetCornerRadius(ConvertDpToPixels(5));
                    bgDrawable.SetColor(Color.Transparent);
                    LlUpgradeOptionItem.Background = bgDrawable;
                }

                // Order matters: Select reads SelectedIdx to find the card to reset, so the index
                // is updated only afterwards.
                LlUpgradeOptionItem.Click += (object sender, EventArgs e) =>
                {
                    Select();
                    upgradeOptionsAdapter.SelectedIdx = AdapterPosition;
                };
            }

            /// <summary>
            /// With isBoundToViewHolder true, as when called from binding, only this card is
            /// repainted; otherwise the previously selected card is reset and the model item is
            /// selected as well. The highlight is a fill in the theme text color with both labels
            /// in ComplimentaryColor.
            /// </summary>
            internal void Select(bool isBoundToViewHolder = false)
            {
                if(!isBoundToViewHolder)
                {
                    // Returns null when the previous position is not currently laid out, and then
                    // there is nothing to reset.
                    var selectedViewHolder = upgradeOptionsAdapter.RecyclerView.FindViewHolderForAdapterPosition (upgradeOptionsAdapter.SelectedIdx) as AccountOptionViewHolder;
                    if(selectedViewHolder != null)
                    {
                        upgradeOptionsAdapter.ResetColor(selectedViewHolder);
                    }
                }

                if (LlUpgradeOptionItem.Background is GradientDrawable bgDrawable)
                {
                    bgDrawable.SetColor (ThemeHelper.GetColor (ApplicationUtilities.GetInstance (ItemView.Context).CurrentTheme.TextColor));
                }

                TvStorageAmt.SetTextColor(ThemeHelper.GetColor(ApplicationUtilities.GetInstance(ItemView.Context).CurrentTheme.ComplimentaryColor));
                TvPricing.SetTextColor(ThemeHelper.GetColor(ApplicationUtilities.GetInstance(ItemView.Context).CurrentTheme.ComplimentaryColor));

                if(!isBoundToViewHolder)
                {
                    upgradeOptionsAdapter.SetSelectedUpgrade (AdapterPosition);
                }
            }
        }

        private ObservableCollection<IUpgradeOption> upgradeOptions;

        internal RecyclerView RecyclerView;

        public int SelectedIdx;

        public UpgradeOptionsAdapter(ObservableCollection<IUpgradeOption> upgradeOptions)
        {
            this.upgradeOptions = upgradeOptions;
        }

        public override int ItemCount
        {
            get
            {
                // Zero rows when no collection was given.
                return upgradeOptions?.Count ?? 0;
            }
        }

        /// <summary>
        /// Expects the old array to be a copy taken before the collection changed. Rows are later
        /// bound from the collection passed to the constructor, which this method does not replace.
        /// </summary>
        public void UpdateOptions(IUpgradeOption[] oldUpgradeOptions, ObservableCollection<IUpgradeOption> updatedUpgradeOptions, int defaultSelectedIdx)
        {
            var diffCallback = new DiffUtilCallback<IUpgradeOption>(oldUpgradeOptions, updatedUpgradeOptions);
            var diffResult = DiffUtil.CalculateDiff(diffCallback);

            diffResult.DispatchUpdatesTo(this);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.UpgradeOptionLayout, parent, false);

            return new AccountOptionViewHolder(this, itemView);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (!(holder is AccountOptionViewHolder viewHolder))
            {
                return;
            }

            var item = upgradeOptions[position];

            viewHolder.TvStorageAmt.Text = item.Plan;
            viewHolder.TvPricing.Text = item.Price;

            // Bound holders are recycled, so the non-selected branch must reset colors a previous
            // selection may have left.
            if (SelectedIdx == position)
            {
                viewHolder.Select(true);
            }
            else
            {
                ResetColor(viewHolder);
            }
        }

        public override void OnAttachedToRecyclerView(RecyclerView recyclerView)
        {
            base.OnAttachedToRecyclerView(recyclerView);
            // Needed by Select to look up holders; it is unset until the adapter is attached.
            RecyclerView = recyclerView;
        }

        /// <summary>
        /// Restores the unselected look: text color on both labels, a 1dp stroke, 5dp corners and a
        /// transparent fill.
        /// </summary>
        internal void ResetColor(AccountOptionViewHolder vh)
        {
            vh.TvStorageAmt.SetTextColor(ThemeHelper.GetColor(ApplicationUtilities.GetInstance(vh.ItemView.Context).CurrentTheme.TextColor));
            vh.TvPricing.SetTextColor(ThemeHelper.GetColor(ApplicationUtilities.GetInstance(vh.ItemView.Context).CurrentTheme.TextColor));
            if (vh.LlUpgradeOptionItem.Background is GradientDrawable bgDrawable)
            {
                bgDrawable.SetStroke (ConvertDpToPixels (1), ThemeHelper.GetColor (ApplicationUtilities.GetInstance (vh.ItemView.Context).CurrentTheme.TextColor));
                bgDrawable.SetCornerRadius (ConvertDpToPixels (5));
                bgDrawable.SetColor (Color.Transparent);
            }
        }

        /// <summary>
        /// Marks the option at this position as chosen on the model item itself.
        /// </summary>
        internal void SetSelectedUpgrade (int adapterPosition)
        {
            upgradeOptions[adapterPosition].Select();
        }
    }
}
