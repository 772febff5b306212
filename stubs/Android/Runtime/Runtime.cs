// Part of the Android host stand-in: Android.Runtime (IJavaObject, JniHandleOwnership, attributes).
using System;

namespace Android.Runtime
{
    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2,
        DoNotRegister = 16,
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Constructor | AttributeTargets.Field, AllowMultiple = false)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public RegisterAttribute(string name, string signature, string connector)
        {
            Name = name;
            Signature = signature;
            Connector = connector;
        }

        public string Name { get; }
        public string Signature { get; set; }
        public string Connector { get; set; }
        public bool DoNotGenerateAcw { get; set; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Constructor)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers { get; set; }
        public bool Conditional { get; set; }
    }

    public static class ResourceIdManager
    {
        /// <summary>
        /// Does nothing, whereas in Xamarin.Android this refreshes the Resource id fields of
        /// referenced libraries.
        /// </summary>
        public static void UpdateIdValues()
        {
        }
    }

}

namespace Android.Runtime
{
    public static class Extensions
    {
        /// <summary>The object as TResult (a plain cast here: every object is already its managed type).</summary>
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject => Java.Interop.JavaObjectExtensions.JavaCast<TResult>(instance);
    }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }

        public bool Handled { get; set; }
    }

    /// <summary>Exceptions that escape UI-thread code go to UnhandledExceptionRaiser first (the host raises it).</summary>
    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        /// <summary>Offers the exception to the handlers; true when one marked it handled.</summary>
        public static bool RaiseUnhandled(Exception e)
        {
            var handlers = UnhandledExceptionRaiser;
            if (handlers == null)
            {
                return false;
            }
            var args = new RaiseThrowableEventArgs(e);
            handlers(null, args);
            return args.Handled;
        }
    }

    public static class CharSequence
    {
        public static Java.Lang.ICharSequence[] ArrayFromStringArray(string[] val) => val == null ? null : Array.ConvertAll(val, s => s == null ? null : (Java.Lang.ICharSequence)new Java.Lang.String(s));

        public static string[] ArrayToStringArray(Java.Lang.ICharSequence[] val) => val == null ? null : Array.ConvertAll(val, s => s?.ToString());
    }
}

namespace Java.Interop
{
    public static class JavaObjectExtensions
    {
        /// <summary>The object as TResult (a plain cast here: every object is already its managed type).</summary>
        public static TResult JavaCast<TResult>(this Android.Runtime.IJavaObject instance) where TResult : class, Android.Runtime.IJavaObject
        {
            if (instance == null)
            {
                return null;
            }
            if (instance is TResult result)
            {
                return result;
            }
            throw new System.InvalidCastException($"{instance.GetType().FullName} is not {typeof(TResult).FullName}");
        }
    }
}
