/*
 * Shows the SSO login page for the chosen data center in a web view, then watches its navigations
 * for the redirect URL and uses the code in that URL to log in. The constructor works out both
 * URLs before it hooks up the navigation handler. With a stored passphrase it tries a direct
 * login. Without one, or when that login fails with remember-me on and a passphrase saved, it
 * opens the organization key screen.
 */
using Pelrevio.MyPasswordApp.Helpers;
using Pelrevio.MyPasswordApp.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pelrevio.MyPasswordApp.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SSOWebPage : ContentPage
    {
        /// <summary>
        /// Matched as a substring of each navigation URL to spot the end of the SSO flow.
        /// </summary>
        string redirectUrl;
        string ssoLoginPageUrl;
        string dataCenter;
        string countryName;

        public SSOWebPage(string dataCenter, string countryName)
        {
            this.dataCenter = dataCenter;
            this.countryName = countryName;
            InitializeComponent();
            BindingContext = new UserLogin();
            ssoLoginPageUrl = SSOHelper.GetSSOLoginPage(dataCenter);
            redirectUrl = SSOHelper.GetRedirectURL(ssoLoginPageUrl);

            // The alert is not awaited, so construction goes on and the web view is still given
            // the source.
            if (string.IsNullOrEmpty(ssoLoginPageUrl) || string.IsNullOrEmpty(redirectUrl))
            {
                Application.Current.MainPage.DisplayAlert("Failed to load SSO login page", $"Re-select datacenter and try again", "OK");
            }
            webPage.Source = ssoLoginPageUrl;
            webPage.Navigating += SSOWebView_Navigating;
        }

        async void SSOWebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            if (e.Url.Contains(redirectUrl))
            {
                // Cancelling keeps the web view from loading the redirect target, so the app
                // handles the code itself.
                e.Cancel = true;
                try
                {
                    string code = SSOHelper.GetSSOCode(e.Url);
                    if (!string.IsNullOrEmpty(code))
                    {
                        //treat like traditional login, by default need to enter org key or use key from store
                        if (AppSettings.StoredUserLogin == null || string.IsNullOrEmpty(AppSettings.StoredUserLogin.Passphrase))
                        {
                            Application.Current.MainPage = new OrganizationKeyLogin(code, dataCenter, countryName);
                        }
                        else
                        {
                            //try login with stored key. If login fails and there is still a passphrase saved and remember me checked go back to org key screen
                            var result = await LoginHelper.Login(AppSettings.StoredUserLogin, AppSettings.RememberMe, code);
                            // If login fails without these conditions, no new page is set.
                            if (!result && !string.IsNullOrEmpty(AppSettings.StoredUserLogin.Passphrase) && AppSettings.RememberMe)
                            {
                                Application.Current.MainPage = new OrganizationKeyLogin(code, dataCenter, countryName);
                            }
                            
                        }
                    }
                }
                catch (Exception)
                {
                    // Any exception from reading the code or logging in sends the user back to
                    // choose a login method.
                    Application.Current.MainPage = new LoginChoiceDialog();
                }
            }
        }

        void btnBack_Clicked(System.Object sender, System.EventArgs e)
        {
            Application.Current.MainPage = new SSODatacenterSelector();
        }
    }
}
