// Stand-in for Java.Lang, Java.Util, Java.Math and Java.Interop as Xamarin.Android binds them: plain .NET
// objects with no Java peer behind them.
using System;
using Android.Runtime;

namespace Java.Lang
{
    /// <summary>The base of every bound Java class; here a plain object whose handle is never used.</summary>
    public class Object : IJavaObject, IDisposable
    {
        public Object()
        {
        }

        public Object(IntPtr aHandle, JniHandleOwnership aTransfer)
        {
            Handle = aHandle;
        }

        public IntPtr Handle { get; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool aDisposing)
        {
        }

        public static implicit operator Object(string aValue) => aValue == null ? null : new String(aValue);
        public static implicit operator Object(int aValue) => new Boxed(aValue);
        public static implicit operator Object(long aValue) => new Boxed(aValue);
        public static implicit operator Object(bool aValue) => new Boxed(aValue);
        public static implicit operator Object(float aValue) => new Boxed(aValue);
        public static implicit operator Object(double aValue) => new Boxed(aValue);
        public static explicit operator string(Object aValue) => aValue?.ToString();
        public static explicit operator int(Object aValue) => System.Convert.ToInt32(((Boxed)aValue).Value);
    }

    /// <summary>A .NET value held where Java would box it (Integer, Boolean ...).</summary>
    public class Boxed : Object
    {
        public Boxed(object aValue)
        {
            Value = aValue;
        }

        public object Value { get; }

        public override string ToString() => Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture);
        public override bool Equals(object aOther) => aOther is Boxed b && Equals(Value, b.Value);
        public override int GetHashCode() => Value?.GetHashCode() ?? 0;
    }

    public interface ICharSequence : IJavaObject
    {
    }

    public class String : Object, ICharSequence
    {
        private readonly string iValue;

        public String(string aValue)
        {
            iValue = aValue ?? "";
        }

        /// <summary>Java's format (%s, %d, %1$s ...) over the arguments' text.</summary>
        public static string Format(string aFormat, params Object[] aArgs)
        {
            int next = 0;
            return System.Text.RegularExpressions.Regex.Replace(aFormat, "%(?:(\\d+)\\$)?[sdf]|%%", m =>
                m.Value == "%%" ? "%" : aArgs[m.Groups[1].Success ? int.Parse(m.Groups[1].Value) - 1 : next++]?.ToString());
        }

        public override string ToString() => iValue;
        public override bool Equals(object aOther) => aOther is String s && s.iValue == iValue;
        public override int GetHashCode() => iValue.GetHashCode();
    }

    /// <summary>Java exceptions are .NET exceptions, as in Xamarin.</summary>
    public class Throwable : System.Exception
    {
        public Throwable()
        {
        }

        public Throwable(string aMessage) : base(aMessage)
        {
        }
    }

    public class Exception : Throwable
    {
        public Exception()
        {
        }

        public Exception(string aMessage) : base(aMessage)
        {
        }
    }

    public interface IRunnable : IJavaObject
    {
        void Run();
    }
}

namespace Java.Util
{
    /// <summary>A point in time.</summary>
    public class Date : Java.Lang.Object
    {
        public Date()
        {
            Value = DateTime.UtcNow;
        }

        public Date(int aYear, int aMonth, int aDay)
        {
            Value = new DateTime(aYear, aMonth, aDay, 0, 0, 0, DateTimeKind.Utc);
        }

        public DateTime Value { get; }
    }

    public class Locale : Java.Lang.Object
    {
        public static Locale Default => new Locale();
        public string Language => System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
    }

    public class LinkedHashMap : Java.Lang.Object
    {
    }
}

namespace Java.Math
{
    public class BigInteger : Java.Lang.Object
    {
        public static readonly BigInteger One = new BigInteger(1);

        public BigInteger(long aValue)
        {
            Value = aValue;
        }

        public long Value { get; }
    }
}

namespace Java.Interop
{
    public interface IJavaPeerable
    {
    }

    /// <summary>Marks a method Java calls by name (e.g. a layout's android:onClick).</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ExportAttribute : Attribute
    {
        public ExportAttribute(string aName = null)
        {
        }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2,
    }

    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    /// <summary>Gives a class or member its Java name; Fragment.Instantiate finds classes by it.</summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string aName)
        {
            Name = aName;
        }

        public RegisterAttribute(string aName, string aSignature, string aConnector) : this(aName)
        {
        }

        public string Name { get; }
        public bool DoNotGenerateAcw { get; set; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class PreserveAttribute : Attribute
    {
        public bool AllMembers { get; set; }
        public bool Conditional { get; set; }
    }

    public static class Extensions
    {
        /// <summary>Java's checked cast: here a plain .NET cast.</summary>
        public static TResult JavaCast<TResult>(this IJavaObject aInstance) where TResult : class, IJavaObject
        {
            return aInstance == null ? null : (TResult)aInstance;
        }
    }
}
