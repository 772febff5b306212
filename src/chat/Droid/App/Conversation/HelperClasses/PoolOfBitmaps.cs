/*
 * Pools bitmaps of one fixed size and config so they can be reused instead of allocated each time.
 * A lease takes a pooled bitmap or creates one and counts its references. When the count reaches
 * zero, the bitmap goes back on the stack, or is recycled if RecycleUnusedBitmaps has emptied the
 * pool. The stack itself is the lock for every access.
 */
using System.Collections.Generic;
using Android.Graphics;
using CalraRen.Chat;

namespace chat.Droid.App.Conversation.HelperClasses
{
    public class PoolOfBitmaps
    {
        internal readonly Stack<Bitmap> bitmapStack = new Stack<Bitmap>();
        internal readonly int bmWidth;
        internal readonly int bmHeight;
        internal readonly Bitmap.Config bmConfig;
        internal bool bmStackRecycled;

        public PoolOfBitmaps(int width, int height, Bitmap.Config bmConfig)
        {
            bmWidth = width;
            bmHeight = height;
            this.bmConfig = bmConfig;
        }

        /// <summary>
        /// The recycled flag is set first, so any lease released later recycles its bitmap instead
        /// of pushing it back. Leases taken after this call still create new bitmaps.
        /// </summary>
        public void RecycleUnusedBitmaps()
        {
            lock (bitmapStack)
            {
                bmStackRecycled = true;
                foreach (Bitmap bmManaged in bitmapStack)
                {
                    bmManaged.Recycle();
                    bmManaged.Dispose();
                }

                bitmapStack.Clear();
            }
        }

        /// <summary>
        /// Every read creates a new lease holding one reference.
        /// </summary>
        public IBitmapManaged GetLeasedBitmap => new BorrowedBitmap(this);

        class BorrowedBitmap : IBitmapManaged
        {
            private readonly Bitmap bm;

            private PoolOfBitmaps bmPool;
            public Bitmap Bm => bm;
            /// <summary>
            /// Starts at 1 for the lease's creator; RetainBm adds one per extra holder, and
            /// RecycleStack removes one.
            /// </summary>
            private int refCounter = 1;

            public BorrowedBitmap(PoolOfBitmaps bmPool)
            {
                this.bmPool = bmPool;
                lock (bmPool.bitmapStack)
                {
                    bm = bmPool.bitmapStack.Count == 0 ? Bitmap.CreateBitmap(bmPool.bmWidth, bmPool.bmHeight, bmPool.bmConfig) : bmPool.bitmapStack.Pop();
                }
            }

            public void RecycleStack()
            {
                // The decrement runs on a thread-pool task, so the bitmap is released some time
                // after this call returns. Only the call that brings the count to zero releases
                // it.
                System.Threading.Tasks.Task.Run(() =>
                {
                    if (System.Threading.Interlocked.Decrement(ref refCounter) == 0)
                    {
                        lock (bmPool.bitmapStack)
                        {
                            if (bmPool.bmStackRecycled)
                            {
                                bm.Recycle();
                                bm.Dispose();
                            }
                            else
                                bmPool.bitmapStack.Push(bm);
                        }
                    }
                });
            }

            public IBitmapManaged RetainBm()
            {
                System.Threading.Interlocked.Increment(ref refCounter);
                return this;
            }
        }
    }
}
