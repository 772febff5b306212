// Part of the Android host stand-in: input method, telephony, window manager and media pieces the app names.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.Views.InputMethods
{
    public enum ImeAction
    {
        Unspecified = 0,
        None = 1,
        Go = 2,
        Search = 3,
        Send = 4,
        Next = 5,
        Done = 6,
        Previous = 7,
        ImeNull = 0,
        ImeMaskAction = 255,
    }

    [Flags]
    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1,
        NotAlways = 2,
    }

    [Flags]
    public enum ShowFlags
    {
        Implicit = 1,
        Forced = 2,
    }

    [Flags]
    public enum ShowSoftInputFlags
    {
        None = 0,
        Implicit = 1,
        Forced = 2,
    }

    public class EditorInfo : Java.Lang.Object
    {
        public ImeAction ImeOptions { get; set; }
    }

    public interface IInputConnection : IJavaObject
    {
        bool SendKeyEvent(KeyEvent e);

        bool DeleteSurroundingText(int beforeLength, int afterLength);
    }

    public class InputConnectionWrapper : Java.Lang.Object, IInputConnection
    {
        private readonly IInputConnection target;

        public InputConnectionWrapper(IInputConnection target, bool mutable)
        {
            this.target = target;
        }

        public virtual bool SendKeyEvent(KeyEvent e) => target?.SendKeyEvent(e) ?? false;

        public virtual bool DeleteSurroundingText(int beforeLength, int afterLength) => target?.DeleteSurroundingText(beforeLength, afterLength) ?? false;
    }

    /// <summary>The keyboard's link to a text field: Del deletes before the cursor (or the selection).</summary>
    internal sealed class TextInputConnection : Java.Lang.Object, IInputConnection
    {
        private readonly Android.Widget.EditText field;

        public TextInputConnection(Android.Widget.EditText field)
        {
            this.field = field;
        }

        public bool SendKeyEvent(KeyEvent e)
        {
            if (e.Action == KeyEventActions.Down && e.KeyCode == Keycode.Del)
            {
                var (start, end) = (field.SelectionStart, field.SelectionEnd);
                return start != end ? Delete(start, end) : Delete(start - 1, start);
            }
            return true;
        }

        public bool DeleteSurroundingText(int beforeLength, int afterLength)
        {
            var text = field.Text ?? "";
            var (start, end) = (field.SelectionStart, field.SelectionEnd);
            var removedBefore = Math.Min(beforeLength, start);
            field.Text = text.Substring(0, start - removedBefore) + text.Substring(start, end - start) + text.Substring(Math.Min(text.Length, end + afterLength));
            field.SetSelection(start - removedBefore, end - removedBefore);
            return true;
        }

        private bool Delete(int start, int end)
        {
            if (start < 0)
            {
                return true;
            }
            var text = field.Text ?? "";
            field.Text = text.Remove(start, end - start);
            field.SetSelection(start);
            return true;
        }
    }

    /// <summary>The soft keyboard: shown and hidden as state only.</summary>
    public class InputMethodManager : Java.Lang.Object
    {
        internal static readonly InputMethodManager Instance = new InputMethodManager();

        public bool IsAcceptingText => KeyboardShown;

        /// <summary>Whether the app last asked to show the keyboard.</summary>
        public bool KeyboardShown { get; private set; }

        public static InputMethodManager FromContext(Context context) => (InputMethodManager)context.GetSystemService(Context.InputMethodService);

        /// <summary>
        /// The view and flags are ignored and the call always reports success. The hide and toggle
        /// calls likewise ignore their token and flags.
        /// </summary>
        public bool ShowSoftInput(View view, ShowFlags flags)
        {
            KeyboardShown = true;
            return true;
        }

        public bool ShowSoftInput(View view, ShowSoftInputFlags flags)
        {
            KeyboardShown = true;
            return true;
        }

        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
        {
            var was = KeyboardShown;
            KeyboardShown = false;
            return was;
        }

        public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags) => KeyboardShown = !KeyboardShown;

        public bool IsActive(View view) => view != null && view.IsFocused;

        /// <summary>
        /// This always reports true, whatever is focused.
        /// </summary>
        public bool IsActive() => true;
    }
}

namespace Android.Telephony
{
    /// <summary>A GSM phone with no SIM: country codes are empty. Its call state is the host's (<see cref="PhoneHardware"/>).</summary>
    public class TelephonyManager : Java.Lang.Object
    {
        private readonly PhoneHardware phone;

        internal TelephonyManager(PhoneHardware phone)
        {
            this.phone = phone;
        }

        public string NetworkCountryIso => "";

        public string SimCountryIso => "";

        /// <summary>
        /// The value is fixed empty, as the country codes are.
        /// </summary>
        public string NetworkOperatorName => "";

        public PhoneType PhoneType => PhoneType.Gsm;

        public CallState CallState => Phone.CallState;

        /// <summary>With CallState the listener hears the current state at once, then each change; with None it hears nothing more.</summary>
        public void Listen(PhoneStateListener listener, [GeneratedEnum] PhoneStateListenerFlags events) => Phone.Listen(listener, events);

        /// <summary>
        /// The phone of the host that runs now: a manager that an app of an earlier host in this process kept (in a static)
        /// serves the new one, as the app's new process would have a manager of its own.
        /// </summary>
        private PhoneHardware Phone => AndroidHost.Current?.Phone ?? phone;
    }

    public class PhoneStateListener : Java.Lang.Object
    {
        public virtual void OnCallStateChanged([GeneratedEnum] CallState state, string incomingNumber)
        {
        }
    }

    [Flags]
    public enum PhoneStateListenerFlags
    {
        None = 0,
        CallState = 32,
    }

    public enum PhoneType
    {
        None = 0,
        Gsm = 1,
        Cdma = 2,
        Sip = 3,
    }

    public enum CallState
    {
        Idle = 0,
        Ringing = 1,
        Offhook = 2,
    }
}

namespace Android.App
{
    internal sealed class WindowManager : Java.Lang.Object, IWindowManager
    {
        private readonly List<View> views = new List<View>();

        public Display DefaultDisplay { get; } = new Display();

        public void AddView(View view, ViewGroup.LayoutParams @params) => views.Add(view);

        /// <summary>
        /// An unknown view is ignored here, and UpdateViewLayout accepts a view that was never
        /// added, where Android throws IllegalArgumentException for both.
        /// </summary>
        public void RemoveView(View view) => views.Remove(view);

        public void UpdateViewLayout(View view, ViewGroup.LayoutParams @params) => view.LayoutParameters = @params;
    }
}

namespace Android.Media
{
    public enum AudioUsageKind
    {
        Unknown = 0,
        Media = 1,
        VoiceCommunication = 2,
        Alarm = 4,
        Notification = 5,
        NotificationRingtone = 6,
        NotificationCommunicationRequest = 7,
        NotificationCommunicationInstant = 8,
        NotificationCommunicationDelayed = 9,
        NotificationEvent = 10,
    }

    public enum AudioContentType
    {
        Unknown = 0,
        Speech = 1,
        Music = 2,
        Movie = 3,
        Sonification = 4,
    }

    public class AudioAttributes : Java.Lang.Object
    {
        internal AudioAttributes(AudioUsageKind usage, AudioContentType contentType)
        {
            Usage = usage;
            ContentType = contentType;
        }

        public AudioUsageKind Usage { get; }

        public AudioContentType ContentType { get; }

        public class Builder : Java.Lang.Object
        {
            private AudioUsageKind usage;
            private AudioContentType contentType;

            public Builder SetUsage([GeneratedEnum] AudioUsageKind usage)
            {
                this.usage = usage;
                return this;
            }

            public Builder SetContentType([GeneratedEnum] AudioContentType contentType)
            {
                this.contentType = contentType;
                return this;
            }

            public AudioAttributes Build() => new AudioAttributes(usage, contentType);
        }
    }
}
