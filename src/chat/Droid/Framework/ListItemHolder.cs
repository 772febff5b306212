/*
 * Wraps a row view so its clicks and long clicks reach the adapter's observers as the row's
 * adapter position. The subscriptions are disposed together with the holder.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.OS;
using Android.Support.V7.Util;
using Android.Support.V7.Widget;
using Android.Views;
using chat.Droid.App.Common;
using CalraRen.Chat.UI;
using CalraRen.Chat.Utils;

namespace chat.Droid.Framework
{
	public class ListItemHolder : RecyclerView.ViewHolder
	{
		private IDisposable clicks;
		private IDisposable longClicks;
		public ListItemHolder(View itemView)
			: base(itemView)
		{}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				clicks?.Dispose();
				longClicks?.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The position is read when the click happens, so a row that has moved since binding
		/// reports its current place.
		/// </summary>
		public void SubscribeTo(IObserver<int> whenClicked)
		{
			clicks = ItemView.WhenClicked()
				.Select(x => AdapterPosition)
				.Subscribe(whenClicked);
		}

		public void SubscribeToLongClick(IObserver<int> whenLongClicked)
		{
			longClicks = ItemView.WhenLongClicked()
				.Select(x => AdapterPosition)
				.Subscribe(whenLongClicked);
		}
	}
}
