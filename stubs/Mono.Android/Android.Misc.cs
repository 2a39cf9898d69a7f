// Stands in for Xamarin.Android's Mono.Android (the Android SDK cannot be had here), written from
// the app's callers: the small types of Android.Net, Android.Text, Android.Graphics, Android.Util
// and Android.Manifest that they name.
using System;

namespace Android.Net
{
    /// <summary>
    /// Keeps the small values the app names: a Uri that stores the text it was parsed from and
    /// returns it from ToString, input-type flags, a settable Rect, a pair of two objects and the
    /// autofill binding permission name.
    /// </summary>
    public sealed class Uri : Java.Lang.Object
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => text;
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        ClassText = 0x1,
        ClassNumber = 0x2,
        NumberVariationPassword = 0x10,
        TextVariationPassword = 0x80,
        TextVariationWebPassword = 0xe0,
    }
}

namespace Android.Graphics
{
    public sealed class Rect : Java.Lang.Object
    {
        public Rect()
        {
        }

        public Rect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Left { get; set; }
        public int Top { get; set; }
        public int Right { get; set; }
        public int Bottom { get; set; }

        public void Set(Rect src)
        {
            Left = src.Left;
            Top = src.Top;
            Right = src.Right;
            Bottom = src.Bottom;
        }
    }

    public enum Format
    {
        Translucent = -3,
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
    }
}

namespace Android.Util
{
    public class Pair : Java.Lang.Object
    {
        public Pair(Java.Lang.Object first, Java.Lang.Object second)
        {
            First = first;
            Second = second;
        }

        public Java.Lang.Object First { get; }
        public Java.Lang.Object Second { get; }
    }
}

namespace Android
{
    public sealed class Manifest
    {
        public sealed class Permission
        {
            public const string BindAutofillService = "android.permission.BIND_AUTOFILL_SERVICE";
        }
    }
}
