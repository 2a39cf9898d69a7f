/*
 * Shows a list of stored credentials when autofilling for another app, lets the user pick one, and
 * passes it to the platform's autofill action. The constructor loads and sorts credentials from
 * the Realm store and wraps each one in a CredentialFolderView. It then builds one matched group
 * and three vault groups. The matched group combines URL matches against the current domain tags
 * with saved autofill associations. The three vault groups split the remaining views by vault
 * flags. Search text re-filters every group through a shared predicate, and
 * UpdateCredentialListView rebuilds the grouped items source each time.
 */
using Pelrevio.MyPasswordApp.Controls;
using Pelrevio.MyPasswordApp.Helpers;
using Pelrevio.MyPasswordApp.Models;
using Pelrevio.MyPasswordApp.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pelrevio.MyPasswordApp.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AutofillSelectionPage : ContentPage
    {
        /// <summary>
        /// Every group below is filtered from this one list, so matched and vault groups share the
        /// same view instances.
        /// </summary>
        List<CredentialFolderView> CredentialFolderViews;

        /// <summary>
        /// Rebuilt as new ListGrouping objects on each search or reset; btnJumpSection_Clicked
        /// reads their counts afterwards.
        /// </summary>
        ListGrouping<string, CredentialFolderView> MatchedCredentials;
        ListGrouping<string, CredentialFolderView> MyVaultCredentials;
        ListGrouping<string, CredentialFolderView> CompanyVaultCredentials;
        ListGrouping<string, CredentialFolderView> ClientVaultCredentials;

        /// <summary>
        /// Replaced with a new collection on every update rather than modified in place.
        /// </summary>
        ObservableCollection<ListGrouping<string, CredentialFolderView>> GroupedCredentials;

        /// <summary>
        /// Host or app identifiers supplied by the caller; only assigned when the store holds at
        /// least one credential.
        /// </summary>
        List<string> CurrentDomainTags;

        /// <summary>
        /// Only the matched group uses the primary colour; the vault groups use the grey below.
        /// </summary>
        Color MatchedHeaderColor = (Color)Xamarin.Forms.Application.Current.Resources["ColorPrimary"];
        Color NonMatchedHeaderColor = Color.FromRgb(100, 100, 100);

        /// <summary>
        /// Both predicates are built in the constructor, so they stay null when no credentials were
        /// found.
        /// </summary>
        Func<CredentialFolderView, bool> MatchingPredicate;
        Func<CredentialFolderView, bool> SearchPredicate;

        /// <summary>
        /// Set while an authentication prompt is pending so OnAppearing does not start a second
        /// one.
        /// </summary>
        bool Authenticating;
        /// <summary>
        /// Only true when credentials were loaded, so an empty store never triggers authentication.
        /// </summary>
        bool IsLoggedIn;

        public AutofillSelectionPage(List<string> currentDomainTags)
        {
            try
            {
                this.InitializeComponent();

                List<Credential> credentials = RealmDBFactory.GetInstance().All<Credential>().ToList();
                credentials = CredentialsUtil.SortCredentialList(credentials);

                if (credentials.Any())
                {
                    this.CurrentDomainTags = currentDomainTags;

                    this.MatchingPredicate = (x => !String.IsNullOrEmpty(x.CredentialItem.URL) && CurrentDomainTags.Any(tag => !String.IsNullOrEmpty(tag) && (x.CredentialItem.URL.Contains(tag) || tag.Contains(x.CredentialItem.URL))));
                    // Case-insensitive substring search over description, title, and client name
                    // when the credential belongs to a client. It reads the search bar text at
                    // call time, so callers only apply it when that text is non-empty.
                    this.SearchPredicate = (x => (x.Description != null && x.Description.ToLower().Contains(this.srbPasswords.Text.ToLower())) || (x.Title != null && x.Title.ToLower().Contains(this.srbPasswords.Text.ToLower())) || (x.BelongsToClient && x.ClientName.ToLower().Contains(this.srbPasswords.Text.ToLower())));
                    this.IsLoggedIn = true;

                    this.CredentialFolderViews = new List<CredentialFolderView>();

                    foreach (Credential credential in credentials)
                    {
                        CredentialFolderViews.Add(new CredentialFolderView(credential));
                    }

                    InitializeListViewItemSource();
                }
                else
                {
                    // With no stored credentials the list is hidden and a login prompt is shown
                    // instead.
                    this.CredentialView.IsVisible = false;
                    this.callToLogin.IsVisible = true;
                }

                // The cancel handler is attached even when no credentials exist, so the user can
                // still leave the session.
                var cancelTap = new TapGestureRecognizer();
                cancelTap.Tapped += btnCancel_Clicked;
                btnCancelButton.GestureRecognizers.Add(cancelTap);

                srbPasswords.BackgroundColor = Color.FromRgb(246, 246, 246);
            }
            catch (Exception e)
            {
                Logger.WriteLog("Failed to load AutoFill Selection Page", e);
            }
        }

        private void InitializeListViewItemSource()
        {
            // The vault groups must be set before UpdateCredentialListView reads their counts.
            this.SetVaultCredentialSections(useSearchtext: false);
            this.SetMatchingCredentialsSection(useSearchtext: false);

            UpdateCredentialListView();
        }

        private List<CredentialFolderView> GetAssociatedCredentials()
        {
            try
            {
                // Association URLs are lowercased before comparison but the tags are not. A tag
                // such as "Example.com" therefore only matches through the tag-contains-URL
                // direction.
                IEnumerable<AutofillAssociation> associations = RealmDBFactory.GetInstance().All<AutofillAssociation>().ToList().Where(x => CurrentDomainTags.Any(tag => !String.IsNullOrEmpty(tag) && (x.URL.ToLower().Contains(tag) || tag.Contains(x.URL.ToLower()))));
                List<CredentialFolderView> associatedCredentials = new List<CredentialFolderView>();

                foreach (AutofillAssociation association in associations)
                {
                    // Associations whose Password_Id has no loaded credential are skipped.
                    var item = CredentialFolderViews.FirstOrDefault(x => x.CredentialItem.Id == association.Password_Id);

                    if (item != null)
                        associatedCredentials.Add(item);
                }

                return associatedCredentials;
            }
            catch (Exception e)
            {
                // On failure it logs and returns null instead of a list.
                Logger.WriteLog("Failed to Get Associated Credentials for Autofill.", e);

                return null;
            }
        }

        protected override async void OnAppearing()
        {
            try
            {
                if (!AuthenticationService.IsAuthenticated && !this.Authenticating && this.IsLoggedIn)
                {
                    this.Authenticating = true;

                    // A failed authentication shows an alert and then ends the autofill session
                    // entirely.
                    if (await AuthenticationService.Authenticate() == false)
                    {
                        await DisplayAlert("Not Authenticated", "You failed to authenticate", "OK");
                        QuitAutofillSession();
                    }

                    this.Authenticating = false;
                }

            }
            catch (Exception e)
            {
                Logger.WriteLog("Failed to OnAppear for AutoFill", e);
            }

        }
        private void CredentialView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The session flag is cleared before handing the chosen credential to the platform
            // autofill action.
            AppSettings.AutofillSession = false;

            CredentialFolderView item = (CredentialFolderView)e.SelectedItem;

            DependencyService.Get<IDeviceAction>().Autofill(item.CredentialItem);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            AppSettings.AutofillSession = false;
        }

        async void btnSearch_Clicked(object sender, EventArgs e)
        {
            // Toggles the search bar; hiding it also dismisses the keyboard.
            this.srbPasswords.IsVisible = !this.srbPasswords.IsVisible;

            if (this.srbPasswords.IsVisible)
            {
                // Focus is requested 600 ms after the bar becomes visible.
                await Task.Delay(600);
                this.srbPasswords.Focus();
            }
            else
            {
                DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            }
        }

        void srbPasswords_SearchButtonPressed(object sender, EventArgs e)
        {
            FilterBySearch();
        }

        void srbPasswords_TextChanged(object sender, TextChangedEventArgs e)
        {
            FilterBySearch();
        }

        private void FilterBySearch()
        {
            // Empty text restores the unfiltered groups, which also keeps SearchPredicate from
            // running on empty text.
            if (!String.IsNullOrEmpty(this.srbPasswords.Text))
            {
                this.SetVaultCredentialSections(useSearchtext: true);
                this.SetMatchingCredentialsSection(useSearchtext: true);

                UpdateCredentialListView();
            }
            else
            {
                InitializeListViewItemSource();
            }
        }

        void UpdateCredentialListView()
        {
            this.GroupedCredentials = new ObservableCollection<ListGrouping<string, CredentialFolderView>>();

            // The matched group is always added, even when empty, while the vault groups are added
            // only when non-empty.
            this.GroupedCredentials.Add(MatchedCredentials);

            if (this.MyVaultCredentials.Count > 0)
                this.GroupedCredentials.Add(MyVaultCredentials);

            if (this.CompanyVaultCredentials.Count > 0)
                this.GroupedCredentials.Add(CompanyVaultCredentials);

            if (this.ClientVaultCredentials.Count > 0)
                this.GroupedCredentials.Add(ClientVaultCredentials);

            this.CredentialView.ItemsSource = this.GroupedCredentials;
        }

        /// <summary>
        /// Partitions by two flags. Vault without company gives My Vault; company without vault
        /// gives Company Vault; neither gives Clients. A credential with both flags set falls into
        /// none of the three groups.
        /// </summary>
        void SetVaultCredentialSections(bool useSearchtext)
        {
            try
            {
                if (useSearchtext)
                {
                    this.MyVaultCredentials = new ListGrouping<string, CredentialFolderView>("My Vault", this.CredentialFolderViews.Where(x => x.CredentialItem.IsVault && !x.CredentialItem.Is_Company_Vault).Where(this.SearchPredicate).ToList(), this.NonMatchedHeaderColor);
                    this.CompanyVaultCredentials = new ListGrouping<string, CredentialFolderView>("Company Vault", this.CredentialFolderViews.Where(x => !x.CredentialItem.IsVault && x.CredentialItem.Is_Company_Vault).Where(this.SearchPredicate).ToList(), this.NonMatchedHeaderColor);
                    this.ClientVaultCredentials = new ListGrouping<string, CredentialFolderView>("Clients", this.CredentialFolderViews.Where(x => !x.CredentialItem.IsVault && !x.CredentialItem.Is_Company_Vault).Where(this.SearchPredicate).ToList(), this.NonMatchedHeaderColor);
                }
                else
                {
                    this.MyVaultCredentials = new ListGrouping<string, CredentialFolderView>("My Vault", this.CredentialFolderViews.Where(x => x.CredentialItem.IsVault && !x.CredentialItem.Is_Company_Vault).ToList(), this.NonMatchedHeaderColor);
                    this.CompanyVaultCredentials = new ListGrouping<string, CredentialFolderView>("Company Vault", this.CredentialFolderViews.Where(x => !x.CredentialItem.IsVault && x.CredentialItem.Is_Company_Vault).ToList(), this.NonMatchedHeaderColor);
                    this.ClientVaultCredentials = new ListGrouping<string, CredentialFolderView>("Clients", this.CredentialFolderViews.Where(x => !x.CredentialItem.IsVault && !x.CredentialItem.Is_Company_Vault).ToList(), this.NonMatchedHeaderColor);
                }
            }
            catch (Exception e)
            {
                Logger.WriteLog("Failed to set Vault Credential Sections for Autofill", e);
            }
        }

        void SetMatchingCredentialsSection(bool useSearchtext)
        {
            try
            {
                if (useSearchtext)
                {
                    List<CredentialFolderView> associatedCredentialViews = this.GetAssociatedCredentials();

                    // Search is applied before the URL match and again after associations are
                    // merged, so associated credentials must also match the search text. Distinct
                    // drops a view that arrives both by URL match and by association.
                    List<CredentialFolderView> MatchedCredentialViews = this.CredentialFolderViews.Where(this.SearchPredicate).ToList().Where(this.MatchingPredicate).ToList();
                    MatchedCredentialViews.AddRange(associatedCredentialViews);

                    this.MatchedCredentials = new ListGrouping<string, CredentialFolderView>("Current Application", MatchedCredentialViews.Distinct().Where(this.SearchPredicate).ToList(), this.MatchedHeaderColor);
                }
                else
                {
                    List<CredentialFolderView> associatedCredentialViews = this.GetAssociatedCredentials();

                    List<CredentialFolderView> MatchedCredentialViews = this.CredentialFolderViews.Where(this.MatchingPredicate).ToList();
                    MatchedCredentialViews.AddRange(associatedCredentialViews);

                    // Without search text every URL match and association is kept, after
                    // duplicates are removed by Distinct.
                    this.MatchedCredentials = new ListGrouping<string, CredentialFolderView>("Current Application", MatchedCredentialViews.Distinct(), this.MatchedHeaderColor);
                }
            }
            catch (Exception e)
            {
                Logger.WriteLog("Failed to set Matching Credential Section for Autofill", e);
            }
        }


        void btnCancel_Clicked(object sender, EventArgs e)
        {
            QuitAutofillSession();
        }

        /// <summary>
        /// Resets the stored autofill credential id to -1 and clears the session before asking the
        /// platform to quit.
        /// </summary>
        static void QuitAutofillSession()
        {
            AppSettings.OldAutofillCredentialId = -1;
            AppSettings.AutofillSession = false;
            DependencyService.Get<IDeviceAction>().Quit();
        }

        async void btnJumpSection_Clicked(object sender, EventArgs e)
        {
            // Only non-empty groups are offered, which keeps the [0] index in each scroll case
            // valid.
            List<string> options = new List<string>();

            if (this.MatchedCredentials.Count > 0)
            {
                options.Add("Current Application");
            }

            if (this.MyVaultCredentials.Count > 0)
            {
                options.Add("My Vault");
            }

            if (this.CompanyVaultCredentials.Count > 0)
            {
                options.Add("Company Vault");
            }

            if (this.ClientVaultCredentials.Count > 0)
            {
                options.Add("Clients");
            }

            // Choosing Cancel or dismissing the sheet returns a value that matches no case, so
            // nothing scrolls.
            var option = await DisplayActionSheet("Jump to group", "Cancel", null, options.ToArray());

            switch (option)
            {
                case "Current Application":
                    this.CredentialView.ScrollTo(MatchedCredentials[0], MatchedCredentials, ScrollToPosition.MakeVisible, true);
                    break;

                case "My Vault":
                    this.CredentialView.ScrollTo(MyVaultCredentials[0], MyVaultCredentials, ScrollToPosition.MakeVisible, true);
                    break;

                case "Company Vault":
                    this.CredentialView.ScrollTo(CompanyVaultCredentials[0], CompanyVaultCredentials, ScrollToPosition.MakeVisible, true);
                    break;

                case "Clients":
                    this.CredentialView.ScrollTo(ClientVaultCredentials[0], ClientVaultCredentials, ScrollToPosition.MakeVisible, true);
                    break;
            }
        }

        void btnAddCredential_Clicked(object sender, EventArgs e)
        {
            Credential newCred = new Credential();

            // Takes the first domain tag as the new credential's URL, so it relies on at least one
            // tag being present.
            string url = this.CurrentDomainTags.First();

            // A tag with no dot is treated as a bare name, so "gmail" becomes "gmail.com".
            if (!url.Contains('.'))
                url += ".com";

            newCred.URL = url;

            // Opens the add/edit page with this prefilled credential and null as the second
            // argument.
            this.Navigation.PushAsync(new Pages.AddEditCredential(newCred, null));
        }
    }
}
