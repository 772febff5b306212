/*
 * Raises OnBackspaceEvent when the user presses backspace in this text field, including when the
 * keyboard deletes a character through DeleteSurroundingText rather than sending a key event. The
 * field wraps its normal input connection in the nested wrapper and forwards the wrapper's event
 * to its own listeners.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
namespace Chat.Droid.Views.Controls
{
    public class EditTextWithBackspace:EditText
    {
		public event System.Action OnBackspaceEvent;
		public EditTextWithBackspace(Context context) : base(context)
		{ 
		}
		public override IInputConnection OnCreateInputConnection(EditorInfo outAttrs)
		{
			var connection = new EditTextWithBackspaceInputConnection(base.OnCreateInputConnection(outAttrs), true);
			connection.OnBackspaceEvent += () =>
			{
				if(OnBackspaceEvent != null)
				{
					OnBackspaceEvent();
				}
			};
			return connection;
		}
        public class EditTextWithBackspaceInputConnection : InputConnectionWrapper
		{ 
			public event Action OnBackspaceEvent;
		    public EditTextWithBackspaceInputConnection(IInputConnection target, bool mutable) : base(target, mutable)
			{
			}
		    public override bool SendKeyEvent(KeyEvent e)
			{
				// Only the Down half of a Del key raises the event, so one press fires it once,
				// and the key is always passed on to the wrapped connection.
				if(e.Action == KeyEventActions.Down && e.KeyCode == Keycode.Del && OnBackspaceEvent != null)
				{
					OnBackspaceEvent();
				}
				return base.SendKeyEvent(e);
			}
		    public override bool DeleteSurroundingText(int beforeLength, int afterLength)
			{
				// A one-character delete before the cursor is turned into a Del Down then Up, so
				// it raises the event like a real key; Up is sent only if Down returned true.
				if(beforeLength == 1 && afterLength == 0)
				{
                    return SendKeyEvent(new KeyEvent(KeyEventActions.Down, Keycode.Del)) &&
                    SendKeyEvent(new KeyEvent(KeyEventActions.Up, Keycode.Del));
				}
				return base.DeleteSurroundingText(beforeLength, afterLength);
			}
		}
    }
}
