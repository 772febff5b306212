/*
 * Keeps a list of gallery images and videos and builds 100-pixel square thumbnails for them on a
 * background task. Callers add entries, optionally sort them with OrderData, then fetch entries or
 * thumbnails by index, where an out-of-range index gives null. Images are downsampled while
 * decoding, and videos give one frame. Both pass through AsTile, and video tiles also go through
 * AddVideoPlay.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Database;
using Android.Graphics;
using Android.Media;
using Android.Net;
using Android.Provider;
using CalraRen.Chat.Model;
using SkiaSharp.Views.Android;
using System.Linq;
using System;
using System.IO;
using Debug = System.Diagnostics.Debug;


namespace chat.Droid.Framework
{
    /// <summary>
    /// IsImage is fixed at construction while the other fields stay settable; Date is kept as text
    /// and must hold a whole number for OrderData to parse.
    /// </summary>
    public class AndroidMediaData
    {
	    public string Path { get; set; }
	    public bool IsImage { get; }
	    public string MimeType { get; set; }
	    public string Date { get; set; }
	    public string Id { get; set; }


	    public AndroidMediaData(string id, string path, string date, bool isImage)
	    {
		    Id = id;
		    Path = path;
		    Date = date;
		    IsImage = isImage;
	    }
    }

    public class GalleryImageDataSource : IDisposable
    {
	    const int SampleWidth = 100;
	    List<AndroidMediaData> data = new List<AndroidMediaData>();
	    public IList<AndroidMediaData> Data {get { return data; } }

	    public void AddImage(string id, string path, string mimeType, string dateModified)
	    {
		    var media = new AndroidMediaData(id, path, dateModified, true)
		    {
			    MimeType = mimeType
		    };
		    // Inserting at the front means that, until OrderData runs, the most recently added
		    // entry is at index 0.
		    data.Insert(0, media);
	    }

	    public void AddVideo(string id, string path, string mimeType, string dateModified)
	    {
		    var media = new AndroidMediaData(id, path, dateModified, false)
		    {
			    MimeType = mimeType
		    };
		    data.Insert(0, media);
	    }

	    public void OrderData()
	    {
		    // Sorts newest first by the numeric date; a null or non-numeric Date makes long.Parse
		    // throw, leaving the list unsorted.
		    data = data.OrderByDescending(x => long.Parse(x.Date)).ToList();
	    }

        public int Count
        {
            get { return data.Count; }
        }

	    public AndroidMediaData GetMediaData(int index)
	    {
		    if (index >= 0 && index < data.Count)
		    {
			    return data[index];
		    }
		    return null;
	    }

        /// <summary>
        /// Center-crops to a 100×100 tile by scaling the shorter side to 100 and letting the
        /// overflow fall equally off both ends. For example, 200×100 gives aspect 2, (200 − 100) /
        /// 2 = 50, and a destination of −50..150 by 0..100, so 50 pixels are cut from each side.
        /// Near-square images under 110 pixels are returned unchanged. Otherwise the input bitmap
        /// is recycled, so callers must use only the returned one.
        /// </summary>
        static Bitmap AsTile(Bitmap bitmap)
        {
            var max = Math.Max(bitmap.Width, bitmap.Height);
            var aspectRatio = bitmap.Width / (float)bitmap.Height;

            if (aspectRatio >= 0.9f && aspectRatio <= 1.1 && max < 110)
                return bitmap;

            var newBitmap = Bitmap.CreateBitmap(SampleWidth, SampleWidth, Bitmap.Config.Argb8888);
            using (var canvas= new Canvas (newBitmap))
            {
                Rect srcRect = new Rect(0,0, bitmap.Width, bitmap.Height);
                Rect dstRect = new Rect();
                if (aspectRatio >= 1f)
			    {
				    var newWidth = (int)Math.Round(aspectRatio * 100f) - SampleWidth;  
					newWidth /= 2;
                    dstRect = new Rect(left: -newWidth, top: 0, right: SampleWidth + newWidth ,bottom: SampleWidth);
                }
			    else
			    {
				    var newWidth = (int)Math.Round(100f / aspectRatio) - SampleWidth;
				    newWidth /= 2;
                    dstRect = new Rect(left: 0, top: -newWidth, right: SampleWidth, bottom: SampleWidth + newWidth);
			    }
			    canvas.DrawBitmap(bitmap, srcRect, dstRect, null);
            }
		    bitmap.Recycle();
		    bitmap.Dispose();
		    bitmap = null;

            return newBitmap;
        }

        /// <summary>
        /// Returns null when the path has no extension or retrieval throws, and the retriever is
        /// released in every case. square, when given, asks for a frame scaled to square×square.
        /// </summary>
        public static Bitmap ExtractFrameFromVideo(string pathToVideoFile, int square = -1)
		{
			if (!System.IO.Path.HasExtension(pathToVideoFile))
			{
				return null;
			}
			var metadataRetriever = new MediaMetadataRetriever();
			try
			{
				metadataRetriever.SetDataSource(pathToVideoFile);
				var videoLengthString = metadataRetriever.ExtractMetadata(MetadataKey.Duration);
				// This value is in milliseconds, like the duration metadata, and starts at 2 s; a
				// clip shorter than that uses its midpoint instead, so 1200 ms gives 600. The
				// ×1000 below converts it to the microseconds the retriever expects.
				long microseconds = 2000;
				long videoLengthInMs;
				if (long.TryParse(videoLengthString, out videoLengthInMs) && videoLengthInMs < microseconds)
					microseconds = videoLengthInMs/2;

				var result = square != -1
					? metadataRetriever.GetScaledFrameAtTime(microseconds*1000, Option.ClosestSync, square, square)
					: metadataRetriever.GetFrameAtTime(microseconds*1000, Option.ClosestSync);
				return result;
			}
			catch (System.Exception)
			{
			}
			finally
			{
				metadataRetriever.Release();
			}
			return null;
		}
        /// <summary>
        /// Runs on the thread pool and resolves to null for a bad index or a failed decode or
        /// extraction.
        /// </summary>
        public Task<Bitmap> GetThumbnail(int index)
        {
            return Task.Run(() =>
            {
				var media = GetMediaData(index);
                if (media != null)
                {
                    if (media.IsImage)
                    {
                        {
	                        var bitmap = DecodeSampledBitmapFromResource(media.Path);
	                        if (bitmap != null)
	                        {
		                        bitmap = AsTile(bitmap);			
		                        return bitmap;
	                        }
                        }
                    }
                    else
                    {
	                    {
		                    var bitmap = ExtractFrameFromVideo(media.Path);
		                    if (bitmap != null)
		                    {
		                        bitmap = AsTile(bitmap);			
			                    var imageSK = bitmap.ToSKBitmap();
			                    // The Android bitmap is recycled after conversion; the returned
			                    // Bitmap comes from the SkiaSharp image after AddVideoPlay.
			                    bitmap.Recycle();
			                    imageSK = imageSK.AddVideoPlay();
			                    bitmap = imageSK.ToBitmap();
			                    return bitmap;
		                    }
	                    }
                    }
                }

                return null;
            });
        }

        public void Clear()
        {
            data.Clear();
        }

        /// <summary>
        /// The first decode only reads the dimensions. The sample size is then the integer quotient
        /// of the long side by 100, so a 4000×3000 file asks for 40. The second pass decodes with
        /// these options through ExifRotation.ExifRotateBitmap.
        /// </summary>
        public static Bitmap DecodeSampledBitmapFromResource(string path)
        {
	        var options = new BitmapFactory.Options
	        {
		        InJustDecodeBounds = true
	        };

	        BitmapFactory.DecodeFile(path, options);

	        var srcMaxLen = Math.Max(options.OutWidth, options.OutHeight);
	        if (srcMaxLen > SampleWidth)
			        options.InSampleSize = srcMaxLen/SampleWidth;

	        // Decode bitmap with inSampleSize set
	        options.InJustDecodeBounds = false;
	        var bitmap = ExifRotation.ExifRotateBitmap(path, options);
	        return bitmap;
        }

        /// <summary>
        /// Only empties the list and releases no bitmaps.
        /// </summary>
        public void Dispose()
        {
            data.Clear();
        }
    }
}
