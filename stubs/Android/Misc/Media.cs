// Part of the Android host stand-in: EXIF orientation from JPEG files, the media retriever (an MP4's header), fingerprint (no sensor) and small namespaces the app imports.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.Media
{
    public enum Orientation
    {
        Undefined = 0,
        Normal = 1,
        FlipHorizontal = 2,
        Rotate180 = 3,
        FlipVertical = 4,
        Transpose = 5,
        Rotate90 = 6,
        Transverse = 7,
        Rotate270 = 8,
    }

    public enum MetadataKey
    {
        Duration = 9,
        VideoWidth = 18,
        VideoHeight = 19,
        VideoRotation = 24,
        Mimetype = 12,
    }

    public enum Option
    {
        PreviousSync = 0,
        NextSync = 1,
        ClosestSync = 2,
        Closest = 3,
    }

    /// <summary>Reads the orientation tag of a JPEG's EXIF block (the only tag the app reads).</summary>
    public class ExifInterface : Java.Lang.Object
    {
        public const string TagOrientation = "Orientation";
        public const int OrientationNormal = 1;
        public const int OrientationRotate90 = 6;
        public const int OrientationRotate180 = 3;
        public const int OrientationRotate270 = 8;

        private readonly int? orientation;

        public ExifInterface(string filename)
        {
            using (var s = File.OpenRead(filename))
            {
                orientation = ExifReader.ReadOrientation(s);
            }
        }

        public ExifInterface(System.IO.Stream inputStream)
        {
            orientation = ExifReader.ReadOrientation(inputStream);
        }

        /// <summary>
        /// Any tag other than orientation gives the default here, and GetAttribute gives null for
        /// it, where Android's ExifInterface reads that tag from the file.
        /// </summary>
        public int GetAttributeInt(string tag, int defaultValue) => tag == TagOrientation && orientation.HasValue ? orientation.Value : defaultValue;

        public string GetAttribute(string tag) => tag == TagOrientation && orientation.HasValue ? orientation.Value.ToString() : null;
    }

    internal static class ExifReader
    {
        /// <summary>Finds APP1 "Exif", then tag 0x0112 in IFD0; null when the file has none.</summary>
        public static int? ReadOrientation(System.IO.Stream stream)
        {
            var r = new BinaryReader(stream);
            try
            {
                if (r.ReadByte() != 0xFF || r.ReadByte() != 0xD8)
                {
                    return null;
                }
                while (true)
                {
                    if (r.ReadByte() != 0xFF)
                    {
                        return null;
                    }
                    var marker = r.ReadByte();
                    var length = (r.ReadByte() << 8) | r.ReadByte();
                    if (marker == 0xDA || marker == 0xD9)
                    {
                        return null;
                    }
                    var segment = r.ReadBytes(length - 2);
                    if (marker == 0xE1 && segment.Length > 14 && segment[0] == 'E' && segment[1] == 'x' && segment[2] == 'i' && segment[3] == 'f')
                    {
                        return FromTiff(segment, 6);
                    }
                }
            }
            catch (EndOfStreamException)
            {
                return null;
            }
        }

        private static int? FromTiff(byte[] d, int start)
        {
            var little = d[start] == 'I';
            int U16(int o) => little ? d[o] | (d[o + 1] << 8) : (d[o] << 8) | d[o + 1];
            int U32(int o) => little ? d[o] | (d[o + 1] << 8) | (d[o + 2] << 16) | (d[o + 3] << 24) : (d[o] << 24) | (d[o + 1] << 16) | (d[o + 2] << 8) | d[o + 3];
            var ifd = start + U32(start + 4);
            if (ifd + 2 > d.Length)
            {
                return null;
            }
            var count = U16(ifd);
            for (var i = 0; i < count; i++)
            {
                var e = ifd + 2 + i * 12;
                if (e + 12 > d.Length)
                {
                    return null;
                }
                if (U16(e) == 0x0112)
                {
                    return U16(e + 8);
                }
            }
            return null;
        }
    }

    /// <summary>
    /// No decoder runs here: a video's header tells its length and picture size (an MP4's moov: mvhd, the video trak's
    /// tkhd), and a frame is a black picture of that size. A file that is no MP4 fails as a phone's retriever does.
    /// </summary>
    public class MediaMetadataRetriever : Java.Lang.Object
    {
        private long durationMs;
        private int width, height;

        public void SetDataSource(string path)
        {
            if (!File.Exists(path))
            {
                throw new Java.Lang.IllegalArgumentException("No such file: " + path);
            }
            using (var s = File.OpenRead(path))
            {
                if (!Mp4Header.Read(new BinaryReader(s), out durationMs, out width, out height))
                {
                    throw new Java.Lang.RuntimeException("setDataSource failed: status = 0x80000000");
                }
            }
        }

        public void SetDataSource(Context context, Android.Net.Uri uri) => SetDataSource(AndroidHost.Current.ContentResolver.LocalPath(uri));

        /// <summary>
        /// Only the duration is answered; width, height, rotation and MIME type give null here,
        /// unlike Android, which reports them for a video file.
        /// </summary>
        public string ExtractMetadata(MetadataKey keyCode) => keyCode == MetadataKey.Duration ? durationMs.ToString() : null;

        /// <summary>Null when the file has no video track, as on a phone.</summary>
        public Android.Graphics.Bitmap GetFrameAtTime(long timeUs, Option option) => Frame(width, height);

        /// <summary>The frame scaled to fit dstWidth x dstHeight, keeping its aspect ratio.</summary>
        public Android.Graphics.Bitmap GetScaledFrameAtTime(long timeUs, Option option, int dstWidth, int dstHeight)
        {
            // timeUs and option are ignored, so every call gives the same black frame, only sized:
            // a 1920x1080 video asked for 480x480 scales by min(0.25, 0.444) = 0.25 to 480x270.
            var scale = width == 0 ? 0 : Math.Min((double)dstWidth / width, (double)dstHeight / height);
            return Frame((int)Math.Max(1, Math.Round(width * scale)), (int)Math.Max(1, Math.Round(height * scale)));
        }

        private Android.Graphics.Bitmap Frame(int w, int h)
        {
            if (width == 0)
            {
                return null;
            }
            var frame = Android.Graphics.Bitmap.CreateBitmap(w, h, Android.Graphics.Bitmap.Config.Argb8888);
            frame.EraseColor(Android.Graphics.Color.Black);
            return frame;
        }

        public void Release() => width = height = 0;
    }

    /// <summary>Walks an ISO media file's boxes (MP4, 3GP, MOV): the movie's duration and the video track's size.</summary>
    internal static class Mp4Header
    {
        public static bool Read(BinaryReader r, out long durationMs, out int width, out int height)
        {
            durationMs = 0;
            width = height = 0;
            try
            {
                var moov = Boxes(r, 0, r.BaseStream.Length).FirstOrDefault(b => b.type == "moov");
                var mvhd = Boxes(r, moov.start, moov.end).FirstOrDefault(b => b.type == "mvhd");
                if (mvhd.type == null)
                {
                    return false;
                }
                r.BaseStream.Position = mvhd.start;
                var v1 = r.ReadByte() == 1;
                r.BaseStream.Position = mvhd.start + (v1 ? 20 : 12);
                var timescale = Be(r, 4);
                var duration = Be(r, v1 ? 8 : 4);
                if (timescale == 0)
                {
                    return false;
                }
                durationMs = duration * 1000 / timescale;
                foreach (var trak in Boxes(r, moov.start, moov.end).Where(b => b.type == "trak").ToList())
                {
                    var boxes = Boxes(r, trak.start, trak.end).ToList();
                    var mdia = boxes.FirstOrDefault(b => b.type == "mdia");
                    var hdlr = Boxes(r, mdia.start, mdia.end).FirstOrDefault(b => b.type == "hdlr");
                    var tkhd = boxes.FirstOrDefault(b => b.type == "tkhd");
                    r.BaseStream.Position = hdlr.start + 8;
                    if (hdlr.type != null && tkhd.end - tkhd.start >= 84 && Encoding.ASCII.GetString(r.ReadBytes(4)) == "vide")
                    {
                        r.BaseStream.Position = tkhd.end - 8;
                        width = (int)(Be(r, 4) >> 16);
                        height = (int)(Be(r, 4) >> 16);
                        break;
                    }
                }
                return true;
            }
            catch (EndOfStreamException)
            {
                return false;
            }
        }

        /// <summary>The boxes between start and end: type and body; a size of 1 is followed by a 64-bit one, 0 runs to the end.</summary>
        private static IEnumerable<(string type, long start, long end)> Boxes(BinaryReader r, long start, long end)
        {
            for (var at = start; at + 8 <= end;)
            {
                r.BaseStream.Position = at;
                var size = Be(r, 4);
                var type = Encoding.ASCII.GetString(r.ReadBytes(4));
                var body = at + 8;
                if (size == 1)
                {
                    size = Be(r, 8);
                    body += 8;
                }
                size = size == 0 ? end - at : size;
                if (size < body - at || size > end - at)
                {
                    yield break;
                }
                yield return (type, body, at + size);
                at += size;
            }
        }

        private static long Be(BinaryReader r, int bytes)
        {
            var b = r.ReadBytes(bytes);
            if (b.Length < bytes)
            {
                throw new EndOfStreamException();
            }
            return b.Aggregate(0L, (v, x) => (v << 8) | x);
        }
    }
}

namespace Android.Support.Media
{
    public class ExifInterface : Java.Lang.Object
    {
        public const string TagOrientation = "Orientation";
        public const int OrientationUndefined = 0;
        public const int OrientationNormal = 1;
        public const int OrientationRotate90 = 6;
        public const int OrientationRotate180 = 3;
        public const int OrientationRotate270 = 8;

        private readonly int? orientation;

        public ExifInterface(string filename)
        {
            using (var s = File.OpenRead(filename))
            {
                orientation = Android.Media.ExifReader.ReadOrientation(s);
            }
        }

        public ExifInterface(System.IO.Stream inputStream)
        {
            orientation = Android.Media.ExifReader.ReadOrientation(inputStream);
        }

        /// <summary>
        /// Reads as Android.Media.ExifInterface does in this stub: orientation only, any other tag
        /// gives the default.
        /// </summary>
        public int GetAttributeInt(string tag, int defaultValue) => tag == TagOrientation && orientation.HasValue ? orientation.Value : defaultValue;

        public string GetAttribute(string tag) => tag == TagOrientation && orientation.HasValue ? orientation.Value.ToString() : null;
    }
}

namespace Android.Support.V4.Hardware.Fingerprint
{
    /// <summary>The phone's fingerprint sensor (AndroidHost.Fingerprint): a finger is enrolled when the device starts with --fingerprint.</summary>
    public sealed class FingerprintManagerCompat : Java.Lang.Object
    {
        public const int FingerprintErrorHwUnavailable = 1;

        private FingerprintManagerCompat()
        {
        }

        public static FingerprintManagerCompat From(Context context) => new FingerprintManagerCompat();

        private static Android.App.FingerprintSensor Sensor => Android.App.AndroidHost.Current.Fingerprint;

        /// <summary>
        /// True only when a finger is enrolled, unlike Android, where a phone with a sensor but no
        /// enrolled fingerprints still reports its hardware as detected.
        /// </summary>
        public bool IsHardwareDetected => Sensor.Enrolled;

        public bool HasEnrolledFingerprints => Sensor.Enrolled;

        /// <summary>Listens for a finger until one matches or the signal is cancelled; a phone without a sensor reports the error.</summary>
        public void Authenticate(CryptoObject crypto, int flags, Android.Support.V4.OS.CancellationSignal cancel, AuthenticationCallback callback, Handler handler)
        {
            // The flags and handler arguments are ignored here; crypto is only handed back in the
            // result.
            if (!Sensor.Enrolled)
            {
                Looper.MainLooper?.Post(() => callback?.OnAuthenticationError(FingerprintErrorHwUnavailable, new Java.Lang.String("Fingerprint hardware not available.")));
                return;
            }
            Action<bool> onTouch = null;
            onTouch = matching =>
            {
                if (matching)
                {
                    Sensor.StopListening(onTouch);
                    callback?.OnAuthenticationSucceeded(new AuthenticationResult(crypto));
                }
                else
                {
                    callback?.OnAuthenticationFailed();
                }
            };
            Sensor.Listen(onTouch);
            if (cancel != null)
            {
                cancel.CancelEvent += (s, e) => Sensor.StopListening(onTouch);
            }
        }

        public abstract class AuthenticationCallback : Java.Lang.Object
        {
            public virtual void OnAuthenticationError(int errMsgId, Java.Lang.ICharSequence errString)
            {
            }

            public virtual void OnAuthenticationFailed()
            {
            }

            public virtual void OnAuthenticationHelp(int helpMsgId, Java.Lang.ICharSequence helpString)
            {
            }

            public virtual void OnAuthenticationSucceeded(AuthenticationResult result)
            {
            }
        }

        public sealed class AuthenticationResult : Java.Lang.Object
        {
            internal AuthenticationResult(CryptoObject crypto)
            {
                CryptoObject = crypto;
            }

            public CryptoObject CryptoObject { get; }
        }

        public sealed class CryptoObject : Java.Lang.Object
        {
            public CryptoObject(Javax.Crypto.Cipher cipher)
            {
                Cipher = cipher;
            }

            public Javax.Crypto.Cipher Cipher { get; }
        }
    }
}

namespace Android.Text.Format
{
    public static class Formatter
    {
        /// <summary>A size as a phone writes it (1000-based units, as Android 8+ does).</summary>
        public static string FormatFileSize(Context context, long sizeBytes)
        {
            string[] units = { "B", "kB", "MB", "GB", "TB" };
            double value = sizeBytes;
            var unit = 0;
            while (Math.Abs(value) >= 900 && unit < units.Length - 1)
            {
                value /= 1000;
                unit++;
            }
            return (unit == 0 ? value.ToString("0") : value.ToString(value < 100 ? "0.00" : "0")) + " " + units[unit];
        }
    }
}

namespace Android.Locations
{
    public class Location : Java.Lang.Object
    {
        public Location(string provider)
        {
            Provider = provider;
        }

        public string Provider { get; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}

namespace Android.OS.Storage
{
    public class StorageManager : Java.Lang.Object
    {
    }
}

namespace Android.Support.V7.Widget.Helper
{
    public class ItemTouchHelper : Java.Lang.Object
    {
    }
}

namespace Android.App
{
    public class ActivityOptions : Java.Lang.Object
    {
        public Bundle ToBundle() => new Bundle();

        public static ActivityOptions MakeBasic() => new ActivityOptions();
    }
}
