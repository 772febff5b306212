/*
 * Hosts a gray title label, a wrapping run of tappable token labels and a single-line text input
 * inside a RelativeLayout, placing every child by hand through left and top margins. The children
 * are built on the first OnLayout. After that, each change to the token list or the selection goes
 * through UpdateLayout, which removes every child except the input and redraws them while moving a
 * running cursor (_currentX, _currentLine) across lines. Typed text never becomes a token here: it
 * raises AddNewTokenRequest, and tokens enter the list only through AddToken. The input keeps a
 * zero-width space as its empty value, so that a backspace on an otherwise empty input still
 * changes the text; the first such backspace selects the last token and the second one removes it.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Text;
using System.Linq;
using System.Collections.Generic;
using Chat.Core.Model;
using Chat.Core;
using Android.Views.InputMethods;
using Android.App;
using Android.Util;
using System.ComponentModel;

namespace Chat.Droid.Views.Controls
{
    public class TokenizerField : RelativeLayout, INotifyPropertyChanged
    {
        /// <summary>
        /// Zero-width placeholder kept in the input when it looks empty. U+200B is not white space
        /// to string.IsNullOrWhiteSpace, so code compares against it explicitly.
        /// </summary>
        private const string FakeSpace = "\u200B";
        private string _title = "To:"; 
        private bool _inputEnabled = true;
        /// <summary>
        /// These sizes start in dips and are converted to pixels exactly once by
        /// ConvertInitialValuesToDips. Converting them a second time would scale them twice.
        /// </summary>
        private int _lineHeight = 23;
        private int _lineWidth = 200;
        private int _tokenMaxWidth = 100;
        private int _tokenMargin = 5;
        private int _inputMinWidth = 50;
        private int _superviewTopPadding = 10;
        private int _superviewBottomPadding = 10;
        private int _superviewLeftPadding = 0;
        private int _superviewRightPadding = 0;
        private int _accessoryPadding = 0;

        /// <summary>
        /// Set after the first OnLayout. Until then UpdateLayout returns at once, so AddToken only
        /// stores the token.
        /// </summary>
        private bool _initialized = false;

        private List<object> _tokens = new List<object>();
        private object _selectedToken;
        /// <summary>
        /// One-shot flag raised just before the code itself writes the placeholder into the input,
        /// so that the TextChanged this write fires is ignored.
        /// </summary>
        private bool _fakeSpaceSet;
        private EditTextWithBackspace _newTokenTextField;

        /// <summary>
        /// Cursor of one layout pass, reset by ClearLayout and moved forward by each label and by
        /// the input.
        /// </summary>
        private int _currentX = 0;
        private int _currentY = 0;
        private int _currentLine = 0;

        public TokenizerField(Context context, IAttributeSet attrs) 
            : base(context, attrs)
        {
        }

        public string Title 
        { 
            get { return _title; }
            set { _title = value; }
        }

        public string NewToken 
        { 
            get 
            {
                if (_newTokenTextField == null || string.IsNullOrWhiteSpace(_newTokenTextField.Text) || _newTokenTextField.Text == FakeSpace) return null;
                return _newTokenTextField.Text.Trim(FakeSpace[0]); 
            }
            set 
            { 
                if (_newTokenTextField == null) return;
                // A blank value is replaced by the placeholder rather than an empty string, which
                // keeps backspace detection working. Setting Text fires TextChanged, which runs
                // HandleNewTokenInputTextChange.
                if (string.IsNullOrWhiteSpace(value))
                {
                    value = FakeSpace;
                }
                else if (_newTokenTextField.Text == value)
                {
                    return;
                }
                _newTokenTextField.Text = value;
                RaiseProperyChanged("NewToken");
            }
        }

        public int TokenMaxWidth
        {
            get { return _tokenMaxWidth; }
            set { _tokenMaxWidth = value; }
        }

        public int TokenMargin
        {
            get { return _tokenMargin; }
            set { _tokenMargin = value; }
        }

        public bool InputEnabled
        {
            get { return _inputEnabled; }
            set 
            {
                _inputEnabled = value;
                if (_newTokenTextField != null) _newTokenTextField.Enabled = _inputEnabled;
                Enabled = _inputEnabled;
                // Disabling clears focus from the input. That fires its FocusChange handler, which
                // can raise AddNewTokenRequest for pending text.
                if (!_inputEnabled && _newTokenTextField != null)
                {
                    SetInput(false);
                }
            }
        }

        public event EventHandler<SearchTokenRequest> AddNewTokenRequest;

        public event EventHandler<object> TokenAdded;

        public event EventHandler<object> TokenDeleted;

        /// <summary>
        /// Tokens equal by TokensAreEqual are not added twice: the stored one becomes selected and
        /// no TokenAdded is raised. For a new token, TokenAdded fires before the token is in the
        /// list, so handlers still see Tokens without it.
        /// </summary>
        public void AddToken(object token)
        {
            if (token == null) return;

            var existentToken = GetExistentToken(token);

            if(existentToken != null)
            {
                _selectedToken = existentToken;
                UpdateLayout();
                return;
            }

            if (TokenAdded != null) TokenAdded(this, token);

            _tokens.Add(token);
            UpdateLayout();
        }

        /// <summary>
        /// TokenDeleted and a redraw happen even when no matching token was stored. When one is
        /// found, handlers receive the stored instance, which for a Contact matched by UserId can
        /// be a different object from the argument.
        /// </summary>
        public void RemoveToken(object token)
        {
            if (token == null) return;
            var existentToken = GetExistentToken(token);

            if (existentToken != null)
            {
                _tokens.Remove(existentToken);

                if (_selectedToken == existentToken)
                {
                    _selectedToken = null;
                }

                token = existentToken;
            }

            if (TokenDeleted != null) TokenDeleted(this, token);
            UpdateLayout();
        }

        public IEnumerable<object> Tokens
        {
            get { return _tokens; }
        }

        public object SelectedToken
        {
            get { return _selectedToken; }
        }

        /// <summary>
        /// Needs the input created by the first OnLayout, since _newTokenTextField is dereferenced
        /// without a null check.
        /// </summary>
        public void SetInput(bool activate = true)
        {
            if (activate)
            {
                if (!_newTokenTextField.HasFocus)
                {
                    _newTokenTextField.RequestFocus();
                }
            }
            else
            {
                if (_newTokenTextField.HasFocus)
                {
                    _newTokenTextField.ClearFocus();
                }
            }
        }
        private void ConvertInitialValuesToDips()
        {
            // Each value is multiplied once. This runs only through InitLayoutMeasures, which is
            // guarded by _initialized.
            _lineHeight = HelperFunctions.TranslateDipToPx(_lineHeight);
            _lineWidth = HelperFunctions.TranslateDipToPx(_lineWidth);
            _tokenMaxWidth = HelperFunctions.TranslateDipToPx(_tokenMaxWidth);
            _tokenMargin = HelperFunctions.TranslateDipToPx(_tokenMargin);
            _inputMinWidth = HelperFunctions.TranslateDipToPx(_inputMinWidth);
            _superviewLeftPadding = HelperFunctions.TranslateDipToPx(_superviewLeftPadding);
            _superviewTopPadding = HelperFunctions.TranslateDipToPx(_superviewTopPadding);
            _superviewRightPadding = HelperFunctions.TranslateDipToPx(_superviewRightPadding);
            _superviewBottomPadding = HelperFunctions.TranslateDipToPx(_superviewBottomPadding);
            _accessoryPadding = HelperFunctions.TranslateDipToPx(_accessoryPadding);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            // The base layout runs first so that Width is known when InitLayoutMeasures reads it
            // on the first pass.
            base.OnLayout(changed, l, t, r, b);

            if (_initialized)
            {
                return;
            }
            InitLayoutMeasures();
            InitStaticLayout(true);
            _initialized = true;
            UpdateLayout();
        }

        public void UpdateLayout()
        {
            if (!_initialized)
            {
                return;
            }
            // The order matters: ClearLayout resets the cursor, then the title, the tokens and the
            // input advance it in reading order.
            ClearLayout();
            DrawTitleLabel();
            DrawTokens();
            DrawNewTokenField();
            RecalcFrameSize();
        }

        private void InitLayoutMeasures()
        {
            ConvertInitialValuesToDips();
            // Uses the measured width less the side paddings. If the view has no width yet, the
            // converted 200 dip default stays.
            _lineWidth = Width > 0 ? Width - _superviewLeftPadding - _superviewRightPadding : _lineWidth; 
        }

        /// <summary>
        /// Static, so it is shared by every TokenizerField. When it holds anything other than the
        /// placeholder, InitStaticLayout copies it into the new input.
        /// </summary>
        private static string _staticNewToken = FakeSpace;

        private void InitStaticLayout(bool activateInput)
        {
            _newTokenTextField = new EditTextWithBackspace(Context);
            _newTokenTextField.SetBackgroundColor(Color.Transparent);
            _newTokenTextField.Text = FakeSpace;
            _newTokenTextField.Enabled = _inputEnabled;
            const int imeActionDone = 6;
            const int imeFlag = 268435456;
            // The Done action and the flag are combined with OR. The EditorAction handler below
            // compares ActionId with ImeAction.Done.
            const int imeAction = imeActionDone | imeFlag;
            _newTokenTextField.SetSingleLine(true);
            _newTokenTextField.SetTextSize(Android.Util.ComplexUnitType.Sp, 16);
            _newTokenTextField.SetPadding(0, _newTokenTextField.PaddingTop, 0, _newTokenTextField.PaddingBottom);
            _newTokenTextField.InputType = InputTypes.TextVariationVisiblePassword | InputTypes.TextVariationEmailAddress | InputTypes.TextFlagNoSuggestions;
            _newTokenTextField.ImeOptions = (ImeAction)imeAction;
            // Pressing Done sends the pending text as a request with false as its second argument.
            // Nothing happens when NewToken is null.
            _newTokenTextField.EditorAction += (sender, e) => {
                if(e.ActionId == ImeAction.Done)
                {
                    if (NewToken != null)
                    {
                        if (AddNewTokenRequest != null)
                            AddNewTokenRequest(this, new SearchTokenRequest(NewToken, false));
                    }
                }
            };
            // Losing focus submits pending text the same way as Done.
            _newTokenTextField.FocusChange += (sender, args) =>
            {
                if (!args.HasFocus)
                {
                    if (NewToken != null)
                    {
                        if (AddNewTokenRequest != null)
                            AddNewTokenRequest(this, new SearchTokenRequest(NewToken, false));
                    }
                }
            };
            _newTokenTextField.TextChanged += ((s, e) =>
            {
                HandleNewTokenInputTextChange();
            });
            // Acts only when the text is truly blank. Because the placeholder does not count as
            // white space, the handler returns while it is present and lets TextChanged do the
            // work instead.
            _newTokenTextField.OnBackspaceEvent += (() =>
            {
                if (!string.IsNullOrWhiteSpace(_newTokenTextField.Text))
                {
                    return;
                }
                HandleNewTokenInputTextChange();
            });
            AddView(_newTokenTextField);
            if (activateInput)
            {
                SetInput(true);
            }
            if (!string.IsNullOrEmpty(_staticNewToken) && _staticNewToken != FakeSpace)
            {
                NewToken = _staticNewToken;
            }
        }

        private void ClearLayout()
        {
            _currentX = 0;
            _currentY = 0;
            _currentLine = 0;
            //as this is a AbsoluteLayout-like subclass, we need to clear previous layout if any using a standard layout technique, 
            //i.e., remove all previous childs
            var toDelete = new List<View>();
            // Views are collected first and removed afterwards, because removing inside this index
            // loop would shift indexes and skip children. Only token labels carry a Tag, so only
            // they have a click handler to detach.
            for (var i = 0; i < ChildCount; i++)
            {
                var viewChild = GetChildAt(i);
                if(viewChild != _newTokenTextField)
                {
                    toDelete.Add(viewChild);
                    if (viewChild.Tag != null)
                    {
                        viewChild.Click -= tokenLabel_Click;
                    }
                }
            }
            foreach (var viewChild in toDelete)
            {
                RemoveView(viewChild);
            }
        }

        private void DrawTitleLabel()
        {
            DrawTokenizedLabel(Title, false, true);
        }
        private void DrawTokens()
        {
            // A Contact shows its Name and any other token shows ToString, both with a trailing
            // comma. Tag stores the list index so a click can find the token again.
            for (var tokenIndex = 0; tokenIndex < _tokens.Count; tokenIndex++)
            {
                var token = _tokens[tokenIndex];
                var tokenText = token.ToString();
                var contact = token as Contact;
                if (contact != null)
                {
                    tokenText = contact.Name;
                }
                tokenText = string.Format("{0},", tokenText);

                var selected = token == _selectedToken;
                var tokenLabel = DrawTokenizedLabel(tokenText, selected);
                tokenLabel.Tag = tokenIndex;
                tokenLabel.Click += tokenLabel_Click;
            }
        }

        void tokenLabel_Click(object sender, EventArgs e)
        {
            HandleTokenTouch((TextView) sender);
        }

        private void HandleTokenTouch(TextView tokenLabel)
        {
            if (!InputEnabled) return;

            var tag = (int?) tokenLabel.Tag;
            // Ignores a label whose index no longer fits the list.
            if (tag == null || tag >= _tokens.Count) 
                return;
            _selectedToken = _tokens[(int) tag];
            // Focusing the input means the next backspace runs the delete path against this
            // selection.
            if(!_newTokenTextField.HasFocus)
            {
                _newTokenTextField.RequestFocus();
            }
            UpdateLayout();
        }

        /// <summary>
        /// Measures the label unconstrained and caps it at _tokenMaxWidth, with an ellipsis at the
        /// end. If the label would pass the line width, it wraps to x 0 on the next line. Example:
        /// line width 300, _currentX 250, label 80 gives 330 &gt; 300, so the label goes to the
        /// next line and the cursor ends at 80 + 5 = 85. A label wider than a whole line still sits
        /// on one line.
        /// </summary>
        private TextView DrawTokenizedLabel(string tokenText, bool selected, bool staticLabel = false)
        {
            var tokenLabel = new TextView(Context);
            tokenLabel.SetTextSize(Android.Util.ComplexUnitType.Sp, 16);
            tokenLabel.Text = tokenText;
            tokenLabel.SetSingleLine(true);
            tokenLabel.SetMaxLines(1);
            tokenLabel.Ellipsize = TextUtils.TruncateAt.End;

            if (staticLabel)
            {
                tokenLabel.SetTextColor(global::Android.App.Application.Context.Resources.GetColor(Resource.Color.gray));
            }
            else
            {
                var textColor = selected ? Color.White : Color.Black;
                var imageId = selected ? Resource.Drawable.autocomplete_choice_h : Resource.Drawable.autocomplete_choice;
                tokenLabel.SetBackgroundDrawable(global::Android.App.Application.Context.Resources.GetDrawable(imageId));
                tokenLabel.SetTextColor(textColor);
            }

            int measureSpec = MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);
            tokenLabel.Measure(measureSpec, measureSpec);
            tokenLabel.Layout(0, 0, tokenLabel.MeasuredWidth, tokenLabel.MeasuredHeight);
            var labelWidth = tokenLabel.MeasuredWidth;
            if (labelWidth > _tokenMaxWidth)
            {
                labelWidth = _tokenMaxWidth;
            }
            var rightBorder = _currentX + labelWidth;
            if (rightBorder > CurrentLineWidth)
            {
                //next line
                _currentLine++;
                _currentX = 0;
                rightBorder = _currentX + labelWidth;
            }
            _currentY = _currentLine * (_lineHeight + _tokenMargin);
            var yPos = _currentY + _tokenMargin + (staticLabel ? HelperFunctions.TranslateDipToPx(2) : 0);
            var layout = new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent) { LeftMargin = _currentX, TopMargin = yPos,
                Width = labelWidth };
            tokenLabel.LayoutParameters = layout;
            AddView(tokenLabel);
            _currentX = rightBorder + _tokenMargin;

            return tokenLabel;
        }
        
        private void DrawNewTokenField()
        {
            // The input fills the rest of the current line. With a line width of 300 and a cursor
            // at 270, only 30 is left, which is below _inputMinWidth, so the input moves to a new
            // line with the full width.
            var availableWidth = CurrentLineWidth - _currentX;
            var rightBorder = _currentX + availableWidth;

            if (availableWidth < _inputMinWidth)
            {
                _currentLine++;
                _currentX = 0;
                availableWidth = CurrentLineWidth;
                rightBorder = _currentX + availableWidth;
            }
            _currentY = _currentLine * (_lineHeight + _tokenMargin);
            // Unlike labels, the input's top is not offset by _tokenMargin.
            var layout = new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent) { LeftMargin = _currentX, TopMargin = _currentY,
                Width = availableWidth };
            _newTokenTextField.LayoutParameters = layout;
            _currentX = rightBorder + _tokenMargin;
        }

        private void RecalcFrameSize()
        {
            LayoutParameters.Width = _lineWidth;
        }

        /// <summary>
        /// Only the first line is narrowed by _accessoryPadding; every later line uses the full
        /// _lineWidth.
        /// </summary>
        private int CurrentLineWidth { get { return _currentLine == 0 ? (_lineWidth - _accessoryPadding) : _lineWidth; } }

        private void HandleNewTokenInputTextChange()
        {
            if (!InputEnabled) return;

            var text = _newTokenTextField.Text;
            // Swallows the TextChanged fired by the placeholder write below.
            if (_fakeSpaceSet)
            {
                _fakeSpaceSet = false;
                return;
            }
            var skipSetSelection = true;
            // Blank text that is not the placeholder means the placeholder was deleted. The first
            // such backspace selects the last token and a second one removes the selected token;
            // each time the placeholder is restored.
            if (string.IsNullOrWhiteSpace(text) && text != FakeSpace)
            {
                // probably the user intents to delete a token
                _fakeSpaceSet = true;
                _newTokenTextField.Text = FakeSpace;//remove just a space
                if (_selectedToken != null)
                {
                    RemoveToken(_selectedToken);
                }
                else
                {
                    // no token selected -> select the last one
                    var lastToken = _tokens.LastOrDefault();
                    if (lastToken != null)
                    {
                        _selectedToken = lastToken;
                        UpdateLayout();
                    }
                }
            }
            else
            {
                // Any other typing clears the selection.
                if (_selectedToken != null)
                {
                    _selectedToken = null;
                    UpdateLayout();
                }

                var finalValue = NewToken;

                // Example: "bob " ends in a space and is sent with false. "bo" is not an email per
                // IsEmail and is sent with true. A value that passes IsEmail without a trailing
                // space raises no request.
                var isSpaceEnd = (!string.IsNullOrWhiteSpace(finalValue) && finalValue.LastOrDefault() == ' ');
                if (isSpaceEnd || !finalValue.IsEmail())
                {
                    if (AddNewTokenRequest != null)
                        AddNewTokenRequest(this, new SearchTokenRequest(NewToken, !isSpaceEnd));
                }
                else
                {
                    // For an email-like entry longer than one character, the caret is left where
                    // it is. In every other case it is moved to the end of the text, after the
                    // placeholder.
                    if (_newTokenTextField.Text.Length > 1)
                    {
                        skipSetSelection = false;
                    }
                }
            }

            if (skipSetSelection)
            {
                _newTokenTextField.SetSelection(_newTokenTextField.Text.Length);
            }
            RaiseProperyChanged("NewToken");
                    
        }

        private object GetExistentToken(object token)
        {
            return _tokens.FirstOrDefault(t => TokensAreEqual(t, token));
        }

        /// <summary>
        /// Contacts match by UserId. Anything else matches only by reference, because == on values
        /// typed as object compares references, so two equal but separate strings count as
        /// different tokens.
        /// </summary>
        private bool TokensAreEqual(object token1, object token2)
        {
            var contact1 = token1 as Contact;
            var contact2 = token2 as Contact;
            if(contact1 != null && contact2 != null)
            {
                return contact1.UserId == contact2.UserId;

            }

            return token1 == token2;
        }

        /// <summary>
        /// Raised after each processed text change and on each NewToken set that writes the input.
        /// </summary>
        private void RaiseProperyChanged(string property)
        {
            if (PropertyChanged == null) return;

            PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
