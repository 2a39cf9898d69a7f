/*
 * Shows two switches that mirror whether the device autofill service and the accessibility-based
 * legacy autofill are active, and opens the matching system settings page when the user acts on
 * one. These settings are changed outside the app, so the page re-reads both states when it is
 * built, each time it appears, and every two seconds for up to a minute after that.
 */
namespace Pelrevio.MyPasswordApp.Pages
{
    using Pelrevio.MyPasswordApp.Services;
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AndroidAutofillSettings : ContentPage
    {
        private DateTime TimerStart = new DateTime();
        /// <summary>
        /// True only while UpdateEnabled writes IsToggled, which raises the switch events; the
        /// handlers check it so a refresh never opens a settings page.
        /// </summary>
        private bool CurrentlySettingToggleState;

        public AndroidAutofillSettings()
        {
            InitializeComponent();
            UpdateEnabled();
        }

        protected override void OnAppearing()
        {
            UpdateEnabled();
            // Restarting the clock here gives the polling a fresh one-minute window on each
            // appearance.
            TimerStart = DateTime.Now;
            Device.StartTimer(new TimeSpan(0, 0, 2), () =>
            {
                // Only check for a certain amount of time
                if (DateTime.Now - TimerStart > TimeSpan.FromMinutes(1))
                    return false;
                UpdateEnabled();
                // Returning true schedules the next two-second check.
                return true;
            });
        }

        private void UpdateEnabled()
        {
            CurrentlySettingToggleState = true;
            btnOpenAutofillSettings.IsToggled = DependencyService.Get<IDeviceAction>().AutofillEnabled();
            btnOpenAccessibilityServiceSettings.IsToggled = AppSettings.OldAutofillActive;
            CurrentlySettingToggleState = false;
        }

        private void btnOpenAutofillSettings_Clicked(object sender, EventArgs e)
        {
            // Acts the same for on and off, since the actual change happens in the system page and
            // the polling picks it up.
            if (!CurrentlySettingToggleState)
                DependencyService.Get<IDeviceAction>().OpenAutofillSettingsPage();
        }

        private async void btnOpenAccessibilityServiceSettings_Toggled(object sender, ToggledEventArgs e)
        {
            if (!CurrentlySettingToggleState)
            {
                // Enabling legacy autofill first needs the user to accept the disclosure;
                // disabling goes straight to the settings page.
                if (AppSettings.OldAutofillActive == false)
                {
                    if (await DisplayAlert("Info", "The Pelrevio App uses the AccessibilityService API via the Legacy Autofill option. We use the AccessibilityService API to provide Autofill functionality for older devices to fill usernames and passwords stored in Pelrevio into websites and application on your device.", "Allow", "Not Now"))
                        DependencyService.Get<IDeviceAction>().OpenAccessibilitySettingsPage();
                }
                else
                {
                    DependencyService.Get<IDeviceAction>().OpenAccessibilitySettingsPage();
                }
            }
        }
    }
}
