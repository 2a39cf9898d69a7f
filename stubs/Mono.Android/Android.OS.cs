// Stands in for Xamarin.Android's Mono.Android (the Android SDK cannot be had here), written from
// the app's callers: bundles, the device's SDK level, and the small Android.OS types they name.
using System.Collections.Generic;
using Android.Runtime;

namespace Android.OS
{
    /// <summary>Values passed between components, by key.</summary>
    public sealed class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public ICollection<string> KeySet() => values.Keys;

        public void PutBoolean(string key, bool value) => values[key] = value;
        public bool GetBoolean(string key, bool defaultValue) => values.TryGetValue(key, out var v) && v is bool b ? b : defaultValue;

        public void PutString(string key, string value) => values[key] = value;
        public string GetString(string key) => values.TryGetValue(key, out var v) ? v as string : null;

        public void PutStringArray(string key, string[] value) => values[key] = value;
        public string[] GetStringArray(string key) => values.TryGetValue(key, out var v) ? v as string[] : null;

        public void PutParcelable(string key, IParcelable value) => values[key] = value;
        public IParcelable GetParcelable(string key) => values.TryGetValue(key, out var v) ? v as IParcelable : null;
    }

    /// <summary>An object that can travel in an intent's extras.</summary>
    public interface IParcelable : IJavaObject
    {
    }

    /// <summary>A window token.</summary>
    public interface IBinder : IJavaObject
    {
    }

    public sealed class CancellationSignal : Java.Lang.Object
    {
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The device's SDK level; the stand-in device is Android 11 (R), which the device may change.</summary>
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.R;
        }
    }

    public enum BuildVersionCodes
    {
        O = 26,
        R = 30,
    }
}
