// Stands in for Xamarin.Android's Mono.Android (the Android SDK cannot be had here), written from
// the app's callers: activities (their intent, result and finishing, which the device reads),
// services, the application context, pending intents and the manifest attributes.
using System;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public class Activity : Context
    {
        /// <summary>The intent that started the activity; the device sets it before OnCreate.</summary>
        public Intent Intent { get; set; }

        /// <summary>The view holding input focus, if any (the device's to set).</summary>
        public View CurrentFocus { get; set; }

        public bool IsFinishing { get; private set; }

        /// <summary>Stand-in: the result given to SetResult (Canceled until then), for the device to read.</summary>
        public Result ResultCode { get; private set; } = Result.Canceled;

        /// <summary>Stand-in: the data given to SetResult.</summary>
        public Intent ResultData { get; private set; }

        // Called by the device through Instrumentation, as Android does.
        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected internal virtual void OnResume()
        {
        }

        protected internal virtual void OnPause()
        {
        }

        protected internal virtual void OnDestroy()
        {
        }

        /// <summary>The back key; by default it finishes the activity.</summary>
        public virtual void OnBackPressed() => Finish();

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public void Finish() => IsFinishing = true;

        public void FinishAndRemoveTask() => IsFinishing = true;
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1,
    }

    /// <summary>What the system uses to drive an activity's lifecycle; the device program calls it.</summary>
    public class Instrumentation : Java.Lang.Object
    {
        public void CallActivityOnCreate(Activity activity, Bundle icicle) => activity.OnCreate(icicle);

        public void CallActivityOnResume(Activity activity) => activity.OnResume();

        public void CallActivityOnPause(Activity activity) => activity.OnPause();

        public void CallActivityOnDestroy(Activity activity) => activity.OnDestroy();

        /// <summary>Stand-in: the system's call that an accessibility service is bound.</summary>
        public void CallServiceOnServiceConnected(Android.AccessibilityServices.AccessibilityService service) => service.OnServiceConnected();
    }

    /// <summary>The app's process-wide context.</summary>
    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public abstract class Service : Context
    {
        public virtual void OnCreate()
        {
        }

        public virtual void OnDestroy()
        {
        }
    }

    public sealed class PendingIntent : Java.Lang.Object
    {
        PendingIntent(Intent intent)
        {
            IntentSender = new IntentSender(intent);
        }

        public IntentSender IntentSender { get; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent(intent);
    }

    [Flags]
    public enum PendingIntentFlags
    {
        Mutable = 0x02000000,
        UpdateCurrent = 0x08000000,
    }

    // Manifest entries, as the build would write them into AndroidManifest.xml.
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public bool Exported { get; set; }
        public string Permission { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class MetaDataAttribute : Attribute
    {
        public MetaDataAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public string Resource { get; set; }
    }
}
