/*
 * Lets the user pick a datacenter by its title and then replaces the app's main page with an SSO
 * web page for that datacenter's domain. The picker shows only titles, and SelectedDatacenter maps
 * the chosen title back to its domain. Five or more taps on the tap-gesture element put a set of
 * staging entries in front of the list, once. Choosing the "Local Box" entry shows the IP and port
 * fields, and login then builds the address from them instead of using a domain.
 */
using System.Collections.Generic;
using System.Linq;
using Pelrevio.MyPasswordApp.Models;
using Pelrevio.MyPasswordApp.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pelrevio.MyPasswordApp.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SSODatacenterSelector : ContentPage
    {
        public List<DataCenter> DatacenterList { get; private set; }
        /// <summary>
        /// Returns an empty string when nothing is selected or no title matches; if two entries
        /// share a title, the first one's domain wins.
        /// </summary>
        private string SelectedDatacenter => DatacenterList.FirstOrDefault(x => x.Title == (ddlCountry.SelectedItem ?? "").ToString())?.Domain ?? "";
        /// <summary>
        /// Makes sure the staging entries are added only once, while TapCount keeps counting past
        /// five.
        /// </summary>
        bool GodModeActivated;
        int TapCount;

        public SSODatacenterSelector()
        {
            InitializeComponent();
            BindingContext = new UserLogin();
            DatacenterList = DataStore.Datacenters;
            ddlCountry.ItemsSource = DatacenterList.Select(x => x.Title).ToList();
        }

        private void AddStagingDomains()
        {
            var list = new List<DataCenter>()
            {
                new DataCenter(){ Domain = "10.0.2.2", IsClover=false, Title="Local Box" },
                new DataCenter(){ Domain = "stage1.staging.example", IsClover=false, Title="Stage One" },
                new DataCenter(){ Domain = "stage2.staging.example", IsClover=true, Title="Stage Two" },
                new DataCenter(){ Domain = "stage3.staging.example", IsClover=true, Title="Stage Three" },
                new DataCenter(){ Domain = "stage4.staging.example", IsClover=false, Title="Stage Four" },
                new DataCenter(){ Domain = "stage5.staging.example", IsClover=false, Title="Stage Five" },
                new DataCenter(){ Domain = "stage6.staging.example", IsClover=false, Title="Stage Six" },
                new DataCenter(){ Domain = "stage7.staging.example", IsClover=false, Title="Stage Seven" },
                new DataCenter(){ Domain = "stage8.staging.example", IsClover=false, Title="Stage Eight" },
                new DataCenter(){ Domain = "stage9.staging.example", IsClover=false, Title="Stage Nine" },
            };
            // The staging entries come first and the current entries follow. A new list is built,
            // so DataStore.Datacenters itself stays unchanged.
            list.AddRange(DatacenterList);
            DatacenterList = list;
            // The picker must be given fresh titles, because it only holds the strings copied from
            // the old list.
            ddlCountry.ItemsSource = DatacenterList.Select(x => x.Title).ToList();
        }

        private void ddlCountry_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // The "Local Box" title exists only after the staging entries have been added.
            if((string)ddlCountry.SelectedItem == "Local Box")
            {
                stkLocalBoxSetup.IsVisible = true;
                return;
            }
            stkLocalBoxSetup.IsVisible = false;
        }

        private void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            TapCount++;
            if(TapCount >= 5)
            {
                if (!GodModeActivated)
                {
                    AddStagingDomains();
                    GodModeActivated = true;
                }
            }
        }

        private void btnLogin_Clicked(object sender, System.EventArgs e)
        {
            var redirect = SelectedDatacenter;

            // The "Local Box" entry is exempt because its address comes from the text fields
            // rather than from SelectedDatacenter.
            if(string.IsNullOrEmpty(redirect) && (string)ddlCountry.SelectedItem != "Local Box")
            {
                Application.Current.MainPage.DisplayAlert("No country selected", "Please select a country", "OK");
                return;
            }
            if ((string)ddlCountry.SelectedItem == "Local Box")
            {
                AppSettings.IsLocalBox = true;
                // An IP field of X and an empty port field give "X:82".
                redirect = $"{tbxIP.Text}:{(!string.IsNullOrEmpty(tbxPort.Text) ? tbxPort.Text : "82")}";
            }
            else
            {
                AppSettings.IsLocalBox = false;
            }
            Application.Current.MainPage = new SSOWebPage(redirect, (string)ddlCountry.SelectedItem);
        }

        private void btnBack_Clicked(object sender, System.EventArgs e)
        {
            Application.Current.MainPage = new LoginChoiceDialog();
        }
    }
}
