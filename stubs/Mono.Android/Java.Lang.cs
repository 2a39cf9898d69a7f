// Stands in for Xamarin.Android's Mono.Android (the Android SDK cannot be had here), written from
// the app's callers: the Java.Lang types they name.
using System;

namespace Java.Lang
{
    /// <summary>The root of every Android object.</summary>
    public class Object : Android.Runtime.IJavaObject
    {
    }

    public sealed class String : Object
    {
        readonly string value;

        public String(string value)
        {
            this.value = value;
        }

        public String ToLowerCase() => new String(value.ToLowerInvariant());

        public override string ToString() => value;
    }

    /// <summary>A class token, as GetSystemService(Class) takes it.</summary>
    public sealed class Class : Object
    {
        internal Type Type { get; }

        Class(Type type)
        {
            Type = type;
        }

        public static Class FromType(Type type) => new Class(type);
    }

    // The Java exceptions the stand-in throws where Android does.
    public class Exception : System.Exception
    {
        public Exception(string message) : base(message) { }
    }

    public class NullPointerException : Exception
    {
        public NullPointerException(string message) : base(message) { }
    }

    public class IllegalArgumentException : Exception
    {
        public IllegalArgumentException(string message) : base(message) { }
    }

    public class IllegalStateException : Exception
    {
        public IllegalStateException(string message) : base(message) { }
    }
}
