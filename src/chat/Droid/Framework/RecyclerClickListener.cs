/*
 * Detects taps or long presses on RecyclerView rows by feeding intercepted touch events to a
 * GestureDetector. Each constructor picks one mode: the click constructor sets mListener, and the
 * long-press constructor sets mLongHoldGestureListener. Every intercepted event records the row
 * under the finger and the RecyclerView, and the long-press callback reads them later.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Views;


using CalraRen.Chat;
using CalraRen.Chat.Logging;

namespace chat.Droid.Framework
{
	internal class RecyclerClickListener : Java.Lang.Object, RecyclerView.IOnItemTouchListener
	{
		private static readonly Logger Log = new Logger(typeof(RecyclerClickListener));

		private readonly IOnViewItemClickListener mListener;
		private readonly GestureDetector mGestureDetector;
		private readonly LongHoldGestureListener mLongHoldGestureListener;
		/// <summary>
		/// Overwritten by every intercepted event; these are the row and list that the long-press
		/// callback reports.
		/// </summary>
		public RecyclerView RefRecyclerView;
		public View ChildView;

		public static readonly TimeSpan AnimationClickDelay = TimeSpan.FromMilliseconds(150);

		private class SimpleGestureListener : GestureDetector.SimpleOnGestureListener
		{
			/// <summary>
			/// Returning true makes the detector report the tap-up, and OnInterceptTouchEvent takes
			/// that report as a click.
			/// </summary>
			public override bool OnSingleTapUp(MotionEvent e)
			{
				return true;
			}
		}

		private class LongHoldGestureListener : GestureDetector.SimpleOnGestureListener
		{
			private readonly IOnViewItemLongClickListener mItemLongClickListener;
			private readonly RecyclerClickListener recyclerClickListener;

			public LongHoldGestureListener(IOnViewItemLongClickListener itemLongClickListener, RecyclerClickListener recyclerClickListener)
			{
				mItemLongClickListener = itemLongClickListener;
				this.recyclerClickListener = recyclerClickListener;
			}

			/// <summary>
			/// Returning false here and for tap-up keeps the detector from reporting these events
			/// as handled. Interception therefore stays off, and the row keeps its own touch
			/// handling.
			/// </summary>
			public override bool OnDown(MotionEvent e)
			{
				return false;
			}

			public override bool OnSingleTapUp(MotionEvent e)
			{
				return false;
			}

			/// <summary>
			/// Fires from the detector's timer after the hold. It uses the row stored by the latest
			/// intercepted event and looks up its position only at that moment.
			/// </summary>
			public override void OnLongPress(MotionEvent e)
			{
				Log.Debug($"Long press: y:{e.GetY()}, x:{e.GetX()}");
				mItemLongClickListener.OnLongItemClick(recyclerClickListener.ChildView, recyclerClickListener.RefRecyclerView.GetChildAdapterPosition(recyclerClickListener.ChildView), e);
				base.OnLongPress(e);
			}
		}

		public interface IOnViewItemClickListener
		{
			void OnItemClick(View view, int position);
		}

		public interface IOnViewItemLongClickListener
		{
			void OnLongItemClick(View view, int position, MotionEvent e);
		}

		public RecyclerClickListener(Context context, IOnViewItemClickListener itemClickListener)
		{
			mListener = itemClickListener;
			mGestureDetector = new GestureDetector(context, new SimpleGestureListener());
		}

		public RecyclerClickListener(Context context, IOnViewItemLongClickListener itemLongClickListener)
		{
			mLongHoldGestureListener = new LongHoldGestureListener(itemLongClickListener, this);
			mGestureDetector = new GestureDetector(context, mLongHoldGestureListener);
		}

		public bool OnInterceptTouchEvent(RecyclerView recyclerView, MotionEvent @event)
		{
			ChildView = recyclerView.FindChildViewUnder(@event.GetX(), @event.GetY());
			RefRecyclerView = recyclerView;

			// In click mode the detector is fed only when a row is under the touch. A true result
			// means a single tap-up ended over that row.
			if (ChildView != null && mListener != null && mGestureDetector.OnTouchEvent(@event))
			{
				NotifyItemClick(ChildView, recyclerView.GetChildAdapterPosition(ChildView));
			}

			// In long-press mode every event goes to the detector, even with no row under it.
			// Click mode always returns false, so the touch is never taken from the row.
			return mLongHoldGestureListener != null && mGestureDetector.OnTouchEvent(@event);
		}

		/// <summary>
		/// The position is taken before the delay, so it reflects the row at tap time.
		/// </summary>
		private async void NotifyItemClick(View view, int position)
		{
			await Task.Delay(AnimationClickDelay);
			mListener.OnItemClick(view, position);
		}

		public void OnRequestDisallowInterceptTouchEvent(bool disallow)
		{
		}

		public void OnTouchEvent(RecyclerView recyclerView, MotionEvent @event)
		{
		}
	}
}
