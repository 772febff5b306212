// The app's DiffUtil callback for its list adapters (missing from the first commit; written from its callers).
using System;
using System.Collections.Generic;
using Android.Support.V7.Util;

namespace chat.Droid.App.Common
{
    /// <summary>
    /// Compares an old and a new snapshot of a list for DiffUtil. Items are matched by Equals (the
    /// same conversation or contact), and each one set again is bound again, as what its row shows
    /// may have changed; a null list (before the first load) counts as empty.
    /// </summary>
    public class DiffUtilCallback<T> : DiffUtil.Callback
    {
        private readonly IList<T> oldItems;
        private readonly IList<T> newItems;

        public DiffUtilCallback(IList<T> oldItems, IList<T> newItems)
        {
            this.oldItems = oldItems ?? Array.Empty<T>();
            this.newItems = newItems ?? Array.Empty<T>();
        }

        public override int OldListSize => oldItems.Count;

        public override int NewListSize => newItems.Count;

        public override bool AreItemsTheSame(int oldItemPosition, int newItemPosition)
        {
            return EqualityComparer<T>.Default.Equals(oldItems[oldItemPosition], newItems[newItemPosition]);
        }

        public override bool AreContentsTheSame(int oldItemPosition, int newItemPosition)
        {
            return false;
        }
    }
}
