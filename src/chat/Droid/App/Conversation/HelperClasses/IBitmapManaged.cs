/*
 * Contract for an object that holds a Bitmap, with RetainBm and RecycleStack operations.
 */
using Android.Graphics;
using chat.Droid.Framework;

namespace chat.Droid.App.Conversation.HelperClasses
{
    public interface IBitmapManaged
    {
        Bitmap Bm { get; }
        void RecycleStack();

        IBitmapManaged RetainBm();
    }
}
