// Stands in for Xamarin.Android's Mono.Android (the Android SDK cannot be had here): the installed
// app's package as the device reads it. On Android it is the APK; here it is the loaded assembly
// that embeds the app's AndroidManifest.xml (logical name "AndroidManifest.xml") and its resource
// files ("Resources/layout/NAME.xml"), and that holds the app's generated Resource class, whose
// Layout and Id constants name those files and the views' ids.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Android.Content
{
    internal static class Apk
    {
        static Assembly assembly;
        static string packageName;

        static Assembly Assembly => assembly ??=
            AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => !a.IsDynamic && a.GetManifestResourceInfo("AndroidManifest.xml") != null)
            ?? throw new InvalidOperationException("No loaded assembly embeds the app's AndroidManifest.xml");

        public static string PackageName => packageName ??= (string)XDocument.Load(Open("AndroidManifest.xml")).Root.Attribute("package");

        public static Stream Open(string name) =>
            Assembly.GetManifestResourceStream(name) ?? throw new FileNotFoundException("Not in the app's package: " + name);

        /// <summary>The name of a resource id of a kind ("Layout", "Id") in the app's Resource class.</summary>
        public static string ResourceName(string kind, int id) =>
            ResourceFields(kind).FirstOrDefault(f => (int)f.GetValue(null) == id)?.Name
            ?? throw new InvalidOperationException($"No {kind} resource with id 0x{id:x8}");

        public static int ResourceId(string kind, string name) =>
            (int)(ResourceFields(kind).FirstOrDefault(f => f.Name == name)
                ?? throw new InvalidOperationException($"No {kind} resource named {name}")).GetValue(null);

        static FieldInfo[] ResourceFields(string kind) =>
            Assembly.GetTypes().First(t => t.Name == "Resource" && !t.IsNested)
                .GetNestedType(kind).GetFields(BindingFlags.Public | BindingFlags.Static);
    }
}
