/*
 * Shows one vault's credentials and folders as a single list, either at the vault's top level or
 * inside one folder, and lets the user open, search and create entries. Each list rebuild goes
 * through UpdateFromDB, which reads the Realm database for ClientId and, when ParentCredentialView
 * is set, narrows to that folder. Realm change notifications, a sort-setting change and an empty
 * top-level search all lead into it. A page gets its client id from a constructor or from
 * InitializeCredentials, and UpdateFromDB does nothing while that id is zero or less. Tapping a
 * folder pushes a nested instance of this same page, and a data store reset clears the page and
 * pops nested instances.
 */
using SlideOverKit;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Pelrevio.MyPasswordApp.Helpers;
using Pelrevio.MyPasswordApp.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Pelrevio.MyPasswordApp;
using System.Threading.Tasks;
using Pelrevio.MyPasswordApp.Services;
using Realms;

namespace Pelrevio.MyPasswordApp.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Credentials : MenuContainerPage
    {
        /// <summary>
        /// Backing collection for the list. UpdateFromDB clears and refills it, and the search
        /// inside a folder filters it in memory rather than querying the database again.
        /// </summary>
        ObservableCollection<CredentialFolderView> CredentialFolderListView = new ObservableCollection<CredentialFolderView>();
        bool _isRefreshing = false;

        private long ClientId { get; set; }

        public ClientHelper ClientHelper { get; private set; }

        /// <summary>
        /// Null on the vault's top level and set only by the folder constructor. Its FolderItem
        /// then scopes the listing, the search and any new credential or folder to that folder.
        /// </summary>
        private CredentialFolderView ParentCredentialView { get; set; }

        public Command OnActionTapped { get; set; }

        /// <summary>
        /// Raises PropertyChanged because the page is its own binding context, so bindings to
        /// IsRefreshing update when RefreshCommand toggles it.
        /// </summary>
        public bool IsRefreshing
        {
            set
            {
                _isRefreshing = value;
                OnPropertyChanged("IsRefreshing");
            }
            get { return _isRefreshing; }
        }

        /// <summary>
        /// Kept with its concrete type so ShowSlideupMenu can give it the credential and the
        /// authentication task before showing it.
        /// </summary>
        SlideUpMenuCredential slideMenu;

        /// <summary>
        /// Realm notification tokens collected by WireUpDBListeners and disposed in OnParentSet
        /// when the page loses its parent.
        /// </summary>
        List<IDisposable> dbTokens = new List<IDisposable>();

        /// <summary>
        /// This form leaves ClientId at zero, so nothing is listed until InitializeCredentials
        /// supplies an id. The slide menu is built here, which makes InitializePage skip building
        /// another.
        /// </summary>
        public Credentials()
        {
            InitializeComponent();
            this.BindingContext = this;

            var taskSource = new TaskCompletionSource<bool>();
            slideMenu = new SlideUpMenuCredential(this, taskSource);
            this.SlideMenu = slideMenu;

            WireUpDBListeners();

            // A change to the credential sort setting rebuilds the list so the new order applies.
            AppSettings.CredentialSortChanged += CredentialSortChanged;
        }

        private void CredentialSortChanged(object sender, EventArgs e)
        {
            UpdateFromDB();
        }

        protected override bool OnBackButtonPressed()
        {
            // An open slide menu is closed first, and returning true consumes the back press so
            // the page stays.
            if(this.SlideMenu.IsShown)
            {
                this.HideMenu();
                return true;
            }

            return base.OnBackButtonPressed();
        }

        private void WireUpDBListeners()
        {
            var realmClient = RealmDBFactory.GetInstance();

            //Listen to the DB for any change in the credentials 
            var dbCredentials = realmClient.All<Credential>();
            dbTokens.Add(dbCredentials.SubscribeForNotifications((sender, changes, error) =>
            {
                // Realm makes an initial callback with null changes right after subscribing. That
                // callback is skipped so only real changes trigger a rebuild.
                if (changes == null)
                    return;

                UpdateFromDB();
            }));

            //Listen to the DB for any change in the clients
            var dbClients = realmClient.All<Client>();
            // Clients, folders and permissions use the same null check and rebuild as credentials,
            // so a change in any of these four collections refreshes the visible list.
            dbTokens.Add(dbClients.SubscribeForNotifications((sender, changes, error) =>
            {
                if (changes == null)
                    return;

                UpdateFromDB();
            }));

            //Listen to the DB for any change in the folders
            var dbFolders = realmClient.All<Folder>();
            dbTokens.Add(dbFolders.SubscribeForNotifications((sender, changes, error) =>
            {
                if (changes == null)
                    return;

                UpdateFromDB();
            }));

            //Listen to the DB for any change in the permissions
            var dbPermissions = realmClient.All<Permission>();
            dbTokens.Add(dbPermissions.SubscribeForNotifications((sender, changes, error) =>
            {
                if (changes == null)
                    return;

                UpdateFromDB();
            }));

            // Listens for a data store reset so the page can clear itself. ResetPage removes this
            // handler again.
            DataStore.OnReset += DataStore_OnReset;
        }

        /// <summary>
        /// A page taken off its navigation stack is gone, so its DB listeners are disposed with it.
        /// </summary>
        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Parent == null)
                dbTokens.ForEach(x => x.Dispose());
        }

        private void DataStore_OnReset(object sender, EventArgs e)
        {
            // The reset sets ClientId to zero, so later Realm notifications leave this page empty
            // instead of reloading it.
            ResetPage();
            //Close this page if we're nested in the password list
            if(ParentCredentialView != null && Navigation.NavigationStack.Count > 0)
            {
                Navigation.PopAsync();
            }
        }

        #region constructors

        /// <summary>
        /// Used to produce the top most folder (Named clients on homepage)
        /// </summary>
        /// <param name="clientId"></param>
        public Credentials(long clientId)
        {
            CredentialFolderListView = new ObservableCollection<CredentialFolderView>();
            InitializeComponent();
            this.BindingContext = this;

            var realm = RealmDBFactory.GetInstance();

            // The title comes from the Client row with this id.
            this.Title = realm.All<Client>().FirstOrDefault(x => x.Id == clientId).Name;

            InitializePage(clientId);

            WireUpDBListeners();
        }

        /// <summary>
        /// Used to produce nested folders and credential lists
        /// </summary>
        /// <param name="parent"></param>
        public Credentials(CredentialFolderView parent)
        {
            InitializeComponent();
            this.BindingContext = this;

            // The parent must be set before InitializePage, because UpdateFromDB uses it to limit
            // the list to this folder's credentials and direct subfolders.
            ParentCredentialView = parent;
            this.Title = parent.Description;

            InitializePage(parent.ClientId);

            WireUpDBListeners();
        }

        public void InitializeCredentials(long clientId)
        {
            // An id of -1 selects the no-access layout instead of loading data. Any other value
            // goes to InitializePage, and zero or less then lists nothing.
            if(clientId == -1)
            {
                InitializeNoAccessPage();
                return;
            }

            InitializePage(clientId);
        }

        public void ResetPage()
        {
            // With ClientId at zero, later UpdateFromDB calls return before reading the database.
            ClientId = 0;
            ResetView();
            this.BindingContext = null;
            CredentialView.ItemsSource = null;

            DataStore.OnReset -= DataStore_OnReset;
        }

        private void InitializeNoAccessPage()
        {
            // Collapsing both list heights to zero hides the list area, and removing the search
            // and add toolbar items leaves no way to start those actions in this vault.
            IsNoAccess.IsVisible = true;
            CredentialView.HeightRequest = 0;
            HideListView.HeightRequest = 0;

            lblNoAccessText.Text = "You do not have access to this vault.";

            ToolbarItems.Remove(btnSearch);
            ToolbarItems.Remove(btnAdd);
        }

        private void InitializePage(long clientId)
        {
            ClientId = clientId;
            // ClientHelper is created here, so IsMyVault and IsCompanyVault rely on this method
            // having run.
            ClientHelper = new ClientHelper(clientId);

            // Only the id and folder constructors reach this without a slide menu, because the
            // parameterless constructor has already set one.
            if(SlideMenu == null)
            {
                var taskSource = new TaskCompletionSource<bool>();
                slideMenu = new SlideUpMenuCredential(this, taskSource);
                this.SlideMenu = slideMenu;
            }

            UpdateFromDB();
        }

        #endregion

        /// <summary>
        /// This only sets the busy flag around the sync. If the sync changes stored data, the Realm
        /// listeners rebuild the list through UpdateFromDB.
        /// </summary>
        public ICommand RefreshCommand => new Command(async () =>
        {
            IsRefreshing = true;
            await DataStore.SyncDatabaseAsync();
            IsRefreshing = false;
        });

        /// <summary>
        /// Rebuilds the list from the database. At top level, a credential outside any folder
        /// (Folder_Id 0) is listed on its own. A credential inside a folder is represented by that
        /// folder only when it is a root folder, which is added once. Inside a folder page, only
        /// that folder's credentials and direct subfolders appear. Example: top level with
        /// credential A in folder 0, B and C in folder 5, root folders 5 and 7, and folder 9 under
        /// 5 gives A, then folder 5 once, then folder 7 from the second pass. Folder 9 is left out.
        /// </summary>
        private async Task UpdateFromDB()
        {
            if (ClientId <= 0)
                return;

            var realm = RealmDBFactory.GetInstance();

            // Both queries are materialised with ToList so the later filters run in memory.
            List<Credential> credentials = realm.All<Credential>().Where(x => x.Client_Id == ClientId).ToList();
            List<Folder> childFolders = realm.All<Folder>().Where(x => x.Client_Id == ClientId).ToList();

            if (ParentCredentialView != null)
            {
                credentials = credentials.Where(x => x.Folder_Id == ParentCredentialView.FolderItem.Id).ToList();
                childFolders = childFolders.Where(x => x.Parent_Id == ParentCredentialView.FolderItem.Id).ToList();
            }

            childFolders = childFolders.OrderBy(x => x.Name).ToList();
            credentials = CredentialsUtil.SortCredentialList(credentials);

            // Each rebuild starts from an empty collection, so repeated notifications never
            // duplicate entries.
            CredentialFolderListView.Clear();

            foreach (Credential credential in credentials)
            {
                if (ParentCredentialView != null)
                {
                    if (credential.Folder_Id == ParentCredentialView.FolderItem.Id)
                    {
                        var credentialItem = new CredentialFolderView(credential);
                        CredentialFolderListView.Add(credentialItem);
                    }
                }
                else
                {
                    if(credential.Folder_Id != 0)
                    {
                        // Only a root folder (Parent_Id null) stands in for its credentials at top
                        // level. The Any check on the list stops a folder holding several
                        // credentials from being added once per credential.
                        if(childFolders != null && childFolders.Any(x => x.Id == credential.Folder_Id && x.Parent_Id == null))
                        {
                            var folderViewItem = new CredentialFolderView(childFolders.FirstOrDefault(x => x.Id == credential.Folder_Id));
                            if(folderViewItem != null && folderViewItem.FolderItem != null && !CredentialFolderListView.Any(x => x.FolderItem != null && x.FolderItem.Id == folderViewItem.FolderItem.Id))
                            {
                                CredentialFolderListView.Add(folderViewItem);
                            }
                        }
                    }
                    else
                    {
                        var credentialItem = new CredentialFolderView(credential);
                        CredentialFolderListView.Add(credentialItem);
                    }
                }
            }

            // With no parent, ParentCredentialView?.FolderItem?.Id is null, so this picks root
            // folders. Inside a folder it picks direct subfolders. This pass adds folders that no
            // listed credential brought in, such as empty ones.
            var outsideChildFolders = childFolders?.Where(x => x.Client_Id == ClientId && x.Parent_Id == ParentCredentialView?.FolderItem?.Id);
            if (outsideChildFolders != null)
            {
                // Skips folders already added in the credential loop so none appears twice.
                foreach (var child in outsideChildFolders?.Where(x => !CredentialFolderListView.Any(y => x.Id == y.FolderItem?.Id)))
                {
                    var item = new CredentialFolderView(child);
                    CredentialFolderListView.Add(item);
                }
            }

            // LINQ OrderBy is a stable sort, so within one SortOrder value the folder-name and
            // CredentialsUtil order from above is kept.
            CredentialView.ItemsSource = CredentialFolderListView.OrderBy(x => x.SortOrder);

            // The call-to-action panel appears only when nothing at all was found for this scope.
            // Otherwise the list is restored to normal size.
            if (CredentialFolderListView.Count == 0
                && (outsideChildFolders == null || outsideChildFolders.Count() == 0)
                && (credentials == null || credentials.Count == 0))
            {
                ShowCallToActionIfEmpty();
            }
            else
            {
                HideCallToAction();
            }
        }

        private void ShowSlideupMenu(Credential credential, TaskCompletionSource<bool> authResult)
        {
            // Points the shared slide menu at this credential and a fresh authentication task,
            // then rebuilds its content before showing it.
            slideMenu.CredentialItem = credential;
            slideMenu.TaskSource = authResult;
            slideMenu.InitializeMenu();
            this.ShowMenu();
        }

        private void HideCallToAction()
        {
            IsEmptyList.IsVisible = false;
            IsEmptyList.IsEnabled = false;
            // A HeightRequest of -1 clears the zero height set by ShowCallToActionIfEmpty or
            // InitializeNoAccessPage, so the list returns to its normal size.
            CredentialView.HeightRequest = -1;
            HideListView.HeightRequest = -1;
        }

        private void ShowCallToActionIfEmpty()
        {
            IsEmptyList.IsVisible = true;
            IsEmptyList.IsEnabled = true;
            CredentialView.HeightRequest = 0;
            HideListView.HeightRequest = 0;

            lblHelpText.Text = $"Looks like {Title} is empty";
            // The empty-state add buttons follow the same permissions as the toolbar. The user's
            // own vault allows both, and otherwise PasswordAdd and FolderAddEdit decide each
            // button separately.
            if (IsMyVault() || PermissionStore.PasswordAdd)
            {
                EnableButton(BtnAddCredential);
            }
            else
            {
                DisableButton(BtnAddCredential);
            }

            if (IsMyVault() || PermissionStore.FolderAddEdit)
            {
                EnableButton(BtnAddFolder);
            }
            else
            {
                DisableButton(BtnAddFolder);
            }
        }

        /// <summary>
        /// Disabled buttons are also dimmed to half opacity and grey. EnableButton restores full
        /// opacity and the app's ColorSecondary resource.
        /// </summary>
        private void DisableButton(Button button)
        {
            button.IsEnabled = false;
            button.Opacity = .5;
            button.BackgroundColor = Color.Gray;
        }

        private void EnableButton(Button button)
        {
            button.IsEnabled = true;
            button.Opacity = 1;
            button.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["ColorSecondary"];
        }

        void CredentialView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Ignores anything that is not a list item, including the null selection produced when
            // HandleTap clears SelectedItem.
            if (!(e.SelectedItem is CredentialFolderView cfv))
                return;

            HandleTap(cfv, false);
        }

        void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            // The tapped row's item arrives as the gesture's parameter, and this path counts as an
            // action-item tap.
            var cfv = (CredentialFolderView)((TappedEventArgs)e).Parameter;

            HandleTap(cfv, true);
        }

        private void HandleTap(CredentialFolderView cfv, bool actionItemTapped)
        {
            // An action tap on a credential opens the slide menu and returns early, leaving the
            // selection as it is. A folder tap opens a nested copy of this page, and any other tap
            // opens the credential detail.
            if (actionItemTapped && !cfv.IsFolder)
            {
                //At this point the user may want to interact with the credential. If they do we want to prompt for secondary authentication based on settings.
                //We do this via a task. Create a new task and pass it around, when complete the secondary auth is done and we can decide what to do next
                var authResult = new TaskCompletionSource<bool>();
                ShowSlideupMenu(cfv.CredentialItem, authResult);
                return;
            }
            else if (cfv.IsFolder)
            {
                var folderLayout = new Credentials(cfv);
                Navigation.PushAsync(folderLayout);
            }
            else
            {
                var detailedLayout = new CredentialDetail(cfv.CredentialItem);
                Navigation.PushAsync(detailedLayout);
            }

            // Clearing the selection lets the same row be chosen again, since ItemSelected fires
            // only when the selection changes.
            CredentialView.SelectedItem = null;
        }

        void srbPasswords_SearchButtonPressed(object sender, System.EventArgs e)
        {
            FilterListBySearch();
        }

        async void srbPasswords_TextChanged(object sender, TextChangedEventArgs e)
        {
            FilterListBySearch();
            // A null new text value closes the search after the list has been filtered.
            if(e.NewTextValue == null)
            {
                await CloseSearch();
            }
        }

        /// <summary>
        /// At top level, a non-empty search queries the whole vault, so matching credentials and
        /// folders at any depth appear together. Credentials match by description or username, and
        /// folders by name. Inside a folder, the search only filters the items already loaded for
        /// that folder. An empty search rebuilds through UpdateFromDB at top level, and inside a
        /// folder it re-sorts the loaded items.
        /// </summary>
        private void FilterListBySearch()
        {
            // Lower-casing both sides makes matching case-insensitive, and a null Text becomes an
            // empty search.
            var searchText = srbPasswords.Text?.ToLower() ?? "";

            if (ParentCredentialView == null)
            {
                if (string.IsNullOrEmpty(searchText))
                {
                    UpdateFromDB();
                }
                else
                {
                    // Search results replace the shared collection. An empty search at top level
                    // refills it through UpdateFromDB.
                    CredentialFolderListView.Clear();

                    var realmClient = RealmDBFactory.GetInstance();

                    List<Credential> credentials = realmClient.All<Credential>().Where(x => x.Client_Id == ClientId).ToList().Where(y => (y.Description != null && y.Description.ToLower().Contains(searchText)) || (y.Username != null && y.Username.ToLower().Contains(searchText))).ToList();
                    List<Folder> folders = realmClient.All<Folder>().Where(x => x.Client_Id == ClientId).ToList().Where(y => y.Name.ToLower().Contains(searchText)).ToList();

                    foreach (Folder folder in folders)
                    {
                        var credentialItem = new CredentialFolderView(folder);
                        CredentialFolderListView.Add(credentialItem);
                    }

                    foreach (Credential credential in credentials)
                    {
                        var credentialItem = new CredentialFolderView(credential);
                        CredentialFolderListView.Add(credentialItem);
                    }

                    CredentialView.ItemsSource = CredentialFolderListView.OrderBy(x => x.SortOrder).ThenBy(x => x.Title);
                }
            }
            else
            {
                if (string.IsNullOrEmpty(searchText))
                {
                    CredentialView.ItemsSource = CredentialFolderListView.OrderBy(x => x.SortOrder).ThenBy(x => x.Description);
                }
                else
                {
                    // A folder item has no CredentialItem, so only its description is matched.
                    var results = CredentialFolderListView.Where(x => (x.Description != null && x.Description.ToLower().Contains(searchText)) || (x.CredentialItem?.Username != null && x.CredentialItem.Username.ToLower().Contains(searchText)));
                    CredentialView.ItemsSource = results.OrderBy(x => x.SortOrder).ThenBy(x => x.Description);
                }
            }
        }

        async Task CloseSearch()
        {
            try
            {
                // Failures while closing the search are shown to the user as an alert rather than
                // escaping the async call.
                DependencyService.Get<Helpers.IKeyboardHelper>().HideKeyboard();
                CredentialView.ItemsSource = CredentialFolderListView.OrderBy(x => x.SortOrder).ThenBy(x => x.Title);
                srbPasswords.IsVisible = false;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Whoops", ex.Message, "OK");
            }
        }

        async void ToolbarItem_Clicked_Search(object sender, System.EventArgs e)
        {
            // Toggles the search bar. Focus is requested only after a 600 ms pause once the bar is
            // visible, and hiding it also dismisses the keyboard.
            srbPasswords.IsVisible = !srbPasswords.IsVisible;
            if (srbPasswords.IsVisible)
            {
                await Task.Delay(600);
                srbPasswords.Focus();
            }
            else
            {
                DependencyService.Get<Helpers.IKeyboardHelper>().HideKeyboard();
            }
        }

        async void CreateCredential(long clientId)
        {
            // A new credential belongs to the current vault. On a folder page it is given that
            // folder's id, and at top level the folder argument is null.
            var item = new Credential() { Client_Id = clientId };

            AddEditCredential page;
            if (ParentCredentialView != null && ParentCredentialView.IsFolder)
                page = new AddEditCredential(item, ParentCredentialView.FolderItem.Id);
            else
                page = new AddEditCredential(item, null);

            await Navigation.PushAsync(page);
        }

        void ToolbarItem_Clicked_Settings(object sender, System.EventArgs e)
        {
            Navigation.PushAsync(new Settings());
        }

        protected void ResetView()
        {
            CredentialFolderListView.Clear();
        }

        async void ToolbarItem_Clicked_Add(object sender, System.EventArgs e)
        {
            try
            {
                // Users in their own vault, or with both add permissions, choose from an action
                // sheet. With only one permission the matching editor opens directly, and with
                // neither an alert is shown.
                if (IsMyVault() || (PermissionStore.FolderAddEdit && PermissionStore.PasswordAdd))
                {
                    var result = await DisplayActionSheet("Create New:", "Cancel", null, "Credential", "Folder");

                    switch (result)
                    {
                        case "Credential":
                            CreateCredential(ClientId);
                            break;
                        case "Folder":
                            CreateFolder();
                            break;
                        case "Credential Type":
                            CreateCredentialType();
                            break;
                    }
                }
                else if (PermissionStore.FolderAddEdit)
                {
                    CreateFolder();
                }
                else if (PermissionStore.PasswordAdd)
                {
                    CreateCredential(ClientId);
                }
                else
                {
                    await DisplayAlert("Permission Denied", "You do not have access to create folders or credentials", "OK");
                }
            }
            catch(Exception ex)
            {
                // The failure is logged, and the returned request id is shown with the message so
                // the log entry can be found.
                var requestId = Services.Logger.WriteLog("Failed to open creation dialog", ex);
                await DisplayAlert("Create Failed", ex.Message + " \n\nRequest Id: " + requestId, "OK");
            }
        }

        private void CreateCredentialType()
        {
            var layout = new AddEditCredentialType(null);
            Navigation.PushAsync(layout);
        }

        private void CreateFolder()
        {
            // A new folder starts in the current vault. On a folder page it becomes a subfolder of
            // that folder, and at top level the vault's client name is used as its parent name.
            var folder = new Folder
            {
                Client_Id = ClientId
            };

            if (ParentCredentialView != null && ParentCredentialView.IsFolder)
            {
                folder.Parent_Id = ParentCredentialView.FolderItem.Id;
                folder.ParentFolderName = ParentCredentialView.FolderItem.Name;
            }
            else
            {
                var client = RealmDBFactory.GetInstance().All<Client>().FirstOrDefault(x => x.Id == ClientId);
                if (client != null)
                    folder.ParentFolderName = client.Name;
            }

            var page = new AddEditFolder(folder, null);
            Navigation.PushAsync(page);
        }

        void AddCredential_Clicked_Add(System.Object sender, System.EventArgs e)
        {
            CreateCredential(ClientId);
        }

        void AddFolder_Clicked_Add(System.Object sender, System.EventArgs e)
        {
            CreateFolder();
        }

        void BtnRefreshList_Clicked(System.Object sender, System.EventArgs e)
        {
            // Runs the same sync as RefreshCommand, including the IsRefreshing toggle.
            RefreshCommand.Execute(null);
        }

        /// <summary>
        /// Both checks delegate to ClientHelper, which InitializePage creates, so a client id must
        /// have been set first.
        /// </summary>
        bool IsMyVault()
        {
            return ClientHelper.IsMyVault();
        }

        bool IsCompanyVault()
        {
            return ClientHelper.IsCompanyVault();
        }
    }
}
