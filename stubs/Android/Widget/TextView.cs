// Part of the Android host stand-in: TextView, EditText, Button and the compound buttons.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
    public class TextView : View
    {
        private string text = "";
        private Java.Lang.ICharSequence formatted;
        private readonly List<ITextWatcher> watchers = new List<ITextWatcher>();
        private IOnEditorActionListener editorActionListener;
        private readonly Drawable[] compoundDrawables = new Drawable[4];

        public TextView(Context context)
            : base(context)
        {
        }

        public TextView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public TextView(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
        }

        public TextView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
            : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected TextView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>The text; setting it raises BeforeTextChanged, TextChanged and AfterTextChanged like a phone.</summary>
        public virtual string Text
        {
            get => text;
            set => SetTextInternal(value ?? "", null);
        }

        public Java.Lang.ICharSequence TextFormatted
        {
            get => formatted ?? new Java.Lang.String(text);
            set => SetTextInternal(value?.ToString() ?? "", value);
        }

        private void SetTextInternal(string value, Java.Lang.ICharSequence styled)
        {
            var old = text;
            var beforeArgs = new TextChangedEventArgs(new Java.Lang.String(old), 0, old.Length, value.Length);
            foreach (var w in watchers.ToArray())
            {
                w.BeforeTextChanged(new Java.Lang.String(old), 0, old.Length, value.Length);
            }
            BeforeTextChanged?.Invoke(this, beforeArgs);
            text = value;
            formatted = styled;
            // Only email addresses are turned into links. Android also handles the other auto-link
            // kinds, such as web URLs and phone numbers.
            if (styled == null && AutoLinkMask.HasFlag(Android.Text.Util.MatchOptions.EmailAddresses))
            {
                formatted = Android.Text.Util.Linkify.EmailLinks(value);
                MovementMethod ??= Android.Text.Method.LinkMovementMethod.Instance;
            }
            OnTextChanged(new Java.Lang.String(value), 0, old.Length, value.Length);
            foreach (var w in watchers.ToArray())
            {
                w.OnTextChanged(new Java.Lang.String(value), 0, old.Length, value.Length);
            }
            TextChanged?.Invoke(this, new TextChangedEventArgs(new Java.Lang.String(value), 0, old.Length, value.Length));
            var editable = new SpannableStringBuilder(value);
            foreach (var w in watchers.ToArray())
            {
                w.AfterTextChanged(editable);
            }
            AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(editable));
        }

        protected virtual void OnTextChanged(Java.Lang.ICharSequence text, int start, int lengthBefore, int lengthAfter)
        {
        }

        public void SetText(string value, BufferType type) => Text = value;

        public void SetText(Java.Lang.ICharSequence value, BufferType type) => TextFormatted = value;

        public void SetText(int resid) => Text = Context.Resources.GetString(resid);

        public void SetText(char[] value, int start, int len) => Text = new string(value, start, len);

        public void Append(string value) => Text = text + value;

        public int Length() => text.Length;

        public string Hint { get; set; }

        public Java.Lang.ICharSequence HintFormatted
        {
            get => Hint == null ? null : new Java.Lang.String(Hint);
            set => Hint = value?.ToString();
        }

        public void SetHint(int resid) => Hint = Context.Resources.GetString(resid);

        public event EventHandler<TextChangedEventArgs> BeforeTextChanged;

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

        public event EventHandler<EditorActionEventArgs> EditorAction;

        public void AddTextChangedListener(ITextWatcher watcher) => watchers.Add(watcher);

        public void RemoveTextChangedListener(ITextWatcher watcher) => watchers.Remove(watcher);

        public void SetOnEditorActionListener(IOnEditorActionListener l) => editorActionListener = l;

        /// <summary>Delivers an IME action (Done, Next, ...) as the keyboard's action key does.</summary>
        public void OnEditorAction([GeneratedEnum] ImeAction actionCode)
        {
            // If the listener does not handle Next or Done, no default focus move or keyboard
            // action follows, unlike Android.
            if (editorActionListener != null && editorActionListener.OnEditorAction(this, actionCode, null))
            {
                return;
            }
            EditorAction?.Invoke(this, new EditorActionEventArgs(false, actionCode, null));
        }

        public Color CurrentTextColor { get; private set; } = Color.Black;

        public ColorStateList TextColors { get; private set; }

        public ColorStateList HintTextColors { get; private set; }

        public void SetTextColor(Color color)
        {
            CurrentTextColor = color;
            TextColors = ColorStateList.ValueOf(color);
        }

        public void SetTextColor(ColorStateList colors)
        {
            TextColors = colors;
            CurrentTextColor = colors == null ? Color.Black : new Color(colors.DefaultColor);
        }

        public void SetHintTextColor(Color color) => HintTextColors = ColorStateList.ValueOf(color);

        public void SetHintTextColor(ColorStateList colors) => HintTextColors = colors;

        /// <summary>
        /// This and SetHighlightColor ignore the color, unlike Android.
        /// </summary>
        public void SetLinkTextColor(Color color)
        {
        }

        public void SetHighlightColor(Color color)
        {
        }

        /// <summary>
        /// The text size starts at a fixed value in pixels, whatever the theme or display. Android
        /// takes it from the text appearance.
        /// </summary>
        public float TextSize { get; set; } = 42f;

        public void SetTextSize([GeneratedEnum] ComplexUnitType unit, float size) => TextSize = TypedValue.ApplyDimension(unit, size, AndroidHost.DisplayMetrics);

        /// <summary>
        /// Both SetTextAppearance overloads ignore the style, unlike Android, which applies the
        /// style's size, color and typeface.
        /// </summary>
        public void SetTextAppearance(int resId)
        {
        }

        public void SetTextAppearance(Context context, int resId)
        {
        }

        public Typeface Typeface { get; set; } = Typeface.Default;

        public void SetTypeface(Typeface tf) => Typeface = tf;

        /// <summary>
        /// The style argument is ignored, so no bold or italic face is picked, unlike Android.
        /// </summary>
        public void SetTypeface(Typeface tf, [GeneratedEnum] TypefaceStyle style) => Typeface = tf;

        public GravityFlags Gravity { get; set; }

        public InputTypes InputType { get; set; }

        public void SetRawInputType(InputTypes type) => InputType = type;

        public ImeAction ImeOptions { get; set; }

        public Android.Text.Method.IMovementMethod MovementMethod { get; set; }

        public Android.Text.Method.ITransformationMethod TransformationMethod { get; set; }

        public TextUtils.TruncateAt Ellipsize { get; set; }

        public int CompoundDrawablePadding { get; set; }

        public bool LinksClickable { get; set; }

        public Android.Text.Util.MatchOptions AutoLinkMask { get; set; }

        public Layout Layout => new Layout(this);

        /// <summary>A touch goes to the movement method, which follows links.</summary>
        public override bool OnTouchEvent(MotionEvent e) =>
            MovementMethod is Android.Text.Method.LinkMovementMethod links && TextFormatted is ISpannable spannable ? links.OnTouchEvent(this, spannable, e) : base.OnTouchEvent(e);

        public TextPaint Paint { get; } = new TextPaint();

        /// <summary>
        /// Only newline-separated lines are counted and wrapping is not counted: "a\nb" gives 2 at
        /// any width. Android counts laid-out lines.
        /// </summary>
        public int LineCount => string.IsNullOrEmpty(text) ? 0 : text.Split('\n').Length;

        /// <summary>
        /// The line height is fixed at 1.2 times the text size. Android derives it from font
        /// metrics and line spacing.
        /// </summary>
        public int LineHeight => (int)(TextSize * 1.2f);

        public int MaxLines { get; set; } = int.MaxValue;

        public int TotalPaddingLeft => PaddingLeft;

        public int TotalPaddingTop => PaddingTop;

        public int SelectionStart { get; private set; }

        public int SelectionEnd { get; private set; }

        internal override int WrapHeight => Math.Max(1, LineCount) * LineHeight;

        public Drawable[] GetCompoundDrawables() => (Drawable[])compoundDrawables.Clone();

        public Drawable[] GetCompoundDrawablesRelative() => (Drawable[])compoundDrawables.Clone();

        public void SetCompoundDrawables(Drawable left, Drawable top, Drawable right, Drawable bottom)
        {
            compoundDrawables[0] = left;
            compoundDrawables[1] = top;
            compoundDrawables[2] = right;
            compoundDrawables[3] = bottom;
        }

        public void SetCompoundDrawablesRelative(Drawable start, Drawable top, Drawable end, Drawable bottom) => SetCompoundDrawables(start, top, end, bottom);

        /// <summary>
        /// Drawable bounds are not set to their intrinsic size here, unlike Android.
        /// </summary>
        public void SetCompoundDrawablesWithIntrinsicBounds(Drawable left, Drawable top, Drawable right, Drawable bottom) => SetCompoundDrawables(left, top, right, bottom);

        public void SetCompoundDrawablesWithIntrinsicBounds(int left, int top, int right, int bottom)
        {
            var res = Context.Resources;
            SetCompoundDrawables(left == 0 ? null : res.GetDrawable(left), top == 0 ? null : res.GetDrawable(top), right == 0 ? null : res.GetDrawable(right), bottom == 0 ? null : res.GetDrawable(bottom));
        }

        public void SetCompoundDrawablesRelativeWithIntrinsicBounds(Drawable start, Drawable top, Drawable end, Drawable bottom) => SetCompoundDrawables(start, top, end, bottom);

        public void SetCompoundDrawablesRelativeWithIntrinsicBounds(int start, int top, int end, int bottom) => SetCompoundDrawablesWithIntrinsicBounds(start, top, end, bottom);

        public void SetAllCaps(bool allCaps) => AllCaps = allCaps;

        public bool AllCaps { get; private set; }

        public void SetSingleLine() => SetSingleLine(true);

        public void SetSingleLine(bool singleLine) => MaxLines = singleLine ? 1 : int.MaxValue;

        public void SetMaxLines(int maxLines) => MaxLines = maxLines;

        /// <summary>
        /// Only the maximum is set. Android sets both the minimum and maximum line counts.
        /// </summary>
        public void SetLines(int lines) => MaxLines = lines;

        /// <summary>
        /// This and the other empty setters below (width, height, ems, line spacing, shadow,
        /// horizontal scrolling, filters) have no effect in this stub, so limits such as a length
        /// filter are not enforced, unlike Android.
        /// </summary>
        public void SetMinLines(int minLines)
        {
        }

        public void SetMaxWidth(int maxpixels)
        {
        }

        public void SetMinWidth(int minpixels) => SetMinimumWidth(minpixels);

        public void SetMaxHeight(int maxpixels)
        {
        }

        public void SetMinHeight(int minpixels) => SetMinimumHeight(minpixels);

        public void SetMaxEms(int maxems)
        {
        }

        public void SetEms(int ems)
        {
        }

        public void SetLineSpacing(float add, float mult)
        {
        }

        public void SetShadowLayer(float radius, float dx, float dy, Color color)
        {
        }

        public void SetHorizontallyScrolling(bool whether)
        {
        }

        public void SetFilters(IInputFilter[] filters)
        {
        }

        /// <summary>
        /// The offset is always 0 here, wherever the point lies. Android maps the point to a
        /// character offset.
        /// </summary>
        public int GetOffsetForPosition(float x, float y) => 0;

        internal void SetSelectionInternal(int start, int end)
        {
            SelectionStart = Math.Max(0, Math.Min(start, text.Length));
            SelectionEnd = Math.Max(0, Math.Min(end, text.Length));
        }

        public enum BufferType
        {
            Normal = 0,
            Spannable = 1,
            Editable = 2,
        }

        public interface IOnEditorActionListener : IJavaObject
        {
            bool OnEditorAction(TextView v, [GeneratedEnum] ImeAction actionId, KeyEvent e);
        }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, ImeAction actionId, KeyEvent e)
            {
                Handled = handled;
                ActionId = actionId;
                Event = e;
            }

            public bool Handled { get; set; }

            public ImeAction ActionId { get; }

            public KeyEvent Event { get; }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context)
            : base(context)
        {
            Focusable = true;
        }

        public EditText(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Focusable = true;
        }

        public EditText(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
            Focusable = true;
        }

        protected EditText(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public override string Text
        {
            get => base.Text;
            set
            {
                base.Text = value;
                SetSelectionInternal((value ?? "").Length, (value ?? "").Length);
            }
        }

        /// <summary>
        /// Each read returns a new copy, so edits to it never reach the view. Android returns the
        /// view's live editable text.
        /// </summary>
        public IEditable EditableText => new SpannableStringBuilder(Text);

        /// <summary>
        /// Out-of-range indexes are clamped into the text here: 9 on "abc" gives 3. Android throws
        /// IndexOutOfBoundsException.
        /// </summary>
        public void SetSelection(int index) => SetSelectionInternal(index, index);

        public void SetSelection(int start, int stop) => SetSelectionInternal(start, stop);

        public void SelectAll() => SetSelectionInternal(0, Text.Length);

        public override IInputConnection OnCreateInputConnection(EditorInfo outAttrs) => new TextInputConnection(this);
    }

    public class Button : TextView
    {
        public Button(Context context)
            : base(context)
        {
            Clickable = true;
        }

        public Button(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Clickable = true;
        }

        public Button(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
            Clickable = true;
        }

        protected Button(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }
    }

    public interface ICheckable : IJavaObject
    {
        bool Checked { get; set; }
        void Toggle();
    }

    public abstract class CompoundButton : Button, ICheckable
    {
        private bool isChecked;
        private bool broadcasting;
        private IOnCheckedChangeListener listener;

        protected CompoundButton(Context context)
            : base(context)
        {
        }

        protected CompoundButton(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        protected CompoundButton(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
        }

        protected CompoundButton(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public virtual bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value)
                {
                    return;
                }
                isChecked = value;
                if (broadcasting)
                {
                    return;
                }
                broadcasting = true;
                try
                {
                    listener?.OnCheckedChanged(this, value);
                    CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
                }
                finally
                {
                    broadcasting = false;
                }
            }
        }

        public ColorStateList ButtonTintList { get; set; }

        public Drawable ButtonDrawable { get; private set; }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public void SetOnCheckedChangeListener(IOnCheckedChangeListener l) => listener = l;

        public virtual void Toggle() => Checked = !Checked;

        public void SetButtonDrawable(Drawable d) => ButtonDrawable = d;

        public void SetButtonDrawable(int resid) => ButtonDrawable = resid == 0 ? null : Context.Resources.GetDrawable(resid);

        /// <summary>A tap toggles, then raises the click listeners.</summary>
        public override bool PerformClick()
        {
            Toggle();
            base.PerformClick();
            return true;
        }

        public interface IOnCheckedChangeListener : IJavaObject
        {
            void OnCheckedChanged(CompoundButton buttonView, bool isChecked);
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public CheckBox(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected CheckBox(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context) { }
        public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected RadioButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public override void Toggle()
        {
            if (!Checked)
            {
                Checked = true;
            }
        }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context) { }
        public Switch(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public Switch(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected Switch(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        // The theme's thumb and track unless set.
        public Drawable ThumbDrawable { get; set; } = new StateListDrawable();
        public Drawable TrackDrawable { get; set; } = new StateListDrawable();
        public ColorStateList ThumbTintList { get; set; }
        public ColorStateList TrackTintList { get; set; }
        public string TextOn { get; set; }
        public string TextOff { get; set; }
        public bool ShowText { get; set; }
    }

    public class ToggleButton : CompoundButton
    {
        public ToggleButton(Context context) : base(context) { }
        public ToggleButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class CheckedTextView : TextView, ICheckable
    {
        public CheckedTextView(Context context) : base(context) { }
        public CheckedTextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected CheckedTextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public bool Checked { get; set; }

        public void Toggle() => Checked = !Checked;

        /// <summary>
        /// Both SetCheckMarkDrawable overloads ignore their argument, unlike Android.
        /// </summary>
        public void SetCheckMarkDrawable(Drawable d)
        {
        }

        public void SetCheckMarkDrawable(int resid)
        {
        }
    }
}
