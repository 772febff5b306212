/*
 * Wraps an Android bitmap for IUpdate; Update copies the newer bitmap reference in and returns
 * this same instance.
 */
using Chat.Core.Interfaces;
using Android.Graphics;

namespace Chat.Droid
{
    public class BitmapUpdate : IUpdate<BitmapUpdate>
    {
        public Bitmap Bitmap { get; set; }

        public BitmapUpdate(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public BitmapUpdate Update(BitmapUpdate newData)
        {
            Bitmap = newData.Bitmap;
            return this;
        }
    }
}
