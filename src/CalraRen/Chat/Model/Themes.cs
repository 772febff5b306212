using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace CalraRen.Chat.Model
{
    /// <summary>
    /// A colour as red, green, blue and alpha bytes.
    /// </summary>
    public class ThemeColor : IEquatable<ThemeColor>
    {
        public ThemeColor(int r, int g, int b, int a)
        {
            R = (byte) r;
            G = (byte) g;
            B = (byte) b;
            A = (byte) a;
        }

        /// <summary>
        /// From "RRGGBB" or "AARRGGBB", with or without a leading '#'; six digits are opaque.
        /// </summary>
        public ThemeColor(string hex)
        {
            var text = (hex ?? "").TrimStart('#');
            if (text.Length != 6 && text.Length != 8)
            {
                throw new FormatException($"Not a colour: {hex}");
            }
            var value = uint.Parse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            A = text.Length == 8 ? (byte) (value >> 24) : (byte) 255;
            R = (byte) (value >> 16);
            G = (byte) (value >> 8);
            B = (byte) value;
        }

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        public byte A { get; }

        public bool Equals(ThemeColor other) => other != null && R == other.R && G == other.G && B == other.B && A == other.A;
        public override bool Equals(object obj) => obj is ThemeColor other && Equals(other);
        public override int GetHashCode() => (A << 24) | (R << 16) | (G << 8) | B;
        public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
    }

    public static class ThemeColorExtensions
    {
        private static readonly ThemeColor Full = new ThemeColor(76, 175, 80, 255);
        private static readonly ThemeColor Half = new ThemeColor(255, 193, 7, 255);
        private static readonly ThemeColor Empty = new ThemeColor(211, 3, 35, 255);

        /// <summary>
        /// The colour of a progress bar that is this fraction full: green at 1, amber at 0.5, red
        /// at 0, blended in between.
        /// </summary>
        public static ThemeColor ProgressColor(this float fraction)
        {
            var f = Math.Max(0f, Math.Min(1f, float.IsNaN(fraction) ? 0f : fraction));
            return f >= 0.5f ? Blend(Half, Full, (f - 0.5f) * 2) : Blend(Empty, Half, f * 2);
        }

        private static ThemeColor Blend(ThemeColor from, ThemeColor to, float t)
        {
            int Mix(byte a, byte b) => (int) Math.Round(a + (b - a) * t);
            return new ThemeColor(Mix(from.R, to.R), Mix(from.G, to.G), Mix(from.B, to.B), Mix(from.A, to.A));
        }
    }

    /// <summary>
    /// A theme's background pictures as local files; available when the portrait and landscape
    /// files are there.
    /// </summary>
    public class ThemeBackgroundImage
    {
        public ThemeBackgroundImage(string portrait, string landscape, string thumbnail)
        {
            Portrait = portrait;
            Landscape = landscape;
            Thumbnail = thumbnail;
        }

        public string Portrait { get; }
        public string Landscape { get; }
        public string Thumbnail { get; }

        public bool IsAvailable => !string.IsNullOrEmpty(Portrait) && File.Exists(Portrait)
                                   && !string.IsNullOrEmpty(Landscape) && File.Exists(Landscape);
    }

    public interface ITheme
    {
        string Name { get; }
        ThemeColor TextColor { get; }
        ThemeColor ActionBackgroundColor { get; }
        ThemeColor ActionForegroundColor { get; }
        ThemeColor NavigationBackgroundColor { get; }
        ThemeColor NavigationForegroundColor { get; }
        ThemeColor MenuForegroundColor { get; }
        ThemeColor ComplimentaryColor { get; }
        ThemeBackgroundImage BackgroundImage { get; }
    }

    public abstract class BaseTheme : ITheme
    {
        public string Name { get; set; }
        public ThemeColor TextColor { get; set; }
        public ThemeColor ActionBackgroundColor { get; set; }
        public ThemeColor ActionForegroundColor { get; set; }
        public ThemeColor NavigationBackgroundColor { get; set; }
        public ThemeColor NavigationForegroundColor { get; set; }
        public ThemeColor MenuForegroundColor { get; set; }
        public ThemeColor ComplimentaryColor { get; set; }
        public virtual ThemeBackgroundImage BackgroundImage { get; set; } = new ThemeBackgroundImage(null, null, null);
    }

    /// <summary>
    /// A theme whose background is a gradient of its colours, top-left to bottom-right.
    /// </summary>
    public class GradientTheme : BaseTheme
    {
        public IEnumerable<ThemeColor> GradientColors { get; set; } = new ThemeColor[0];
    }

    /// <summary>
    /// A theme whose background is a picture, kept as files once fetched.
    /// </summary>
    public class ImageTheme : BaseTheme
    {
    }
}
