/*
 * Restores the caret position in edit fields after each text change, with a variant for phone
 * number fields. BeforeTextChanged records the old length and the position just after the edit.
 * AfterTextChanged then moves the selection there, clamped to the new length. The two static
 * fields are shared by every field set up this way.
 */
using System;
using System.Linq;
using Android.Widget;
using Android.Text;
using Cirrious.CrossCore;
using Android.Views;
using Android.Content;
using Android.Views.InputMethods;
using Android.OS;
using Android.Graphics;
using Android.App;
using Android.Net;
using Android.Provider;
using Chat.Core.Helpers;

namespace Chat.Droid
{
    public static class TextInputValidationHelper
    {
        private static int _startPos = 0;
        private static int _prevLength = 0;

        public static void InitTextValidation(EditText fieldEditText)
        {
            fieldEditText.BeforeTextChanged += (object sender, Android.Text.TextChangedEventArgs e) =>
            {
                _prevLength = e.Text.Count();
                // Example: typing one character at index 3 gives Start 3 and AfterCount 1, so the
                // caret goes to 4.
                _startPos = (e.Start + e.AfterCount);
            };

            fieldEditText.AfterTextChanged += (object sender, Android.Text.AfterTextChangedEventArgs e) =>
            {
                var edit = sender as EditText;

                if (edit.Text.Length == 0)
                {
                    _startPos = 0;
                    _prevLength = 0;
                    return;
                }
                
                try
                {
                    edit.SetSelection(Math.Min(_startPos, edit.Text.Length));
                }
                catch (Java.Lang.IndexOutOfBoundsException)
                {
                    _startPos = 0;
                    _prevLength = 0;
                }
            };
        }

        public static void InitPhoneValidation(EditText phoneEditText)
        {
            phoneEditText.BeforeTextChanged += (object sender, Android.Text.TextChangedEventArgs e) =>
            {
                _prevLength = e.Text.Count();
                // The stored position is kept when the change starts at index 0, a nonzero
                // position is already stored, and the inserted count is not 2. Otherwise the new
                // position is the end of the inserted text.
                _startPos = e.Start == 0 && _startPos != 0 && e.AfterCount != 2 ? _startPos : (e.Start + e.AfterCount);
            };

            phoneEditText.AfterTextChanged += (object sender, Android.Text.AfterTextChangedEventArgs e) =>
            {
                var edit = sender as EditText;

                if (edit.Text.Length == 0)
                {
                    _startPos = 0;
                    _prevLength = 0;
                    return;
                }

                var currentLength = edit.Text.Length;

                try
                {
                    // When the length is unchanged, as when one character replaces another, the
                    // caret goes one before the stored position, never below 0. Example: replacing
                    // one character at index 2 stores 3, so the caret lands at 2.
                    if (_prevLength == currentLength)
                    {
                        edit.SetSelection(Math.Min(Math.Max(_startPos - 1, 0), edit.Text.Length));
                    }
                    else if (Math.Abs(edit.Text.Length - _prevLength) > 1)
                    {
                        //Handle case when text is changed by pasting formatted phone number
                        edit.SetSelection(edit.Text.Length);
                    }

                    else
                    {
                        // A net change of one character places the caret at the stored position.
                        edit.SetSelection(Math.Min(_startPos, edit.Text.Length));
                    }
                }
                catch (Java.Lang.IndexOutOfBoundsException)
                {
                    _startPos = 0;
                    _prevLength = 0;
                }
            };
        }
    }
}
