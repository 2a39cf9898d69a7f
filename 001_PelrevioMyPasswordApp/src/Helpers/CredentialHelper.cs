/*
 * Wraps one Credential and carries out the actions a page offers on it. It opens the credential's
 * URL, shows the password in an alert, and copies the password, username or URL to the clipboard
 * with a confirming alert. Passwords come from DataStore, either awaited or synchronously. It also
 * reports which kind of vault the credential's client is and whether the credential already has an
 * id, and adds a scheme to bare URLs.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Pelrevio.MyPasswordApp.Models;
using Pelrevio.MyPasswordApp.Services;
using Plugin.Clipboard;
using Xamarin.Forms;

namespace Pelrevio.MyPasswordApp.Helpers
{
    public class CredentialHelper
    {
        private Models.Credential CredentialItem;

        public CredentialHelper(Models.Credential credential)
        {
            CredentialItem = credential;
        }

        public void LaunchWebsite(ContentPage page)
        {
            if (string.IsNullOrEmpty(CredentialItem.URL))
            {
                page.DisplayAlert("No URL", "Credential does not contain a URL.", "OK");
                return;
            }

            try
            {
                // new Uri throws UriFormatException for a bare host such as "example.com", which
                // sends control to the retry below.
                Device.OpenUri(new Uri(CredentialItem.URL));
            }
            catch(UriFormatException)
            {
                //If the url does not have http/https on, add it and try again; only a URL that launches is stored
                string url = "http://" + CredentialItem.URL;

                try
                {
                    Device.OpenUri(new Uri(url));
                    // A Realm object can only be changed inside Write, so the prefixed URL
                    // persists and later launches succeed on the first try.
                    RealmDBFactory.GetInstance().Write(() => 
                    {
                        CredentialItem.URL = url;
                    });
                }
                catch (Exception e)
                {
                    page.DisplayAlert("Could Not launch website", e.Message, "OK");
                }
            }
        }

        public void ShowPassword(ContentPage page)
        {
            string password = GetPasswordNonAsync();
            // A null password shows nothing. The alert is not awaited, so the method returns
            // before the user dismisses it.
            if (password != null)
            {
                page.DisplayAlert("Your Password", $"The password is: {password}", "OK");
            }
        }

        /// <summary>
        /// Returns true only when a non-null password was placed on the clipboard.
        /// </summary>
        public async Task<bool> CopyPassword(ContentPage page)
        {
            string password = await GetPassword();
            if (password != null)
            {
                CrossClipboard.Current.SetText(password);

                page.DisplayAlert("Password Copied", "Password copied to clipboard", "OK");
                
                return true;
            }
            return false;
        }
        public void CopyPasswordNonAsync(ContentPage page)
        {
            string password = GetPasswordNonAsync();

            if(password != null)
            {
                CrossClipboard.Current.SetText(password);
                page.DisplayAlert("Password Copied", "Password copied to clipboard", "OK");
            }
        }

        public void CopyUsername(ContentPage page)
        {
            CrossClipboard.Current.SetText(CredentialItem.Username);
            page.DisplayAlert("Username Copied", "Username copied to clipboard", "OK");
        }

        public void CopyURL(ContentPage page)
        {
            CrossClipboard.Current.SetText(CredentialItem.URL);
            page.DisplayAlert("URL Copied", "URL copied to clipboard", "OK");
        }

        public async Task<string> GetPassword()
        {
            return await DataStore.GetPassword(CredentialItem);
        }

        public string GetPasswordNonAsync() => DataStore.GetPasswordNonAsync(CredentialItem);

        public bool IsMyVault()
        {
            Client client = RealmDBFactory.GetInstance().All<Client>().Where(x => x.Id == CredentialItem.Client_Id).FirstOrDefault();
            // Both vault checks require the two flags to differ, so a client with both flags set
            // counts as neither kind, and a missing client gives false.
            return client != null && client.IsVault && !client.Is_Company_Vault;
        }

        public bool IsCompanyVault()
        {
            Client client = RealmDBFactory.GetInstance().All<Client>().Where(x => x.Id == CredentialItem.Client_Id).FirstOrDefault();
            return client != null && !client.IsVault && client.Is_Company_Vault;
        }

        /// <summary>
        /// True only for a non-null credential whose Id is above zero.
        /// </summary>
        public bool IsEdit => CredentialItem != null ? CredentialItem.Id > 0 : false;

        public string FormatUrl(string url)
        {
            Regex httpScheme = new Regex(@"http(s)?:\/\/", RegexOptions.Compiled | RegexOptions.IgnoreCase);

            if(!string.IsNullOrEmpty(url) && !httpScheme.IsMatch(url))
            {
                return $"http://{url}";
            }
            return url;
        }
    }
}
