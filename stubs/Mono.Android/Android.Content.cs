// Stands in for Xamarin.Android's Mono.Android (the Android SDK cannot be had here), written from
// the app's callers: contexts (the app's view of the device: its package, installed apps, system
// services and activity starts, shared by every context of the one device), intents and extras.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Views.Accessibility;
using Android.Views.Autofill;
using Android.Views.InputMethods;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";

        // The device's system services, one of each for the whole device.
        static readonly Dictionary<string, Java.Lang.Object> systemServices = new Dictionary<string, Java.Lang.Object>
        {
            ["autofill"] = new AutofillManager(),
            ["accessibility"] = new AccessibilityManager(),
            [InputMethodService] = new InputMethodManager(),
            ["window"] = new WindowManagerImpl(),
        };

        static readonly PackageManager packageManager = new PackageManager();

        /// <summary>Stand-in: every intent given to StartActivity on the device, in order.</summary>
        public static List<Intent> StartedActivities { get; } = new List<Intent>();

        /// <summary>Stand-in: raised for each intent given to StartActivity, after it is recorded.</summary>
        public static event Action<Intent> ActivityStarted;

        /// <summary>The app's package, from its AndroidManifest.xml.</summary>
        public virtual string PackageName => Apk.PackageName;

        public virtual PackageManager PackageManager => packageManager;

        public virtual Context ApplicationContext => Android.App.Application.Context;

        public virtual void StartActivity(Intent intent)
        {
            lock (StartedActivities)
                StartedActivities.Add(intent);
            ActivityStarted?.Invoke(intent);
        }

        /// <summary>"layout_inflater" gives an inflater for this context; the others are the device's.</summary>
        public virtual Java.Lang.Object GetSystemService(string name) =>
            name == "layout_inflater" ? new LayoutInflater(this) : systemServices.GetValueOrDefault(name);

        public Java.Lang.Object GetSystemService(Java.Lang.Class serviceClass) =>
            systemServices.Values.FirstOrDefault(serviceClass.Type.IsInstanceOfType);
    }

    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls)
        {
            PackageName = pkg;
            ClassName = cls;
        }

        public string PackageName { get; }
        public string ClassName { get; }
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x04000000,
        NewTask = 0x10000000,
        NoHistory = 0x40000000,
    }

    public class Intent : Java.Lang.Object
    {
        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        /// <summary>An explicit intent for a component of the app; ClassName is the type's full name.</summary>
        public Intent(Context packageContext, Type type)
        {
            Component = new ComponentName(packageContext.PackageName, type.FullName);
        }

        public string Action { get; set; }
        public ComponentName Component { get; set; }
        public Android.Net.Uri Data { get; set; }
        public ActivityFlags Flags { get; set; }
        public Bundle Extras { get; } = new Bundle();

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, bool value) { Extras.PutBoolean(name, value); return this; }
        public Intent PutExtra(string name, string value) { Extras.PutString(name, value); return this; }
        public Intent PutExtra(string name, string[] value) { Extras.PutStringArray(name, value); return this; }
        public Intent PutExtra(string name, IParcelable value) { Extras.PutParcelable(name, value); return this; }

        public bool GetBooleanExtra(string name, bool defaultValue) => Extras.GetBoolean(name, defaultValue);
        public string GetStringExtra(string name) => Extras.GetString(name);
        public string[] GetStringArrayExtra(string name) => Extras.GetStringArray(name);
        public Java.Lang.Object GetParcelableExtra(string name) => (Java.Lang.Object)Extras.GetParcelable(name);
    }

    /// <summary>What a PendingIntent sends; the stand-in keeps the intent for the device to start.</summary>
    public sealed class IntentSender : Java.Lang.Object
    {
        internal IntentSender(Intent intent)
        {
            Intent = intent;
        }

        /// <summary>Stand-in: the intent the device starts when the sender fires.</summary>
        public Intent Intent { get; }
    }
}

namespace Android.Content.PM
{
    /// <summary>The device's installed apps; the device program installs them by package and label.</summary>
    public class PackageManager : Java.Lang.Object
    {
        /// <summary>Stand-in: installed packages and their labels.</summary>
        public Dictionary<string, string> InstalledApps { get; } = new Dictionary<string, string>();

        public ApplicationInfo GetApplicationInfo(string packageName, PackageInfoFlags flags) =>
            InstalledApps.ContainsKey(packageName)
                ? new ApplicationInfo { PackageName = packageName }
                : throw new NameNotFoundException(packageName);

        public string GetApplicationLabel(ApplicationInfo info) =>
            InstalledApps.TryGetValue(info.PackageName, out var label) ? label : info.PackageName;

        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }
    }

    public class ApplicationInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
    }

    [Flags]
    public enum PackageInfoFlags
    {
    }
}
