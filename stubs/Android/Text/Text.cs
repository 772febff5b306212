// Part of the Android host stand-in: Android.Text (spans kept as data, text watchers, input types, Html).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.Text
{
    [Flags]
    public enum SpanTypes
    {
        InclusiveExclusive = 17,
        InclusiveInclusive = 18,
        ExclusiveExclusive = 33,
        ExclusiveInclusive = 34,
        Paragraph = 51,
    }

    [Flags]
    public enum InputTypes
    {
        Null = 0,
        ClassText = 1,
        ClassNumber = 2,
        ClassPhone = 3,
        ClassDatetime = 4,
        TextVariationUri = 16,
        TextVariationEmailAddress = 32,
        TextVariationPersonName = 96,
        TextVariationPassword = 128,
        TextVariationVisiblePassword = 144,
        TextVariationWebPassword = 224,
        NumberVariationPassword = 16,
        TextFlagCapCharacters = 4096,
        TextFlagCapWords = 8192,
        TextFlagCapSentences = 16384,
        TextFlagAutoCorrect = 32768,
        TextFlagMultiLine = 131072,
        TextFlagNoSuggestions = 524288,
    }

    internal static class InputTypesParser
    {
        private static readonly Dictionary<string, InputTypes> Names = new Dictionary<string, InputTypes>
        {
            ["none"] = InputTypes.Null,
            ["text"] = InputTypes.ClassText,
            ["number"] = InputTypes.ClassNumber,
            ["phone"] = InputTypes.ClassPhone,
            ["datetime"] = InputTypes.ClassDatetime,
            ["textUri"] = InputTypes.ClassText | InputTypes.TextVariationUri,
            ["textEmailAddress"] = InputTypes.ClassText | InputTypes.TextVariationEmailAddress,
            ["textPersonName"] = InputTypes.ClassText | InputTypes.TextVariationPersonName,
            ["textPassword"] = InputTypes.ClassText | InputTypes.TextVariationPassword,
            ["textVisiblePassword"] = InputTypes.ClassText | InputTypes.TextVariationVisiblePassword,
            ["textWebPassword"] = InputTypes.ClassText | InputTypes.TextVariationWebPassword,
            ["numberPassword"] = InputTypes.ClassNumber | InputTypes.NumberVariationPassword,
            ["textCapCharacters"] = InputTypes.ClassText | InputTypes.TextFlagCapCharacters,
            ["textCapWords"] = InputTypes.ClassText | InputTypes.TextFlagCapWords,
            ["textCapSentences"] = InputTypes.ClassText | InputTypes.TextFlagCapSentences,
            ["textAutoCorrect"] = InputTypes.ClassText | InputTypes.TextFlagAutoCorrect,
            ["textMultiLine"] = InputTypes.ClassText | InputTypes.TextFlagMultiLine,
            ["textNoSuggestions"] = InputTypes.ClassText | InputTypes.TextFlagNoSuggestions,
        };

        public static InputTypes Parse(string value)
        {
            var result = InputTypes.Null;
            foreach (var part in value.Split('|'))
            {
                if (Names.TryGetValue(part.Trim(), out var t))
                {
                    result |= t;
                }
            }
            return result;
        }
    }

    public interface ISpanned : Java.Lang.ICharSequence
    {
        Java.Lang.Object[] GetSpans(int start, int end, Java.Lang.Class type);
        int GetSpanStart(Java.Lang.Object tag);
        int GetSpanEnd(Java.Lang.Object tag);
    }

    public interface ISpannable : ISpanned
    {
        void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags);
        void RemoveSpan(Java.Lang.Object what);
    }

    public interface IEditable : ISpannable
    {
        IEditable Append(string text);
        IEditable Replace(int st, int en, string text);
        void Clear();
    }

    public class SpannableStringBuilder : Java.Lang.Object, IEditable
    {
        private string text;
        private readonly List<(Java.Lang.Object what, int start, int end, SpanTypes flags)> spans = new List<(Java.Lang.Object, int, int, SpanTypes)>();

        public SpannableStringBuilder()
        {
            text = "";
        }

        public SpannableStringBuilder(string text)
        {
            this.text = text ?? "";
        }

        public SpannableStringBuilder(Java.Lang.ICharSequence text)
        {
            this.text = text?.ToString() ?? "";
            if (text is SpannableStringBuilder other)
            {
                spans.AddRange(other.spans);
            }
            else if (text is SpannableString s)
            {
                spans.AddRange(s.Spans);
            }
        }

        /// <summary>The spans set on the text (host listings and span taps).</summary>
        public IReadOnlyList<(Java.Lang.Object what, int start, int end, SpanTypes flags)> Spans => spans;

        public int Length() => text.Length;

        public char CharAt(int index) => text[index];

        /// <summary>
        /// Only the characters are copied, so spans inside the range are lost. Android's
        /// SpannableStringBuilder keeps them in the subsequence.
        /// </summary>
        public Java.Lang.ICharSequence SubSequenceFormatted(int start, int end) => new SpannableStringBuilder(text.Substring(start, end - start));

        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
        {
            if (start < 0 || end > text.Length || start > end)
            {
                throw new Java.Lang.IndexOutOfBoundsException($"setSpan ({start} ... {end}) ends beyond length {text.Length}");
            }
            spans.RemoveAll(s => ReferenceEquals(s.what, what));
            spans.Add((what, start, end, flags));
        }

        public void RemoveSpan(Java.Lang.Object what) => spans.RemoveAll(s => ReferenceEquals(s.what, what));

        public Java.Lang.Object[] GetSpans(int start, int end, Java.Lang.Class type) => spans.Where(s => s.start < end && s.end > start && (type == null || type.Type.IsInstanceOfType(s.what))).Select(s => s.what).ToArray();

        public int GetSpanStart(Java.Lang.Object tag) => spans.Where(s => ReferenceEquals(s.what, tag)).Select(s => s.start).DefaultIfEmpty(-1).First();

        public int GetSpanEnd(Java.Lang.Object tag) => spans.Where(s => ReferenceEquals(s.what, tag)).Select(s => s.end).DefaultIfEmpty(-1).First();

        public IEditable Append(string value)
        {
            text += value;
            return this;
        }

        /// <summary>
        /// Spans are copied only from another SpannableStringBuilder. A SpannableString or any
        /// other ISpanned adds its text alone, unlike Android, which copies spans from any Spanned.
        /// </summary>
        public SpannableStringBuilder Append(Java.Lang.ICharSequence value)
        {
            var offset = text.Length;
            text += value?.ToString();
            if (value is SpannableStringBuilder other)
            {
                spans.AddRange(other.spans.Select(s => (s.what, s.start + offset, s.end + offset, s.flags)));
            }
            return this;
        }

        public SpannableStringBuilder Append(Java.Lang.ICharSequence value, Java.Lang.Object what, SpanTypes flags)
        {
            var start = text.Length;
            Append(value);
            SetSpan(what, start, text.Length, flags);
            return this;
        }

        /// <summary>
        /// Spans are not shifted or trimmed when text is replaced, so spans after st can end up
        /// pointing at the wrong characters. Android moves and clips spans to follow the edit.
        /// </summary>
        public IEditable Replace(int st, int en, string value)
        {
            text = text.Substring(0, st) + value + text.Substring(en);
            return this;
        }

        public void Clear()
        {
            text = "";
            spans.Clear();
        }

        public override string ToString() => text;

        public IEnumerator<char> GetEnumerator() => text.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => text.GetEnumerator();
    }

    public class SpannableString : Java.Lang.Object, ISpannable
    {
        private readonly SpannableStringBuilder inner;

        public SpannableString(string text)
        {
            inner = new SpannableStringBuilder(text);
        }

        public SpannableString(Java.Lang.ICharSequence text)
        {
            inner = new SpannableStringBuilder(text);
        }

        internal IReadOnlyList<(Java.Lang.Object what, int start, int end, SpanTypes flags)> Spans => inner.Spans;

        public int Length() => inner.Length();
        public char CharAt(int index) => inner.CharAt(index);
        public Java.Lang.ICharSequence SubSequenceFormatted(int start, int end) => inner.SubSequenceFormatted(start, end);
        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags) => inner.SetSpan(what, start, end, flags);
        public void RemoveSpan(Java.Lang.Object what) => inner.RemoveSpan(what);
        public Java.Lang.Object[] GetSpans(int start, int end, Java.Lang.Class type) => inner.GetSpans(start, end, type);
        public int GetSpanStart(Java.Lang.Object tag) => inner.GetSpanStart(tag);
        public int GetSpanEnd(Java.Lang.Object tag) => inner.GetSpanEnd(tag);
        public override string ToString() => inner.ToString();
        public IEnumerator<char> GetEnumerator() => inner.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => inner.GetEnumerator();
    }

    public interface ITextWatcher : IJavaObject
    {
        void AfterTextChanged(IEditable s);
        void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after);
        void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count);
    }

    public interface IInputFilter : IJavaObject
    {
        Java.Lang.ICharSequence FilterFormatted(Java.Lang.ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend);
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(Java.Lang.ICharSequence text, int start, int before, int after)
        {
            Text = text;
            Start = start;
            BeforeCount = before;
            AfterCount = after;
        }

        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(IEditable editable)
        {
            Editable = editable;
        }

        public IEditable Editable { get; }
    }

    public class TextPaint : Paint
    {
        public TextPaint()
        {
        }

        public TextPaint(PaintFlags flags)
            : base(flags)
        {
        }

        public Color LinkColor { get; set; }

        public Color BgColor { get; set; }
    }

    /// <summary>The laid-out text of a TextView (one line per '\n'; no ellipsis as nothing is measured).</summary>
    public class Layout : Java.Lang.Object
    {
        private readonly TextView view;

        internal Layout(TextView view)
        {
            this.view = view;
        }

        public int LineCount => view.LineCount;

        public int GetEllipsisStart(int line) => -1;

        public int GetEllipsisCount(int line) => 0;

        public int GetLineForVertical(int vertical) => Math.Max(0, Math.Min(LineCount - 1, vertical / Math.Max(1, view.LineHeight)));

        /// <summary>Nothing is measured: a character is a pixel wide.</summary>
        public int GetOffsetForHorizontal(int line, float horiz) => Math.Min(GetLineEnd(line), GetLineStart(line) + Math.Max(0, (int)horiz));

        public int GetLineStart(int line)
        {
            var lines = view.Text.Split('\n');
            return lines.Take(line).Sum(l => l.Length + 1);
        }

        public int GetLineEnd(int line) => GetLineStart(line) + view.Text.Split('\n')[line].Length;
    }

    public static class TextUtils
    {
        public static bool IsEmpty(string str) => string.IsNullOrEmpty(str);

        public static bool IsEmpty(Java.Lang.ICharSequence str) => str == null || str.Length() == 0;

        public static string Join(string delimiter, IEnumerable<object> tokens) => string.Join(delimiter, tokens);

        public sealed class TruncateAt : Java.Lang.Object
        {
            private readonly string name;

            private TruncateAt(string name)
            {
                this.name = name;
            }

            public static readonly TruncateAt Start = new TruncateAt("START");
            public static readonly TruncateAt Middle = new TruncateAt("MIDDLE");
            public static readonly TruncateAt End = new TruncateAt("END");
            public static readonly TruncateAt Marquee = new TruncateAt("MARQUEE");

            public override string ToString() => name;
        }
    }

    public enum FromHtmlOptions
    {
        ModeLegacy = 0,
        ModeCompact = 63,
    }

    public static class Html
    {
        /// <summary>The text of the HTML with tags removed; &lt;br&gt; and &lt;p&gt; give new lines; links become URLSpans.</summary>
        public static ISpanned FromHtml(string source) => FromHtml(source, FromHtmlOptions.ModeLegacy);

        /// <summary>
        /// flags is never read. Only br, closing p and a tags have an effect; b, i, font and other
        /// tags are dropped with no span. Android maps those tags to style spans and puts a blank
        /// line between paragraphs in the legacy mode.
        /// </summary>
        public static ISpanned FromHtml(string source, FromHtmlOptions flags)
        {
            var builder = new SpannableStringBuilder();
            var pos = 0;
            var linkStack = new Stack<(string href, int start)>();
            foreach (Match m in Regex.Matches(source ?? "", @"<(/?)([a-zA-Z0-9]+)([^>]*)>"))
            {
                builder.Append(System.Net.WebUtility.HtmlDecode(source.Substring(pos, m.Index - pos)));
                pos = m.Index + m.Length;
                var closing = m.Groups[1].Value == "/";
                var tag = m.Groups[2].Value.ToLowerInvariant();
                if (tag == "br" || (tag == "p" && closing))
                {
                    builder.Append("\n");
                }
                else if (tag == "a" && !closing)
                {
                    var href = Regex.Match(m.Groups[3].Value, "href\\s*=\\s*[\"']([^\"']*)[\"']").Groups[1].Value;
                    linkStack.Push((href, builder.Length()));
                }
                else if (tag == "a" && closing && linkStack.Count > 0)
                {
                    var (href, start) = linkStack.Pop();
                    builder.SetSpan(new Android.Text.Style.URLSpan(href), start, builder.Length(), SpanTypes.ExclusiveExclusive);
                }
            }
            builder.Append(System.Net.WebUtility.HtmlDecode((source ?? "").Substring(pos)));
            return builder;
        }
    }
}

namespace Android.Text.Style
{
    public abstract class CharacterStyle : Java.Lang.Object
    {
        public virtual void UpdateDrawState(TextPaint tp)
        {
        }
    }

    public abstract class ClickableSpan : CharacterStyle
    {
        public abstract void OnClick(View widget);

        /// <summary>
        /// Nothing is drawn differently here. Android's ClickableSpan underlines the text and
        /// colours it with the paint's link colour.
        /// </summary>
        public override void UpdateDrawState(TextPaint ds)
        {
        }
    }

    public class URLSpan : ClickableSpan
    {
        public URLSpan(string url)
        {
            URL = url;
        }

        public string URL { get; }

        /// <summary>Opens the link with an ACTION_VIEW intent, as a phone does.</summary>
        public override void OnClick(View widget)
        {
            var intent = new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(URL));
            widget.Context.StartActivity(intent);
        }
    }

    public class ForegroundColorSpan : CharacterStyle
    {
        public ForegroundColorSpan(Color color)
        {
            ForegroundColor = color;
        }

        public Color ForegroundColor { get; }
    }

    public class BackgroundColorSpan : CharacterStyle
    {
        public BackgroundColorSpan(Color color)
        {
            BackgroundColor = color;
        }

        public Color BackgroundColor { get; }
    }

    public class StyleSpan : CharacterStyle
    {
        public StyleSpan(TypefaceStyle style)
        {
            Style = style;
        }

        public TypefaceStyle Style { get; }
    }

    public class UnderlineSpan : CharacterStyle
    {
    }

    public class RelativeSizeSpan : CharacterStyle
    {
        public RelativeSizeSpan(float proportion)
        {
            SizeChange = proportion;
        }

        public float SizeChange { get; }
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod : IJavaObject
    {
    }

    public interface ITransformationMethod : IJavaObject
    {
    }

    public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
    {
        private static LinkMovementMethod instance;

        public static LinkMovementMethod Instance => instance ??= new LinkMovementMethod();

        /// <summary>A finger on a link (a ClickableSpan) takes the touch; lifted there, it clicks the link.</summary>
        public virtual bool OnTouchEvent(TextView widget, ISpannable buffer, MotionEvent e)
        {
            var layout = widget.Layout;
            var line = layout.GetLineForVertical((int)e.GetY() - widget.TotalPaddingTop + widget.ScrollY);
            var offset = layout.GetOffsetForHorizontal(line, e.GetX() - widget.TotalPaddingLeft + widget.ScrollX);
            var link = buffer.GetSpans(offset, offset, Java.Lang.Class.FromType(typeof(Style.ClickableSpan))).FirstOrDefault() as Style.ClickableSpan;
            if (e.Action == MotionEventActions.Up)
            {
                link?.OnClick(widget);
            }
            return link != null && (e.Action == MotionEventActions.Up || e.Action == MotionEventActions.Down);
        }
    }

    public class PasswordTransformationMethod : Java.Lang.Object, ITransformationMethod
    {
        private static PasswordTransformationMethod instance;

        public static PasswordTransformationMethod Instance => instance ??= new PasswordTransformationMethod();
    }

    public class HideReturnsTransformationMethod : Java.Lang.Object, ITransformationMethod
    {
        private static HideReturnsTransformationMethod instance;

        public static HideReturnsTransformationMethod Instance => instance ??= new HideReturnsTransformationMethod();
    }

    public class ScrollingMovementMethod : Java.Lang.Object, IMovementMethod
    {
        public static IMovementMethod Instance { get; } = new ScrollingMovementMethod();
    }
}

namespace Android.Text.Util
{
    [Flags]
    public enum MatchOptions
    {
        WebUrls = 1,
        EmailAddresses = 2,
        PhoneNumbers = 4,
        MapAddresses = 8,
        All = 15,
    }

    public static class Linkify
    {
        /// <summary>The text with a mailto: link over each email address, as a text view with autoLink="email" shows it.</summary>
        internal static SpannableStringBuilder EmailLinks(string text)
        {
            var links = new SpannableStringBuilder(text);
            foreach (Match m in Regex.Matches(text, @"[\w.+-]+@[\w-]+(\.[\w-]+)+"))
            {
                links.SetSpan(new Style.URLSpan("mailto:" + m.Value), m.Index, m.Index + m.Length, SpanTypes.ExclusiveExclusive);
            }
            return links;
        }

        /// <summary>
        /// This only records the mask on the view and always returns true, without scanning the
        /// text or adding spans. Android's Linkify adds URLSpans now and returns whether it found
        /// any link.
        /// </summary>
        public static bool AddLinks(TextView text, MatchOptions mask)
        {
            text.AutoLinkMask = mask;
            return true;
        }
    }
}
