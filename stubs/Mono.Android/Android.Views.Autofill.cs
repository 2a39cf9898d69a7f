// Stands in for Xamarin.Android's Mono.Android (the Android SDK cannot be had here), written from
// the app's callers: the device's autofill settings (whether the app is the chosen autofill
// service), autofill ids and values, and the soft keyboard.
using System.Threading;

namespace Android.Views.Autofill
{
    public sealed class AutofillManager : Java.Lang.Object
    {
        public const string ExtraAssistStructure = "android.view.autofill.extra.ASSIST_STRUCTURE";
        public const string ExtraAuthenticationResult = "android.view.autofill.extra.AUTHENTICATION_RESULT";

        /// <summary>Whether the app is the device's chosen autofill service (the device's to set).</summary>
        public bool HasEnabledAutofillServices { get; set; }

        /// <summary>Autofill is on when a service is chosen; the stand-in has only the app's.</summary>
        public bool IsEnabled => HasEnabledAutofillServices;

        public void DisableAutofillServices() => HasEnabledAutofillServices = false;
    }

    /// <summary>Names one field of the screen being filled.</summary>
    public sealed class AutofillId : Java.Lang.Object
    {
        static int last;
        readonly int id = Interlocked.Increment(ref last);

        public override string ToString() => "AutofillId:" + id;
    }

    public sealed class AutofillValue : Java.Lang.Object
    {
        AutofillValue(string textValue)
        {
            TextValue = textValue;
        }

        public string TextValue { get; }

        public static AutofillValue ForText(string value) => value == null ? null : new AutofillValue(value);
    }
}

namespace Android.Views.InputMethods
{
    public sealed class InputMethodManager : Java.Lang.Object
    {
        /// <summary>Stand-in: whether the soft keyboard is on the screen.</summary>
        public bool SoftInputShown { get; set; }

        /// <summary>Hides the soft keyboard; true if it was shown.</summary>
        public bool HideSoftInputFromWindow(OS.IBinder windowToken, HideSoftInputFlags flags)
        {
            var shown = SoftInputShown;
            SoftInputShown = false;
            return shown;
        }
    }

    [System.Flags]
    public enum HideSoftInputFlags
    {
        None = 0,
    }
}
