using System.Threading.Tasks;
using Pelrevio.MyPasswordApp.Models;
using Pelrevio.MyPasswordApp.Pages;
using Pelrevio.MyPasswordApp.Services;
using Xamarin.Forms;

namespace Pelrevio.MyPasswordApp.Helpers
{
    public static class LoginHelper
    {
        /// <summary>
        /// Helper function used to put login logic in one spot
        /// </summary>
        /// <param name="loginUser">Login username/password/url to use</param>
        /// <param name="rememberMe">Whether or not to remember the login</param>
        /// <returns>True if successful, otherwise false</returns>
        public static async Task<bool> Login(UserLogin loginUser, bool rememberMe, string ssoCode = null)
        {
            try
            {
                await Application.Current.MainPage.Navigation.PushModalAsync(new LoadingData());
                DataStore.LoginInfo = loginUser;
                AppSettings.RememberMe = rememberMe;

                /* Authenticate user */
                Results results;

                if(!string.IsNullOrEmpty(ssoCode))
                {
                    results = DataStore.CurrentAPIAdapter.SSOAuthentication("everything", ssoCode);
                }
                else
                {
                    results = await DataStore.UserAuthenticatedAsync();
                }

                if (!results.Success)
                {
                    /* If the results object has a MFA method then we need to go to the MFA page */
                    if (!string.IsNullOrEmpty(results.MFAMethod))
                    {
                        // The loading modal stays beneath the MFA dialog.
                        await Application.Current.MainPage.Navigation.PushModalAsync(new MFADialog(loginUser, results));
                        return true;
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("Failed to Authenticate", "", "OK");
                        await Application.Current.MainPage.Navigation.PopModalAsync();
                        return false;
                    }
                }

                if (results.Success) // login success
                {
                    // The login is stored only after authentication succeeds. The database sync
                    // finishes before any page switch.
                    AppSettings.StoredUserLogin = loginUser;
                    AppSettings.LoggedIn = true;

                    await DataStore.SyncDatabaseAsync(); // sync db before going to main page

                    if (AppSettings.SecurityOption != "None") // using biometric sensor or password option
                    {
                        // Pop off loading data modal 
                        if (Application.Current.MainPage.Navigation.ModalStack.Count > 0)
                        {
                            await Application.Current.MainPage.Navigation.PopModalAsync();
                        }
                        Application.Current.MainPage = new Pages.LocalAuthentication();
                        return true;
                    }
                    else
                    {
                        Application.Current.MainPage = new MainPage();
                        return true;
                    }
                }
            }
            catch (System.Exception e) // some api error occurred
            {
                // Any exception, including one thrown by the sync after LoggedIn was set, resets
                // LoggedIn to false.
                AppSettings.LoggedIn = false;
                await Application.Current.MainPage.Navigation.PopModalAsync();
                await Application.Current.MainPage.DisplayAlert("Failed to authenticate", "", "OK");
                return false;
            }

            return false;
        }
    }
}
