/*
 * Lists the clients in the shared Realm database whose IsVault and Is_Company_Vault flags are both
 * false, and opens a tapped client's documents or credentials depending on PermissionStore. The
 * list is rebuilt on construction, when DataStore reports clients loaded, after a pull-to-refresh
 * sync, and on each search change. A DataStore reset clears the list and trims the navigation
 * stack. dataSource holds the last query result bound to ClientView, and searching orders it by
 * name instead of SortOrderId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Pelrevio.MyPasswordApp.Helpers;
using Pelrevio.MyPasswordApp.Models;
using Pelrevio.MyPasswordApp.Services;
using Realms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pelrevio.MyPasswordApp.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClientVault : ContentPage, IPage
    {
        private Realm realmDB = RealmDBFactory.GetInstance();
        /// <summary>
        /// Both flags are false, so every query here matches only clients that are neither a vault
        /// nor a company vault.
        /// </summary>
        public bool IsPersonalVault => false;
        public bool IsCompanyVault => false;
        private IEnumerable<Client> dataSource;

        /// <summary>
        /// The page is its own BindingContext, so raising PropertyChanged here lets bindings on
        /// this page follow the refresh state.
        /// </summary>
        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                _isRefreshing = value;
                OnPropertyChanged("IsRefreshing");
            }
        }

        private bool FirstLoad = true;

        private bool _isRefreshing;

        public ClientVault()
        {
            InitializeComponent();
            BindingContext = this;
            DataStore.OnClientsLoaded += DataStore_OnDataLoaded;
            InitializePage();
            DataStore.OnReset += DataStore_OnReset;
        }

        private void DataStore_OnReset(object sender, EventArgs e)
        {
            ResetPage();
        }

        public ICommand RefreshCommand
        {
            get
            {
                // A new Command is built on each get. IsRefreshing stays true until the sync
                // finishes and the list is re-queried.
                return new Command(async () =>
                {
                    IsRefreshing = true;
                    await DataStore.SyncDatabaseAsync();
                    InitializePage();
                    IsRefreshing = false;
                });
            }
        }

        private void DataStore_OnDataLoaded(object sender, EventArgs e)
        {
            InitializePage();
        }

        private void InitializePage()
        {
            // ToList gives ClientView a fixed snapshot ordered by SortOrderId. A later database
            // change shows only after another reload.
            dataSource = RealmDBFactory.GetInstance().All<Client>().Where(x => x.IsVault == IsPersonalVault && x.Is_Company_Vault == IsCompanyVault).OrderBy(y => y.SortOrderId).ToList();
            ClientView.ItemsSource = dataSource;
        }

        private void HandleAction()
        {

        }

        private void ToolbarItem_Clicked_Settings(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Settings());
        }

        private void Handle_OnAppearing()
        {

        }

        private void ClientView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as Client;
            if (item == null)
                return;
            // When DocumentAccess is granted, the client opens its document list and never the
            // credentials page.
            if (PermissionStore.DocumentAccess)
            {
                var page = new ClientDocumentList(item.Id);
                Navigation.PushAsync(page);
            }
            else
            {
                var page = new Credentials(item.Id);
                Navigation.PushAsync(page);
            }
            // Clearing the selection lets the same client be tapped again. The ItemSelected event
            // this raises carries a null item, which the check above returns from.
            ClientView.SelectedItem = null;
        }

        private void srbVault_SearchButtonPressed(object sender, EventArgs e)
        {
            FilterListBySearch();
        }

        private void srbVault_TextChanged(object sender, TextChangedEventArgs e)
        {
            FilterListBySearch();
            // The filter runs first. With null text it matches every client, and then CloseSearch
            // reloads the list by name and hides the bar.
            if (e.NewTextValue == null)
            {
                CloseSearch();
            }
        }

        public void ResetPage()
        {
            ClientView.ItemsSource = null;
            ResetStack();
        }

        private void FilterListBySearch()
        {
            var realmDb = RealmDBFactory.GetInstance();
            // Null text becomes empty, and an empty Contains matches every name.
            var searchText = srbVault.Text ?? "";
            dataSource = realmDb.All<Client>().Where(x => x.IsVault == IsPersonalVault && x.Is_Company_Vault == IsCompanyVault && x.Name.Contains(searchText, StringComparison.OrdinalIgnoreCase)).OrderBy(x => x.Name).ToList();
            ClientView.ItemsSource = dataSource;
        }

        private void CloseSearch()
        {
            var realmDb = RealmDBFactory.GetInstance();
            dataSource = realmDb.All<Client>().Where(x => x.IsVault == IsPersonalVault && x.Is_Company_Vault == IsCompanyVault).OrderBy(x => x.Name).ToList();
            ClientView.ItemsSource = dataSource;
            srbVault.IsVisible = false;
        }

        private async void ToolbarItem_Clicked_Search(object sender, EventArgs e)
        {
            srbVault.IsVisible = !srbVault.IsVisible;
            if (srbVault.IsVisible)
            {
                // The bar is focused only after a 600 ms wait following the visibility change.
                await System.Threading.Tasks.Task.Delay(600);
                srbVault.Focus();
            }
            else
            {
                DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            }
        }

        private void CreateCredential()
        {
            var clients = realmDB.All<Client>();
            // The fallback to the first client applies to both branches. With no clients at all,
            // First throws.
            var client = (PermissionStore.MyVaultAccess ? clients.FirstOrDefault(x => x.IsVault && !x.Is_Company_Vault) : clients.FirstOrDefault(x => !x.IsVault && x.Is_Company_Vault)) ?? clients.First();
            // The new credential is linked to the chosen client before the edit page opens.
            var credential = new Credential() { Client_Id = client.Id };
            var page = new AddEditCredential(credential);
            Navigation.PushAsync(page);
        }

        /// <summary>
        /// The loop walks a copy of the stack because RemovePage changes the stack. CompanyVault
        /// and MyVault pages are removed from App.LoadedMainPage.Children rather than from the
        /// stack. ClientVault pages stay, and every other page is removed from navigation.
        /// </summary>
        public void ResetStack()
        {
            foreach (var page in Navigation.NavigationStack.ToList())
            {
                if (page.GetType() == typeof(CompanyVault) || page.GetType() == typeof(MyVault) ||
                    page.GetType() == typeof(ClientVault))
                {
                    if (page.GetType() != typeof(ClientVault))
                    {
                        App.LoadedMainPage.Children.Remove(page);
                    }
                }
                else
                {
                    Navigation.RemovePage(page);
                }
            }
        }

        private void ToolbarItem_Clicked_Add(object sender, EventArgs e)
        {
            // Without PasswordAdd the user only sees an alert. The alert is not awaited, so the
            // handler returns at once.
            if (PermissionStore.PasswordAdd)
                CreateCredential();
            else
                DisplayAlert("Permission Denied",
                    "You do not have access to create credentials", "OK");
        }

        private void CreateFolder()
        {
            var page = new AddEditFolder(new Folder(), null);
            Navigation.PushAsync(page);
        }
    }
}
