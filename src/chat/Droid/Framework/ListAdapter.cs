/*
 * Adapts grouped string ids to a RecyclerView, with optional header rows for the groups. SetData
 * flattens the groups through GroupedList.FromGroupedData and diffs old and new rows with
 * DiffUtil. View holders are created and bound by the callbacks passed to the constructor. Each
 * item holder pushes its clicks as adapter positions into subjects, which become position-and-id
 * streams.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.OS;
using Android.Support.V7.Util;
using Android.Support.V7.Widget;
using Android.Views;
using chat.Droid.App.Common;
using chat.Droid.App.Common.Holders;
using CalraRen.Chat.UI;
using CalraRen.Chat.Utils;

namespace chat.Droid.Framework
{
	public class ListAdapter<TGroup> : RecyclerView.Adapter
		where TGroup: IComparable
	{
		/// <summary>
		/// Replaced as a whole by SetData. Click positions index into it, so it must match what the
		/// RecyclerView shows.
		/// </summary>
		List<GroupedListItem<TGroup>> listItems = new List<GroupedListItem<TGroup>>();

		private readonly Subject<int> whenClicked = new Subject<int>();
		private readonly Subject<int> whenLongClicked = new Subject<int>();

		public IObservable<KeyValuePair<int, string>> WhenItemClicked { get; set; }
		public IObservable<KeyValuePair<int, string>> WhenItemLongClicked { get; set; }

		/// <summary>
		/// Set when the adapter is attached. SetData and the click filter both use it, so neither
		/// works before attachment.
		/// </summary>
		private RecyclerView rv;

		public ListAdapter(
			Func<ViewGroup, ListItemType, ListItemHolder> holderCreate,
			Action<TGroup, ListItemHolder, int> headerBind,
			Action<string, ListItemHolder, int> itemBind,
			Action<ListItemHolder> onRecycledAction = null)
		{
			this.holderCreate = holderCreate;
			this.headerBind = headerBind;
			this.itemBind = itemBind;
			this.onRecycledAction = onRecycledAction;
			// Reads rv, so clicks only work once the adapter is attached. In a EvdavanBaseActivity
			// the row holder must be a ContactViewHolder, and taps on blurred rows are dropped.
			// The tapped row is rebound before the event is emitted, and rows with a null or empty
			// Id are never reported.
			WhenItemClicked = whenClicked
				.Where(x =>
				{
					if (rv.Context is EvdavanBaseActivity)
					{
						var contactHolder = (ContactViewHolder)rv.FindViewHolderForAdapterPosition(x);
						var holder = contactHolder.StealthModeExt;
						if (holder != null)
						{
							return !holder.IsBlurred;
						}
					}
					return true;
				})
				.Do(NotifyItemChanged)
				.Select(x => new KeyValuePair<int, string>(x, listItems[x].Id))
				.Where(x => !string.IsNullOrEmpty(x.Value));

			// Long clicks skip the blur check. The row is rebound before the event is emitted, and
			// rows with a blank Id are dropped.
			WhenItemLongClicked = whenLongClicked
				.Do(NotifyItemChanged)
				.Select(x => new KeyValuePair<int, string>(x, listItems[x].Id))
				.Where(x => !string.IsNullOrEmpty(x.Value));
		}

		/// <summary>
		/// Read by SetData and by binding, so a change shows up from the next SetData call.
		/// </summary>
		public bool IncludeHeaders = true;

		public override void OnAttachedToRecyclerView(RecyclerView recyclerView)
		{
			base.OnAttachedToRecyclerView(recyclerView);
			rv = recyclerView;
		}

		public void SetData(IEnumerable<IGrouping<TGroup, string>> data)
		{
			// The layout manager's state is saved before the diff is applied and restored after
			// it, so the scroll position survives the update.
			var saveState = rv.GetLayoutManager().OnSaveInstanceState();
			// A snapshot of the old rows for the diff, taken because listItems is reassigned just
			// below.
			var oldItems = this.listItems.ToArray();
			this.listItems =
				!IncludeHeaders
					? GroupedList
						.FromGroupedData(data)
						.Where(x => !x.IsHeader)
						.Select(x => x)
						.ToList()
					: GroupedList
						.FromGroupedData(data)
						.ToList();

			var cb = new DiffUtilCallback<GroupedListItem<TGroup>>(oldItems, this.listItems);
			var diffResult = DiffUtil.CalculateDiff(cb);
			diffResult.DispatchUpdatesTo(this);
			rv.GetLayoutManager().OnRestoreInstanceState(saveState);
		}

		public List<GroupedListItem<TGroup>> GetListItems()
		{
			return listItems;
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			var li = listItems[position];
			var isHeaderHolder = holder.ItemViewType == (int)ListItemType.Header;
			// Guards against a header holder bound to an item row or the reverse. The view type
			// must agree with the row kind.
			if (isHeaderHolder != li.IsHeader)
				throw new Exception("List cell mismatch");
			if (isHeaderHolder)
			{
				headerBind((TGroup)li.Header, (ListItemHolder)holder, position);
			}
			else
			{
				itemBind(li.Id, (ListItemHolder)holder, position);
				// With headers on, a contact row's divider is hidden when it is the last row or
				// when the next row is a header.
				if (IncludeHeaders)
				{
					if (holder is ContactViewHolder vh)
					{
						var nextPos = position + 1;
						if (nextPos == ItemCount)
						{
							vh.VDivider.Visibility = ViewStates.Invisible;
						}
						else if (listItems[nextPos].IsHeader)
						{
							vh.VDivider.Visibility = ViewStates.Invisible;
						}
					}
				}
			}
		}

		readonly Func<ViewGroup, ListItemType, ListItemHolder> holderCreate;
		readonly Action<TGroup, ListItemHolder, int> headerBind;
		readonly Action<string, ListItemHolder, int> itemBind;
		readonly Action<ListItemHolder> onRecycledAction;

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			// View type 0 is treated as a header, which agrees with GetItemViewType only while
			// ListItemType.Header is 0. Only item holders are wired to the click subjects, so
			// header rows never emit clicks.
			var li = holderCreate(parent, viewType == 0 ? ListItemType.Header : ListItemType.Item);
			if (viewType != 0)
			{
				li.SubscribeTo(whenClicked);
				li.SubscribeToLongClick(whenLongClicked);
			}
			return li;
		}

		public override void OnViewRecycled(Java.Lang.Object o)
		{
			onRecycledAction?.Invoke((ListItemHolder)o);
		}

		public override int GetItemViewType(int position)
		{
			if (listItems[position].IsHeader)
			{
				return (int)ListItemType.Header;
			}
			return (int)ListItemType.Item;
		}

		public override int ItemCount => listItems.Count;


	}
}
