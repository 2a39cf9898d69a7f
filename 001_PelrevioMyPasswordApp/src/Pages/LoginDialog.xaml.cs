/*
 * Login page for choosing a country, entering username, password and organization key, and
 * starting sign-in. The entries bind to a UserLogin through BindingContext, and the country picker
 * shows only the titles from DatacenterList. On login, the picked title is mapped back to a
 * domain, a port is added for the "Local Box" entry, and the fields are checked. LoginHelper.Login
 * then receives the user and the remember-me choice. DatacenterList and the picker's ItemsSource
 * must stay in step, because lookups go by title; typing one particular username prepends extra
 * datacenter entries once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Application = Xamarin.Forms.Application;
using Pelrevio.MyPasswordApp.Helpers;
using Pelrevio.MyPasswordApp.Services;
using Pelrevio.MyPasswordApp.Models;
using ProgressRingControl.Forms.Plugin;

namespace Pelrevio.MyPasswordApp.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginDialog : ContentPage
    {
        const string FORGOTPASSWORDURL = "https://{0}/login/password_reset/regular";
        const string PRIVACYNOTICEURL = "https://www.vendor.example/legal/privacy";
        const string SOFTWARESERVICESAGREEMENTURL = "https://www.vendor.example/legal/software-services-agreement";

        private UserLogin loginUser;
        /// <summary>
        /// Setting this also replaces BindingContext, so the bound entries edit the new object; the
        /// constructor assigns the field directly and therefore sets BindingContext itself.
        /// </summary>
        public UserLogin LoginUserItem
        {
            get { return loginUser; }
            set
            {
                loginUser = value;
                BindingContext = loginUser;
            }
        }

        /// <summary>
        /// Titles from this list fill the picker, and SelectedDatacenter maps a title back to its
        /// Domain by first match, so with duplicate titles the earlier entry wins.
        /// </summary>
        List<DataCenter> DatacenterList;

        /// <summary>
        /// Stays true after the extra entries are added, so later keystrokes never add them a
        /// second time.
        /// </summary>
        bool GodModeActivated;

        string SelectedDatacenter
        {
            get
            {
                try
                {
                    // With no selection, SelectedItem is null and ToString throws; with no
                    // matching title, FirstOrDefault gives null and .Domain throws. Both cases
                    // return null, which ValidateFields reports as "Country is required".
                    return DatacenterList.FirstOrDefault(x => x.Title == ddlCountry.SelectedItem.ToString()).Domain;
                }
                catch (Exception)
                {
                    return null;
                }

            }
        }

        public LoginDialog()
        {

            InitializeComponent();
            On<iOS>().SetUseSafeArea(true);
            On<iOS>().SetLargeTitleDisplay(LargeTitleDisplayMode.Never);

            loginUser = new UserLogin();
            // The picker only holds titles, so the full list is kept to recover the Domain at
            // login time.
            DatacenterList = DataStore.Datacenters;

            ddlCountry.ItemsSource = DatacenterList.Select(x => x.Title).ToList();

            BindingContext = loginUser;

            var tgrPrivacyNotice = new TapGestureRecognizer();
            tgrPrivacyNotice.Tapped += (s, e) =>
            {
                Device.OpenUri(new Uri(PRIVACYNOTICEURL));
            };
            lblPrivacyNotice.GestureRecognizers.Add(tgrPrivacyNotice);

            var tgrSoftwareServices = new TapGestureRecognizer();
            tgrSoftwareServices.Tapped += (s, e) =>
            {
                Device.OpenUri(new Uri(SOFTWARESERVICESAGREEMENTURL));
            };
            lblSoftwareServiceAgreement.GestureRecognizers.Add(tgrSoftwareServices);


            // Only the starting state comes from settings; the toggle's current value is what
            // btnLogin_Clicked passes on.
            cbxRememberMe.IsToggled = AppSettings.RememberMe;
            
        }


        /// <summary>
        /// Checks run in a fixed order and stop at the first empty field, so only one message is
        /// shown in lblStatus and the alert; true means all four values are non-empty.
        /// </summary>
        bool ValidateFields()
        {
            if (String.IsNullOrEmpty(LoginUserItem.Username))
            {
                lblStatus.Text = "Username is required";
                DisplayAlert("Failed to Authenticate", lblStatus.Text, "OK");
                lblStatus.IsVisible = true;
                return false;
            }

            if (String.IsNullOrEmpty(LoginUserItem.Password))
            {
                lblStatus.Text = "Password is required";
                DisplayAlert("Failed to Authenticate", lblStatus.Text, "OK");
                lblStatus.IsVisible = true;
                return false;
            }

            if (String.IsNullOrEmpty(LoginUserItem.Passphrase))
            {
                lblStatus.Text = "Organization Key is required";
                DisplayAlert("Failed to Authenticate", lblStatus.Text, "OK");
                lblStatus.IsVisible = true;
                return false;
            }

            // Datacenter is filled from the picker in btnLogin_Clicked just before this call, so
            // an empty value here means no country was resolved.
            if (String.IsNullOrEmpty(LoginUserItem.Datacenter))
            {
                lblStatus.Text = "Country is required";
                DisplayAlert("Failed to Authenticate", lblStatus.Text, "OK");
                lblStatus.IsVisible = true;
                return false;
            }

            return true;
        }

        void AddStagingDomains()
        {
            var datacenters = new List<DataCenter>()
            {
                new DataCenter
                {
                    Domain = "10.0.2.2",
                    IsClover = false,
                    Title = "Local Box"
                },
                new DataCenter
                {
                    Domain = "stage2.vendor.example",
                    IsClover = true,
                    Title = "Stage Two"
                },
                new DataCenter
                {
                    Domain = "stage3.vendor.example",
                    IsClover = true,
                    Title = "Stage Three"
                },
                new DataCenter
                {
                    Domain = "stage4.vendor.example",
                    IsClover = false,
                    Title = "Stage Four"
                },
                new DataCenter
                {
                    Domain = "stage5.vendor.example",
                    IsClover = false,
                    Title = "Stage Five"
                },
                new DataCenter
                {
                    Domain = "stage6.vendor.example",
                    IsClover = false,
                    Title = "Stage Six"
                },
                new DataCenter
                {
                    Domain = "stage7.vendor.example",
                    IsClover = false,
                    Title = "Stage Seven"
                },
                new DataCenter
                {
                    Domain = "stage8.vendor.example",
                    IsClover = false,
                    Title = "Stage Eight"
                },
                new DataCenter
                {
                    Domain = "stage9.vendor.example",
                    IsClover = false,
                    Title = "Stage Nine"
                },
                new DataCenter
                {
                    Domain = "stage10.vendor.example",
                    IsClover = false,
                    Title = "Stage Ten"
                }
            };

            // The entries already in the list go after the new ones, so the added entries appear
            // first in the picker.
            datacenters.AddRange(DatacenterList);

            DatacenterList = datacenters;

            // The picker is rebuilt from the merged list so its titles match what
            // SelectedDatacenter searches.
            ddlCountry.ItemsSource = datacenters.Select(x => x.Title).ToList();
        }


        async void btnLogin_Clicked(object sender, EventArgs e)
        {
            try
            {
                lblStatus.IsVisible = true;
                // Must happen before ValidateFields, which reads Datacenter.
                LoginUserItem.Datacenter = SelectedDatacenter;

                if ((String)ddlCountry.SelectedItem == "Local Box")
                {
                    // The setting is written before validation, so it changes even when validation
                    // then fails.
                    AppSettings.IsLocalBox = true;
                    LoginUserItem.Datacenter = LoginUserItem.Datacenter + ":82";
                }
                else
                {
                    AppSettings.IsLocalBox = false;
                }

                if (ValidateFields() == false)
                {
                    return;
                }

                // Any exception thrown by the login call ends in the catch block below.
                await LoginHelper.Login(LoginUserItem, cbxRememberMe.IsToggled, null);
            }
            catch (Exception)
            {
                // A modal still open (the loading page) is popped before the alert is shown; this
                // dialog may be the root page with no modal open.
                if (Navigation.ModalStack.Count > 0)
                    await Navigation.PopModalAsync();
                // The alert carries no message text, so the exception's details are not shown.
                await DisplayAlert("Failed to authenticate", String.Empty, "OK");
            }
        }

        async void CbxShowPassword_PropertyChanged(object sender, EventArgs e)
        {
            // If the user is not yet authenticated, the organization key entry has text and a
            // stored login exists, authentication must succeed first; on failure the masking stays
            // as it was.
            if (!AuthenticationService.IsAuthenticated && !string.IsNullOrEmpty(tbxPassphrase.Text) && AppSettings.StoredUserLogin != null)
            {
                if(await AuthenticationService.Authenticate() == false)
                {
                    return;
                }
            }

            if (tbxPassword.IsPassword)
            {
                toglPassButton.Text = "\uF070";
            }
            else
            {
                toglPassButton.Text = "\uF06E";
            }

            tbxPassword.IsPassword = !tbxPassword.IsPassword;
        }

        async void CbxShowPhrase_PropertyChanged(object sender, EventArgs e)
        {
            // Same gate as the password toggle: with no authentication yet, text in the key entry
            // and a stored login, a failed Authenticate leaves the key masked as before.
            if (!AuthenticationService.IsAuthenticated && !string.IsNullOrEmpty(tbxPassphrase.Text) && AppSettings.StoredUserLogin != null)
            {
                if (await AuthenticationService.Authenticate() == false)
                {
                    return;
                }
            }

            // As with the password, the glyph follows the state before the toggle on the next
            // line.
            if (tbxPassphrase.IsPassword)
            {
                toglPhraseButton.Text = "\uF070";
            }
            else
            {
                toglPhraseButton.Text = "\uF06E";
            }
            tbxPassphrase.IsPassword = !tbxPassphrase.IsPassword;
        }

        private void tbxUsername_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Matches only the exact, case-sensitive text; once added, the entries stay even if
            // the username is changed afterwards.
            if (tbxUsername.Text == "godmode" && !GodModeActivated)
            {
                AddStagingDomains();
                GodModeActivated = true;
            }
        }

        void btnBack_Clicked(object sender, EventArgs e)
        {
            // Replaces the app's whole main page instead of popping navigation, so this page and
            // its entered values are discarded.
            Application.Current.MainPage = new LoginChoiceDialog();
        }
    }
}
