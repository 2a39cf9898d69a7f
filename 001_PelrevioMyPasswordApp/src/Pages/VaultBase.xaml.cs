/*
 * Code-behind for a vault page that finds its vault client in Realm and loads that client's
 * credentials. Subclasses pick the vault by overriding IsPersonalVault and IsCompanyVault, which
 * both default to false here. Loading is tried from the constructor and on each clients-loaded
 * event, but the FirstLoad flag lets only the first try after construction or after a data-store
 * reset do the work; a reset clears BaseClient and re-arms the flag.
 */
using System;
using System.Linq;
using Pelrevio.MyPasswordApp.Helpers;
using Pelrevio.MyPasswordApp.Models;
using Pelrevio.MyPasswordApp.Services;
using Realms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pelrevio.MyPasswordApp.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VaultBase : Credentials, IPage
    {
        public virtual bool IsPersonalVault => false;
        public virtual bool IsCompanyVault => false;
        public Client BaseClient { get; set; }
        private bool FirstLoad = true;

        public VaultBase()
        {
            InitializeComponent();
            DataStore.OnClientsLoaded += DataStore_OnDataLoaded;
            DataStore.OnReset += DataStore_OnReset;

            InitializePage();
        }
        private void DataStore_OnReset(object sender, System.EventArgs e)
        {
            FirstLoad = true;
            BaseClient = null;
        }
        private void DataStore_OnDataLoaded(object sender, System.EventArgs e)
        {
            InitializePage();
        }

        private void InitializePage()
        {
            // Load the BaseClient and it's credentials init the page
            if (FirstLoad)
            {
                Realm realm = RealmDBFactory.GetInstance();

                // Takes the first client whose two vault flags both match this page's; with no
                // match, BaseClient is null.
                BaseClient = realm.All<Client>()
                            .Where(x => x.IsVault == IsPersonalVault && x.Is_Company_Vault == IsCompanyVault)
                            .FirstOrDefault();

                if (IsPersonalVault && !IsCompanyVault)
                {
                    // Vault is personal, drop it if we don't have access to the personal vault
                    if (!PermissionStore.MyVaultAccess)
                    {
                        BaseClient = null;
                    }
                }

                try
                {
                    // Vault was found, load everything up
                    if (BaseClient != null)
                    {
                        // The load is queued to the main thread, so it runs after this method
                        // returns; InitializeCredentials belongs to the Credentials base class.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            InitializeCredentials(BaseClient.Id);
                        });
                        // Cleared as soon as the load is queued, so later loaded events skip
                        // reloading until a reset.
                        FirstLoad = false;
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            // -1 is passed in place of a client id when no vault matched or
                            // personal access was denied.
                            InitializeCredentials(-1);
                        });
                        FirstLoad = false;
                    }

                }
                catch (Exception e)
                {
                    Logger.WriteLog("Failed to load vaults", e);
                }
            }

        }
        private void ToolbarItem_Clicked_Settings(object sender, EventArgs e)
        {
            // Pushes a new Settings page onto the navigation stack.
            Navigation.PushAsync(new Settings());
        }
    }
}
