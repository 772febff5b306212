// Part of the Android host stand-in: Java.Lang base types (Object, Throwable, Exception, ...).
using System;
using Android.Runtime;

namespace Java.Lang
{
    public class Object : IJavaObject, IDisposable
    {
        private static long nextHandle = 1;
        private IntPtr handle;

        public Object()
        {
            // Handles are numbers from a counter, not JNI references.
            handle = new IntPtr(System.Threading.Interlocked.Increment(ref nextHandle));
        }

        public Object(IntPtr handle, JniHandleOwnership transfer)
        {
            this.handle = handle == IntPtr.Zero ? new IntPtr(System.Threading.Interlocked.Increment(ref nextHandle)) : handle;
        }

        public IntPtr Handle => handle;

        public Class Class => Class.FromType(GetType());

        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            IsDisposed = true;
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public virtual string ToString(int unused) => ToString();

        public static implicit operator Object(string value) => value == null ? null : new String(value);
        public static implicit operator Object(int value) => new Integer(value);
        public static implicit operator Object(long value) => new Long(value);
        public static implicit operator Object(bool value) => new Boolean(value);
        public static implicit operator Object(double value) => new Double(value);
        public static implicit operator Object(float value) => new Float(value);

        public static explicit operator string(Object value) => value?.ToString();
        public static explicit operator int(Object value) => ((Integer)value).Value;
        public static explicit operator long(Object value) => ((Long)value).Value;
        public static explicit operator bool(Object value) => ((Boolean)value).Value;
        public static explicit operator double(Object value) => ((Double)value).Value;
        public static explicit operator float(Object value) => ((Float)value).Value;
    }

    public interface ICharSequence : IJavaObject, System.Collections.Generic.IEnumerable<char>
    {
        char CharAt(int index);
        int Length();
        ICharSequence SubSequenceFormatted(int start, int end);
        string ToString();
    }

    public sealed class String : Object, ICharSequence
    {
        private readonly string value;

        public String(string value)
        {
            this.value = value ?? "";
        }

        public char CharAt(int index) => value[index];

        public int Length() => value.Length;

        public ICharSequence SubSequenceFormatted(int start, int end) => new String(value.Substring(start, end - start));

        public override string ToString() => value;

        public override bool Equals(object obj) => obj is String s && s.value == value;

        public override int GetHashCode() => value.GetHashCode();

        public System.Collections.Generic.IEnumerator<char> GetEnumerator() => value.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => value.GetEnumerator();
    }

    public sealed class Integer : Object
    {
        public Integer(int value) { Value = value; }
        public int Value { get; }
        public int IntValue() => Value;
        public override string ToString() => Value.ToString();
        public override bool Equals(object obj) => obj is Integer i && i.Value == Value;
        public override int GetHashCode() => Value;
    }

    public sealed class Long : Object
    {
        public Long(long value) { Value = value; }
        public long Value { get; }
        public override string ToString() => Value.ToString();
        public override bool Equals(object obj) => obj is Long i && i.Value == Value;
        public override int GetHashCode() => Value.GetHashCode();
    }

    public sealed class Boolean : Object
    {
        public Boolean(bool value) { Value = value; }
        public bool Value { get; }
        public bool BooleanValue() => Value;
        public override string ToString() => Value ? "true" : "false";
        public override bool Equals(object obj) => obj is Boolean i && i.Value == Value;
        public override int GetHashCode() => Value.GetHashCode();
    }

    public sealed class Double : Object
    {
        public Double(double value) { Value = value; }
        public double Value { get; }
        /// <summary>
        /// Whole values print without a decimal point here, so 1.0 gives "1" where Java gives
        /// "1.0"; the same holds for Float.
        /// </summary>
        public override string ToString() => Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public sealed class Float : Object
    {
        public Float(float value) { Value = value; }
        public float Value { get; }
        public override string ToString() => Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public class Class : Object
    {
        private Class(Type type)
        {
            Type = type;
        }

        public Type Type { get; }

        public string Name => Type.FullName;

        public string SimpleName => Type.Name;

        /// <summary>
        /// A new Class is made on each call, so two calls for the same type give distinct objects,
        /// unlike Java's single Class per type.
        /// </summary>
        public static Class FromType(Type type) => new Class(type);

        public Java.Lang.Reflect.Field GetDeclaredField(string name)
        {
            // Without DeclaredOnly this also finds public fields inherited from base classes,
            // which Java's getDeclaredField does not.
            var field = Type.GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
            if (field == null)
            {
                throw new NoSuchFieldException(name);
            }
            return new Java.Lang.Reflect.Field(field);
        }
    }

    public class ClassLoader : Object
    {
    }

    public class Throwable : System.Exception, IJavaObject, IDisposable
    {
        public Throwable()
        {
        }

        public Throwable(string message) : base(message)
        {
        }

        public Throwable(string message, Throwable cause) : base(message, cause)
        {
        }

        public Throwable(IntPtr handle, JniHandleOwnership transfer)
        {
        }

        /// <summary>
        /// Always zero, unlike a Java exception with a live JNI reference.
        /// </summary>
        public IntPtr Handle => IntPtr.Zero;

        public Throwable Cause => InnerException as Throwable;

        public string LocalizedMessage => Message;

        public void Dispose()
        {
        }

        public static Throwable FromException(System.Exception e) => e as Throwable ?? new Throwable(e.Message);
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
        public Exception(string message, Throwable cause) : base(message, cause) { }
        public Exception(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException() { }
        public RuntimeException(string message) : base(message) { }
        public RuntimeException(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
    }

    public class IllegalStateException : RuntimeException
    {
        public IllegalStateException() { }
        public IllegalStateException(string message) : base(message) { }
    }

    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException() { }
        public IllegalArgumentException(string message) : base(message) { }
    }

    public class IndexOutOfBoundsException : RuntimeException
    {
        public IndexOutOfBoundsException() { }
        public IndexOutOfBoundsException(string message) : base(message) { }
    }

    public class NoSuchFieldException : Exception
    {
        public NoSuchFieldException(string message) : base(message) { }
    }

    public class Error : Throwable
    {
        public Error() { }
        public Error(string message) : base(message) { }
    }

    public class OutOfMemoryError : Error
    {
        public OutOfMemoryError() { }
        public OutOfMemoryError(string message) : base(message) { }
    }

    public interface IRunnable : IJavaObject, IDisposable
    {
        void Run();
    }

    public class Runnable : Object, IRunnable
    {
        private readonly Action action;

        public Runnable(Action action)
        {
            this.action = action;
        }

        public virtual void Run() => action?.Invoke();
    }
}

namespace Java.Lang.Reflect
{
    public class Field : Java.Lang.Object
    {
        private readonly System.Reflection.FieldInfo field;

        internal Field(System.Reflection.FieldInfo field)
        {
            this.field = field;
        }

        public bool Accessible { get; set; }

        /// <summary>
        /// Accessible is ignored: private fields are set even when it is false, where Java throws
        /// IllegalAccessException.
        /// </summary>
        public void Set(Java.Lang.Object obj, Java.Lang.Object value) => field.SetValue(field.IsStatic ? null : obj, value);
    }
}
