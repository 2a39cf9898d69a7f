// Stands in for Xamarin.Android's Mono.Android (the Android SDK cannot be had here), written from
// the app's callers: the binding's runtime helpers.
using System;

namespace Android.Runtime
{
    /// <summary>An object that lives on the Android side; here every Java.Lang.Object.</summary>
    public interface IJavaObject
    {
    }

    public static class Extensions
    {
        /// <summary>Casts an Android object to a bound type or interface; throws if it is not one.</summary>
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject
        {
            if (instance == null)
                return null;
            return instance as TResult
                ?? throw new InvalidCastException($"{instance.GetType().FullName} is not a {typeof(TResult).FullName}");
        }
    }

    /// <summary>The generated Resource classes call this; the stand-in's ids are already final.</summary>
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
