using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Provider;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Droid.Platform;
using Cirrious.CrossCore.Droid.Views;
using Cirrious.MvvmCross.Plugins.File;
using Cirrious.MvvmCross.Plugins.PictureChooser;

namespace Chat.Droid
{
	/// <summary>
	/// The picture chooser Setup registers for both interfaces.
	/// </summary>
	public interface IMvxPictureChooserTaskImproved : IMvxPictureChooserTask
	{
	}

	/// <summary>
	/// Picks a picture from the gallery, or takes one with the camera and lets the user confirm it
	/// (ImagePickConfirmation), then hands it on as a JPEG no larger than asked. One use per
	/// instance, as Setup registers it by type.
	/// </summary>
	public class MvxImagePickerTaskImproved : MvxAndroidTask, IMvxPictureChooserTaskImproved
	{
		const int PickRequestCode = 0x7A01;
		const int CaptureRequestCode = 0x7A02;
		const int ConfirmRequestCode = 0x7A03;

		int _maxPixelDimension;
		int _percentQuality;
		Action<Stream> _pictureAvailable;
		Action _assumeCancelled;
		string _capturePath;

		public void ChoosePictureFromLibrary(int maxPixelDimension, int percentQuality, Action<Stream> pictureAvailable, Action assumeCancelled)
		{
			Keep(maxPixelDimension, percentQuality, pictureAvailable, assumeCancelled);
			var intent = new Intent(Intent.ActionGetContent);
			intent.SetType("image/*");
			StartActivityForResult(PickRequestCode, intent);
		}

		public void TakePicture(int maxPixelDimension, int percentQuality, Action<Stream> pictureAvailable, Action assumeCancelled)
		{
			Keep(maxPixelDimension, percentQuality, pictureAvailable, assumeCancelled);
			var fileStore = Mvx.Resolve<IMvxFileStore>();
			fileStore.EnsureFolderExists("Pictures");
			_capturePath = fileStore.PathCombine("Pictures", Guid.NewGuid().ToString("N") + ".jpg");
			var intent = new Intent(MediaStore.ActionImageCapture);
			intent.PutExtra(MediaStore.ExtraOutput, Android.Net.Uri.FromFile(new Java.IO.File(fileStore.NativePath(_capturePath))));
			StartActivityForResult(CaptureRequestCode, intent);
		}

		void Keep(int maxPixelDimension, int percentQuality, Action<Stream> pictureAvailable, Action assumeCancelled)
		{
			_maxPixelDimension = maxPixelDimension;
			_percentQuality = percentQuality;
			_pictureAvailable = pictureAvailable;
			_assumeCancelled = assumeCancelled;
		}

		protected override bool ProcessMvxIntentResult(MvxIntentResultEventArgs result)
		{
			if (result.RequestCode != PickRequestCode && result.RequestCode != CaptureRequestCode && result.RequestCode != ConfirmRequestCode)
				return false;

			if (result.ResultCode != Result.Ok)
			{
				_assumeCancelled?.Invoke();
				return true;
			}

			switch (result.RequestCode)
			{
				case PickRequestCode:
					using (var picked = Application.Context.ContentResolver.OpenInputStream(result.Data.Data))
						Deliver(BitmapFactory.DecodeStream(picked));
					break;

				case CaptureRequestCode:
					// The camera wrote the file; the user sees it before it is used.
					var confirm = new Intent(Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity, typeof(ImagePickConfirmation));
					confirm.PutExtra("ImagePath", _capturePath);
					StartActivityForResult(ConfirmRequestCode, confirm);
					break;

				case ConfirmRequestCode:
					var fileStore = Mvx.Resolve<IMvxFileStore>();
					Deliver(BitmapFactory.DecodeFile(fileStore.NativePath(_capturePath)));
					fileStore.DeleteFile(_capturePath);
					break;
			}
			return true;
		}

		/// <summary>
		/// The longer side is scaled down to the largest dimension asked for; a smaller picture keeps
		/// its size.
		/// </summary>
		void Deliver(Bitmap bitmap)
		{
			if (bitmap == null)
			{
				_assumeCancelled?.Invoke();
				return;
			}

			var scale = Math.Min(1f, (float)_maxPixelDimension / Math.Max(bitmap.Width, bitmap.Height));
			if (scale < 1f)
				bitmap = Bitmap.CreateScaledBitmap(bitmap, (int)(bitmap.Width * scale), (int)(bitmap.Height * scale), true);

			var stream = new MemoryStream();
			bitmap.Compress(Bitmap.CompressFormat.Jpeg, _percentQuality, stream);
			stream.Position = 0;
			_pictureAvailable(stream);
		}
	}
}
