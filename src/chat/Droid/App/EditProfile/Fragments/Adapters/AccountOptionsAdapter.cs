/*
 * Fills a RecyclerView with account option rows, each described by a tuple. Item1 picks the row
 * style: 1 shows a button, anything else shows a sub-info line with an optional end drawable.
 * Item2 supplies the row's three texts, Item3 toggles the separator, Item4 is the button's action
 * and Item5 is the drawable. The view holder finds the row's subviews once. Each bind recolors
 * them from the current theme and fills them from the tuple.
 */
using System;
using System.Collections.Generic;
using Android.Graphics.Drawables;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Java.Lang;
using chat.Droid.App.Common.Extensions;
using chat.Droid.Framework;
using CalraRen.Chat;
using CalraRen.Chat.Model;


namespace chat.Droid.App.EditProfile.Fragments.Adapters
{
    internal class AccountOptionsAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Item1 row style, Item2 texts (at least three), Item3 separator flag, Item4 button
        /// action, Item5 optional sub-info drawable.
        /// </summary>
        readonly List<Tuple<int, ICharSequence[], bool, Action, Drawable>> options;

        public AccountOptionsAdapter(List<Tuple<int, ICharSequence[], bool, Action, Drawable>> data)
        {
            // Keeps the caller's list reference, so later edits to that list show up only after
            // the adapter is notified.
            options = data;
        }


        // Create new views (invoked by the layout manager)
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView =
                LayoutInflater.From(parent.Context).
                            Inflate(Resource.Layout.account_options_row, parent, false);
            AccountOptionsViewHolder vh = new AccountOptionsViewHolder(itemView);
            // Attached once per holder; AdapterPosition is read at click time, so the action
            // follows whatever row the recycled holder currently shows. A null Item4 makes the
            // click a no-op.
            vh.TvIBtn.Click += (sender, e) =>
            {
                options[vh.AdapterPosition].Item4?.Invoke();
            };
            return vh;
        }

        // Replace the contents of a view (invoked by the layout manager)
        public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            var content = options[position];
            if (!(viewHolder is AccountOptionsViewHolder temp)) return;
            // Theme is fetched on every bind so recycled rows pick up the current colors.
            var theme = (ApplicationUtilities.GetInstance(temp.ItemView.Context)).CurrentTheme;
            temp.TvTitleInfo.SetTextColor(theme.TextColor.GetColor());
            temp.TvInfo.SetTextColor(theme.TextColor.GetColor());
            temp.TvSubinfo.SetTextColor(theme.TextColor.GetColor());
            temp.TvIBtn.SetTextColor(theme.ActionForegroundColor.GetColor());
            temp.TvIBtn.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(theme.ActionBackgroundColor.GetColor());
            // Item1 == 1 shows the button and hides the sub-info line; any other value does the
            // reverse. Example: Item1 = 0 puts Item2[2] in the sub-info line.
            temp.TvIBtn.Visibility = content.Item1 == 1 ? ViewStates.Visible : ViewStates.Gone;
            temp.TvSubinfo.Visibility = content.Item1 == 1 ? ViewStates.Gone : ViewStates.Visible;
            temp.TvTitleInfo.SetText(content.Item2[0], TextView.BufferType.Normal);
            temp.TvInfo.SetText(content.Item2[1], TextView.BufferType.Normal);
            if (content.Item1 == 1)
            {
                temp.TvIBtn.SetText(content.Item2[2], TextView.BufferType.Normal);
            }
            else
            {
                temp.TvSubinfo.SetText(content.Item2[2], TextView.BufferType.Normal);
                if (content.Item5 != null)
                {
                    // The relative compound-drawable setter uses the drawable's existing bounds,
                    // so Item5 needs its bounds set before it is passed in.
                    temp.TvSubinfo.SetCompoundDrawablesRelative(null, null, content.Item5, null);
                    temp.TvSubinfo.CompoundDrawablePadding = ApplicationUtilities.ConvertDpToPixels(5);
                }
            }

            // Invisible rather than Gone keeps the separator's space, so row height stays the same
            // either way.
            temp.VSeparator.Visibility = content.Item3 ? ViewStates.Visible : ViewStates.Invisible;
        }

        public override int ItemCount { get { return options.Count; } }
    }

    public class AccountOptionsViewHolder : RecyclerView.ViewHolder
    {
        public TextView TvTitleInfo;
        public TextView TvInfo;
        public TextView TvSubinfo;
        public TextView TvIBtn;
        public View VSeparator;

        /// <summary>
        /// Looks up each subview once at creation so binds do not repeat FindViewById.
        /// </summary>
        public AccountOptionsViewHolder(View itemView) : base(itemView)
        {
            TvTitleInfo = itemView.FindViewById<TextView>(Resource.Id.tvTitleInfo);
            TvInfo = itemView.FindViewById<TextView>(Resource.Id.tvInfo);
            TvSubinfo = itemView.FindViewById<TextView>(Resource.Id.tvSubinfo);
            TvIBtn = itemView.FindViewById<TextView>(Resource.Id.tvIBtn);
            VSeparator = itemView.FindViewById<View>(Resource.Id.vseparator);
        }
    }
}
