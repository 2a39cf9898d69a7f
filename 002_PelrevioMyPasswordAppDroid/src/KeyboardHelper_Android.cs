/*
 * Android side of IKeyboardHelper, which MainActivity registers with the DependencyService; it
 * works through the activity that Forms.Init was given.
 */
using Android.App;
using Android.Content;
using Android.Views.InputMethods;
using Pelrevio.MyPasswordApp.Helpers;

namespace Pelrevio.MyPasswordApp.Droid
{
    /// <summary>Hides the soft keyboard of the current activity.</summary>
    public class KeyboardHelper_Android : IKeyboardHelper
    {
        public void HideKeyboard()
        {
            // The cast needs Forms.Context to be an activity.
            var activity = (Activity)Xamarin.Forms.Forms.Context;
            var inputMethodManager = (InputMethodManager)activity.GetSystemService(Context.InputMethodService);
            inputMethodManager.HideSoftInputFromWindow(activity.CurrentFocus?.WindowToken, HideSoftInputFlags.None);
        }
    }
}
