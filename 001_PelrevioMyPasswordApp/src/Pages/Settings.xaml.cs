/*
 * A settings page that reads and writes stored app settings and lets the user log out, reset
 * settings, pick a credential sort order and an extra security mode, and open the autofill setup
 * page for the current platform. Every handler reads and writes AppSettings directly, and the page
 * is its own BindingContext, so its bool properties pass straight through to AppSettings. Logout
 * and reset both clear DataStore and any autofill data, then replace Application.Current.MainPage.
 * A new security mode is accepted only after a fresh authentication.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Pelrevio.MyPasswordApp.Models;
using Pelrevio.MyPasswordApp.Services;

namespace Pelrevio.MyPasswordApp.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Settings : ContentPage
    {
        /// <summary>
        /// Evaluated once per page instance, before the constructor body runs; it sets whether the
        /// autofill button is visible.
        /// </summary>
        private bool CanUseAutofillService = DependencyService.Get<IDeviceAction>().CanUseAutofill();

        public Settings()
        {
            InitializeComponent();
            // With the page as BindingContext, XAML bindings reach URLAlwaysCopyPassword and
            // PersistLogin, which keep no local copy.
            BindingContext = this;
            // Setting SelectedItem may raise SelectedIndexChanged; the handlers return early when
            // the item equals the stored setting, so this first sync does not trigger
            // authentication.
            pickerAdditionalSecurity.SelectedItem = AppSettings.SecurityOption;
            pickerCredentialSortOption.SelectedItem = AppSettings.CredentialSortOption;

            btnTurnAutofillOn.IsVisible = CanUseAutofillService;
        }

        public bool URLAlwaysCopyPassword
        {
            get
            {
                return AppSettings.URLAlwaysCopyPassword;
            }
            set
            {
                AppSettings.URLAlwaysCopyPassword = value;
            }
        }

        public bool PersistLogin
        {
            get
            {
                return AppSettings.ApiKeyPersisted;
            }
            set
            {
                AppSettings.ApiKeyPersisted = value;
            }
        }

        private void HandleBackTapped(object sender)
        {
            Navigation.PopAsync();
        }

        private void btnLogout_Clicked(object sender, System.EventArgs e)
        {
            // The stored login is read before DataStore.Reset, and it decides which login page the
            // user is sent to.
            var userLogin = AppSettings.StoredUserLogin;
            DataStore.Reset();
            var autofillService = DependencyService.Get<IDeviceAction>();
            if (autofillService.AutofillEnabled())
            {
                autofillService.ClearAutofillData();
            }
            // An empty or null stored password marks a personal-key user, for example Password ""
            // gives true and leads to LoginChoiceDialog.
            bool personalKeyUser = string.IsNullOrEmpty(userLogin.Password) ? true : false;
            // When RememberMe and LoggedIn both hold, the login is kept with its password blanked
            // so LoginDialog can be prefilled; otherwise the stored login and tokens are dropped
            // and an empty UserLogin is used.
            if (AppSettings.RememberMe && AppSettings.LoggedIn)
            {
                userLogin.Password = "";
                AppSettings.StoredUserLogin = userLogin;
            }
            else
            {
                AppSettings.StoredUserLogin = null;
                AppSettings.ApiTokens = null;
                userLogin = new UserLogin();
            }
            
            // Both branches end with an empty ApiTokens instance, even after the else branch set
            // it to null.
            AppSettings.ApiTokens = new ApiTokens();
            AppSettings.LoggedIn = false;
            // Replacing MainPage instead of pushing a page leaves no way to navigate back to this
            // page.
            if (personalKeyUser)
            {
                Application.Current.MainPage = new LoginChoiceDialog();
            }
            else
            {
                var loginDialog = new LoginDialog();
                loginDialog.LoginUserItem = userLogin;
                Application.Current.MainPage = loginDialog;
            }
        }

        private async void btnResetSettings_Clicked(object sender, System.EventArgs e)
        {
            // Choosing Cancel leaves every setting and stored item unchanged.
            bool answer = await DisplayAlert("Reset Settings", "This will set your custom settings back to defaults and you will have to re-login and choose new authentication method.", "OK", "Cancel");
            if (answer)
            {
                DataStore.Reset();
                AppSettings.ResetSettings();
                var autofillService = DependencyService.Get<IDeviceAction>();
                if (autofillService.AutofillEnabled())
                {
                    autofillService.ClearAutofillData();
                }
                // The picker is synced to the reset option, and the early return in its change
                // handler keeps this from prompting authentication.
                pickerAdditionalSecurity.SelectedItem = AppSettings.SecurityOption;
                var loginDialog = new LoginDialog();
                Application.Current.MainPage = loginDialog;
            }
        }

        private void pickerCredentialSortOption_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (pickerCredentialSortOption.SelectedItem.ToString() == AppSettings.CredentialSortOption)
            {
                return;
            }
            AppSettings.CredentialSortOption = pickerCredentialSortOption.SelectedItem.ToString();
        }

        private async void pickerAdditionalSecurity_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (pickerAdditionalSecurity.SelectedItem.ToString() == AppSettings.SecurityOption)
            {
                return;
            }

            // The flag is cleared before Authenticate is awaited, so this change depends on the
            // result of this call.
            AuthenticationService.IsAuthenticated = false;
            var result = await AuthenticationService.Authenticate();
            if (result)
            {
                if (pickerAdditionalSecurity.SelectedItem.ToString() == "TouchID/FaceID")
                {
                    var task = System.Threading.Tasks.Task.Run(() => Plugin.Fingerprint.CrossFingerprint.Current.IsAvailableAsync(false));
                    // Wait holds this handler until the availability check finishes; a false
                    // result puts the picker back to the stored option.
                    task.Wait();
                    if (!task.Result)
                    {
                        await DisplayAlert("Touch/Face ID not Available", "Touch/Face ID is not available on this device. Please select a different mode...", "OK");
                        pickerAdditionalSecurity.SelectedItem = AppSettings.SecurityOption;
                        return;
                    }
                    // For Touch/Face ID, SecurityOption is written only after the availability
                    // check passes.
                    AppSettings.SecurityOption = pickerAdditionalSecurity.SelectedItem.ToString();
                }
                else if (pickerAdditionalSecurity.SelectedItem.ToString() == "PIN")
                {
                    // For PIN this handler does not write SecurityOption; it shows PINDialog
                    // modally with IsAuthenticating false.
                    var pinDialog = new PINDialog()
                    {
                        IsAuthenticating = false
                    };
                    await Navigation.PushModalAsync(pinDialog);
                }
                else if (pickerAdditionalSecurity.SelectedItem.ToString() == "None")
                {
                    AppSettings.SecurityOption = "None";
                }
            }
            else
            {
                await DisplayAlert("Not Authorized", "Authorization is required to make this change.", "OK");
                // Putting the picker back re-enters this handler, which then returns at the
                // equality check.
                pickerAdditionalSecurity.SelectedItem = AppSettings.SecurityOption;
            }
        }

        private void switchURLAlwaysCopyPassword_Toggled(object sender, ToggledEventArgs e)
        {
            // Writes the same setting as the URLAlwaysCopyPassword property.
            AppSettings.URLAlwaysCopyPassword = switchURLAlwaysCopyPassword.IsToggled;
        }

        protected override void OnAppearing()
        {
            // The switch is refreshed each time the page appears; setting IsToggled may raise
            // Toggled, which writes the same value back.
            switchURLAlwaysCopyPassword.IsToggled = AppSettings.URLAlwaysCopyPassword;
        }

        private void btnTurnAutofillOn_Clicked(object sender, System.EventArgs e)
        {
            ContentPage autofillPage;
            // Any platform other than iOS gets the Android page.
            if (Device.RuntimePlatform == Device.iOS)
            {
                autofillPage = new iOSAutofillSettings();
            }
            else
            {
                autofillPage = new AndroidAutofillSettings();
            }
            autofillPage.Title = "Autofill Settings";
            Navigation.PushAsync(autofillPage);
        }
    }
}
