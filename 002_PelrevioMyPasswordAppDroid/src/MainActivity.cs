using System.Linq;
using Android.App;
using Android.OS;
using Pelrevio.MyPasswordApp.Droid.AutoFill;
using Pelrevio.MyPasswordApp.Helpers;
using Pelrevio.MyPasswordApp.Services;
using Xamarin.Forms;

namespace Pelrevio.MyPasswordApp.Droid
{
    /// <summary>
    /// The launcher's activity, and the one the autofill services' intents open: their extras say
    /// whether the app opens as the autofill picker, and for which domain and search tags.
    /// </summary>
    [Activity(Label = "Pelrevio", MainLauncher = true)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // App reads these in its constructor; an intent without them (the launcher's) clears them.
            AppSettings.AutofillSession = Intent.GetBooleanExtra("SelectingPasswordForAutoSelect", false);
            AppSettings.AutofillDomain = Intent.GetStringExtra("AutofillDomain") ?? "";
            AppSettings.AutofillDomainTags = (Intent.GetStringArrayExtra("AutofillTags") ?? new string[0]).ToList();
            AppSettings.IsNewAutofillSession = Intent.GetBooleanExtra("IsNewAutofillSession", false);
            AppSettings.OldAutofillURL = Intent.GetStringExtra("OldAutofillURL") ?? "";

            global::Xamarin.Forms.Forms.Init(this, bundle);
            DependencyService.Register<IDeviceAction, DeviceAction_Android>();
            DependencyService.Register<IKeyboardHelper, KeyboardHelper_Android>();
            LoadApplication(new App());
        }
    }
}
