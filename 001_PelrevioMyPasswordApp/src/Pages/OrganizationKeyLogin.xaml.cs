/*
 * A login page that takes an organization key in place of a username and password. The SSO code,
 * data center and country are passed to the constructor and kept in fields until the login button
 * combines them with the typed key and hands the result to LoginHelper.Login. Revealing the key
 * may first require re-authentication, and the back button swaps the whole main page.
 */
namespace Pelrevio.MyPasswordApp.Pages {
    using System;
    using Pelrevio.MyPasswordApp.Models;
    using Pelrevio.MyPasswordApp.Helpers;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrganizationKeyLogin : ContentPage {

        private string ssoCode;
        private string dataCenter;
        private string selectedCountry;

        public OrganizationKeyLogin(string ssoCode, string dataCenter, string selectedCountry) {
            InitializeComponent();
            // The login handler builds its own UserLogin from the entry text and does not read
            // this bound instance.
            BindingContext = new UserLogin();
            this.ssoCode = ssoCode;
            this.dataCenter = dataCenter;
            this.selectedCountry = selectedCountry;
        }

        private async void btnLogin_Clicked(object sender, EventArgs e) {
            try {
                if (string.IsNullOrEmpty(tbxPassphrase.Text)) {
                    await DisplayAlert("Failed to Authenticate", "Organization Key is required.", "OK");
                    return;
                }

                // Only the key is collected, so Username is a fixed literal.
                UserLogin userLogin = new UserLogin() { Country = selectedCountry, Datacenter = dataCenter, Passphrase = tbxPassphrase.Text, Username = "placeholder" };
                await LoginHelper.Login(userLogin, cbxRememberMe.IsToggled, ssoCode);
            }
            catch (Exception) {
                // PopModalAsync throws on an empty modal stack, hence the count check before
                // closing any open modal.
                if (Navigation.ModalStack.Count > 0)
                    await Navigation.PopModalAsync();
                await DisplayAlert("Failed to authenticate", "", "OK");
            }
        }

        private async void CbxShowPhrase_PropertyChanged(object sender, EventArgs e) {
            // Re-authentication is asked only when the session is unauthenticated, a key is typed
            // and a stored login exists; if it fails, visibility stays unchanged.
            if (!AuthenticationService.IsAuthenticated && !string.IsNullOrEmpty(tbxPassphrase.Text) && AppSettings.StoredUserLogin != null) {
                // Prompt for Authentication again to avoid Biometric loop
                var didAuth = await AuthenticationService.Authenticate();
                if (!didAuth) {
                    return;
                }
            }

            // The glyph is chosen from the state before the flip below.
            if (tbxPassphrase.IsPassword) {
                toglPhraseButton.Text = "\uF070";
            }
            else {
                toglPhraseButton.Text = "\uF06E";
            }

            tbxPassphrase.IsPassword = !tbxPassphrase.IsPassword;
        }

        private void btnBack_Clicked(object sender, EventArgs e) {
            // Replacing MainPage drops this page and its navigation stack.
            Application.Current.MainPage = new LoginChoiceDialog();
        }
    }
}
