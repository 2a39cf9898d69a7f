/*
 * Keeps a local Realm database in step with the server and wraps the API calls the screens need.
 * Setting LoginInfo builds the APIAdapter that every sync and request goes through, so it has to
 * be set before anything else is called. InitializeData raises the loaded events for cached data,
 * then runs SyncDatabaseAsync, which fetches branding, clients, credentials, credential types,
 * folders and permissions in that order. Each of these is upserted into Realm, stored rows the
 * server no longer lists are removed, and autofill associations are synced; the events are then
 * raised again. Reset cancels the running sync, wipes the database and tells listeners through
 * OnReset.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Pelrevio.MyPasswordApp.Helpers;
using Pelrevio.MyPasswordApp.Models;
using Pelrevio.MyPasswordApp.Models.ApiV2;
using Realms;
using Xamarin.Forms;

namespace Pelrevio.MyPasswordApp.Services
{
    public static class DataStore
    {
        /// <summary>
        /// Null until LoginInfo is first set; every method that calls the API dereferences it.
        /// </summary>
        private static APIAdapter ApiAdapter;
        /// <summary>
        /// Replaced on each SyncDatabaseAsync call; Reset cancels whichever source is stored here
        /// at that moment.
        /// </summary>
        private static CancellationTokenSource CancelOnLogout;
        /// <summary>
        /// Set by a sync run once credentials are stored, and cleared by ResetDataStore.
        /// </summary>
        private static bool _isVaultLoaded = false;
        /// <summary>
        /// Set by a sync run once clients are stored, and cleared by ResetDataStore; unlike the
        /// vault flag, nothing checks the database for it.
        /// </summary>
        private static bool _isClientLoaded = false;
        private static UserLogin loginInfo;

        
        public delegate void DataLoadedHandler(object sender, EventArgs e);

        
        /// <summary>
        /// Raised with a null sender, since the class is static; listeners can reload credentials
        /// from Realm when it fires.
        /// </summary>
        public static event DataLoadedHandler OnVaultsLoaded;
        
       
        public static event DataLoadedHandler OnClientsLoaded;

       
        /// <summary>
        /// Raised after Reset has wiped the database, so listeners can clear what they show.
        /// </summary>
        public static event DataLoadedHandler OnReset;
        
        public static APIAdapter CurrentAPIAdapter
        {
            get { return ApiAdapter; }
        }
       
        public static bool IsVaultDBLoaded
        {
            // True after a sync in this session, or whenever Realm still holds at least one
            // Credential, so data left from an earlier run counts as loaded before any sync.
            get { return _isVaultLoaded || RealmDBFactory.GetInstance().All<Credential>().Count() > 0; }
        }
      
        private static bool IsClientDBLoaded
        {
            get { return _isClientLoaded; }
        }

        /// <summary>
        /// Called by the login screen in order to initalize the Data Store
        /// </summary>
        public static async Task InitializeData()
        {
            /// Notify observers if they have local data
            if (IsVaultDBLoaded && OnVaultsLoaded != null)
            {
                // Raising the events before the sync lets listeners show cached data while the
                // network calls run.
                OnVaultsLoaded.Invoke(null, new EventArgs());
            }
            if (IsClientDBLoaded && OnClientsLoaded != null)
            {
                OnClientsLoaded.Invoke(null, new EventArgs());
            }

            // SyncDatabaseAsync returns the Task.Run task, so this await lasts until every step
            // has finished, or until the run stops early on logout.
            await SyncDatabaseAsync();

            if (IsVaultDBLoaded && OnVaultsLoaded != null)
            {
                OnVaultsLoaded.Invoke(null, new EventArgs());
            }
            // Raised without checking the client flag, so listeners hear about clients after every
            // sync, even one that was cancelled and wiped.
            if (OnClientsLoaded != null)
            {
                OnClientsLoaded.Invoke(null, new EventArgs());
            }
        }

        /// <summary>
        /// Sync Database with the Server
        /// </summary>
        public static async void SyncDatabase()
        {
            // Async void: callers cannot await or observe this run, and it takes no cancellation
            // token, so Reset cannot stop it. Permissions and autofill associations are not part
            // of it.
            await SyncOrganizationBranding();
            // Clients first: SyncCredentials reads the stored clients.
            SyncClients();
            SyncCredentials();
            SyncCredentialTypes();
            SyncFolders();
        }

        /// <summary>
        /// Each step runs synchronously inside one background task, so the steps never overlap. A
        /// check follows every step, and a cancelled run wipes what it has already written instead
        /// of leaving a partial database.
        /// </summary>
        public static Task SyncDatabaseAsync()
        {
            // A fresh token source per sync run; Reset cancels whichever source is current, so a
            // logout stops only the run started last. The run checks its own source, so a sign-in
            // after the logout does not let it go on.
            CancellationTokenSource cancelOnLogout = CancelOnLogout = new CancellationTokenSource();

            // Passing the token means a run cancelled before the pool starts it never runs, and
            // awaiting it then throws TaskCanceledException.
            return Task.Run(async () =>
            {
                // No data has been written yet at this point, so there is nothing to wipe.
                if (cancelOnLogout.IsCancellationRequested)
                    return;

                await SyncOrganizationBranding();

                if (cancelOnLogout.IsCancellationRequested)
                {
                    ResetDataStore();
                    return;
                }

                SyncClients();
                // Set even if the server sent no clients; the flag records that the step ran, not
                // that data arrived.
                _isClientLoaded = true;

                if (cancelOnLogout.IsCancellationRequested)
                {
                    ResetDataStore();
                    return;
                }

                SyncCredentials();
                _isVaultLoaded = true;
                if (cancelOnLogout.IsCancellationRequested)
                {
                    ResetDataStore();
                    return;
                }

                SyncCredentialTypes();
                if (cancelOnLogout.IsCancellationRequested)
                {
                    ResetDataStore();
                    return;
                }

                SyncFolders();
                if (cancelOnLogout.IsCancellationRequested)
                {
                    ResetDataStore();
                    return;
                }

                SyncPermissions();
                if (cancelOnLogout.IsCancellationRequested)
                {
                    ResetDataStore();
                    return;
                }

                SyncAutofillAssociations();
                if (cancelOnLogout.IsCancellationRequested)
                {
                    ResetDataStore();
                    return;
                }

                RealmDBFactory.GetInstance().All<Credential>().Count();
            }, cancelOnLogout.Token);
        }


        private static void SyncCredentials()
        {
            Realm realmDB = RealmDBFactory.GetInstance();

            // Each inner list holds credentials fetched from the API; the nesting is flattened
            // below.
            List<List<Credential>> allPasswords = ApiAdapter.GetListOfClientWithPasswords();

            // Retries up to 10 more times while the API returns null. If all attempts fail, the
            // stored credentials are left as they are.
            for (int tries = 0; tries < 10 && allPasswords == null; tries++)
            {
                allPasswords = ApiAdapter.GetListOfClientWithPasswords();
            }
            if (allPasswords == null)
                return;

            // A ConcurrentBag because several tasks add to it at once; its order is not kept,
            // which does not matter for the upsert.
            ConcurrentBag<Credential> updatedAndAddedCredentials = new ConcurrentBag<Credential>();

            List<Task> tasks = new List<Task>();

            foreach (List<Credential> passwordList in allPasswords)
            {
                // One task per inner list, all running in parallel on the thread pool.
                tasks.Add(Task.Run(() =>
                {
                    // Each task asks the factory for a Realm instance on its own thread, since
                    // Realm instances are tied to the thread that opened them. The stored clients
                    // it reads come from SyncClients, which runs first.
                    var allClients = RealmDBFactory.GetInstance().All<Client>();

                    foreach (var apiPassword in passwordList)
                    {
                        Client client = allClients.FirstOrDefault(x => x.Id == apiPassword.Client_Id);

                        if (client != null)
                        {
                            // The company-vault flag is copied from the stored client; when no
                            // client matches, the value stays as the API gave it.
                            apiPassword.Is_Company_Vault = client.Is_Company_Vault;
                        }
                        updatedAndAddedCredentials.Add(apiPassword);
                    }
                }));
            }

            // All tasks must finish before the write, or the bag could still be filling while it
            // is read.
            Task.WaitAll(tasks.ToArray());

            // A single transaction upserts every credential; Add with update true replaces a
            // stored row with the same primary key rather than failing.
            realmDB.Write(() =>
            {
                foreach (Credential credential in updatedAndAddedCredentials)
                {
                    realmDB.Add(credential, true);
                }
            });

            var credentialRealmDBList = realmDB.All<Credential>().ToList();
            // The stored list is read after the upsert, so it holds more items than the server's
            // list exactly when some stored item is no longer on the server.
            if (credentialRealmDBList.Count != updatedAndAddedCredentials.Count)
            {
                RemoveDeletedItems(realmDB, credentialRealmDBList, updatedAndAddedCredentials.ToList());
            }
        }

        /// <summary>
        /// Upserts the server's clients and records their order in SortOrderId, then removes stored
        /// clients the server no longer returns.
        /// </summary>
        private static void SyncClients()
        {
            Realm realmDB = RealmDBFactory.GetInstance();

            IList<Client> apiClients = ApiAdapter.GetListOfClients();
            List<Client> updatedAndAddedClients = new List<Client>();

            realmDB.Write(() =>
            {
                // Numbers clients by their position in the API list, so the first gets 0 and the
                // second gets 1, preserving the server's order for later sorting.
                int id = 0;
                foreach (Client client in apiClients)
                {
                    client.SortOrderId = id;
                    realmDB.Add(client, true);
                    updatedAndAddedClients.Add(client);
                    id++;
                }
            });


            var clientRealmDBList = realmDB.All<Client>().ToList();
            // The compare is by count alone: after the upsert, the stored list can only be as long
            // or longer, so equal counts mean nothing needs removing.
            if (clientRealmDBList.Count != updatedAndAddedClients.Count)
            {
                RemoveDeletedItems(realmDB, clientRealmDBList, updatedAndAddedClients);
            }
        }

        private static void SyncFolders()
        {
            Realm realmDB = RealmDBFactory.GetInstance();

            APIV2FolderList folderList = ApiAdapter.GetOrgFolders();
            List<Folder> updatedAndAddedFolders = new List<Folder>();

            realmDB.Write(() =>
            {
                // When the server sends no folders, nothing is upserted and the new list stays
                // empty. If three folders were stored, the counts below are then 3 and 0, and all
                // three are removed.
                if (folderList.data != null && folderList.data.folders.Count() > 0)
                {
                    foreach (Folder folder in folderList.data.folders)
                    {
                        realmDB.Add(folder, true);
                        updatedAndAddedFolders.Add(folder);
                    }
                }
            });

            var folderRealmDBList = realmDB.All<Folder>().ToList();
            if (folderRealmDBList.Count != updatedAndAddedFolders.Count)
            {
                RemoveDeletedItems(realmDB, folderRealmDBList, updatedAndAddedFolders);
            }
        }

        private static void SyncCredentialTypes()
        {
            Realm realmDB = RealmDBFactory.GetInstance();

            APIV2CredentialTypeList allCredentialTypes = ApiAdapter.GetCredentialTypes();
            List<CredentialType> updatedAndAddedCredentialTypes = new List<CredentialType>();

            realmDB.Write(() =>
            {
                // As with folders, an empty or missing list from the server leads to every stored
                // credential type being removed below.
                if (allCredentialTypes.credential_types != null && allCredentialTypes.credential_types.Count() > 0)
                {
                    foreach (CredentialType credentialType in allCredentialTypes.credential_types)
                    {
                        realmDB.Add(credentialType, true);
                        updatedAndAddedCredentialTypes.Add(credentialType);
                    }
                }
            });

            var credentialTypeRealmDBList = realmDB.All<CredentialType>().ToList();
            if (credentialTypeRealmDBList.Count != updatedAndAddedCredentialTypes.Count)
            {
                RemoveDeletedItems(realmDB, credentialTypeRealmDBList, updatedAndAddedCredentialTypes);
            }
        }

        private static void SyncPermissions()
        {
            Realm realmDB = RealmDBFactory.GetInstance();

            var apiPermissionsV2 = ApiAdapter.GetPermissions();
            List<Permission> updatedAndAddedPermissions = new List<Permission>();

            realmDB.Write(() =>
            {
                // The server's count field, not the length of data, decides whether anything is
                // stored. A count of 0 leaves the list empty and removes every stored permission.
                if (apiPermissionsV2.data != null && apiPermissionsV2.count > 0)
                {
                    foreach (Permission permission in apiPermissionsV2.data)
                    {
                        realmDB.Add(permission, true);
                        updatedAndAddedPermissions.Add(permission);
                    }
                }
            });

            var permissionsRealmDBList = realmDB.All<Permission>().ToList();
            if (permissionsRealmDBList.Count != updatedAndAddedPermissions.Count)
            {
                RemoveDeletedItems(realmDB, permissionsRealmDBList, updatedAndAddedPermissions);
            }
        }

        /// <summary>
        /// Fetches branding on the calling thread, then applies it on the main thread, because it
        /// changes application resources that the UI reads.
        /// </summary>
        private static async Task SyncOrganizationBranding()
        {
            Realm realmDB = RealmDBFactory.GetInstance();
            
            var customBranding = ApiAdapter.GetOrganizationBranding();

            await BeginInvokeOnMainThreadAsync(async () =>
            {
                try
                {
                    AppSettings.OrganizationBranding = customBranding;
                    // The Primary color fills both ActiveButtonPrimary and ColorPrimary;
                    // Button_Primary fills ColorSecondary.
                    Application.Current.Resources["ActiveButtonPrimary"] = Color.FromHex(customBranding.Primary);
                    Application.Current.Resources["ColorPrimary"] = Color.FromHex(customBranding.Primary);
                    Application.Current.Resources["ColorSecondary"] = Color.FromHex(customBranding.Button_Primary);

                    if (customBranding.Logo_Url != null)
                    {
                        // DownloadLogoAsync returns the id of the stored Logo, reusing the newest
                        // one when its URL matches.
                        AppSettings.LogoId = await DownloadLogoAsync(customBranding.Logo_Url);
                    }
                    else
                    {
                        // -1 records that the organization has no logo; stored logo ids start at
                        // 0.
                        AppSettings.LogoId = -1;
                    }
                } catch(Exception e)
                {

                }
            });
        }

        public static void UpdateOrganizationBranding()
        {
            // Only refreshes the stored branding; unlike SyncOrganizationBranding it leaves colors
            // and the logo untouched.
            AppSettings.OrganizationBranding = ApiAdapter.GetOrganizationBranding();
        }

        /// <summary>
        /// Turns Device.BeginInvokeOnMainThread, which only queues work, into a Task that completes
        /// once action returns or faults with the exception it threw.
        /// </summary>
        public static Task BeginInvokeOnMainThreadAsync(Action action)
        {
            var tcs = new TaskCompletionSource<bool>();
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    action();
                    tcs.SetResult(true);
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }
            });
            return tcs.Task;
        }

        public static void SyncAutofillAssociations()
        {
            //Business Logic for Syncing Autofill associations to the Autofill Store
            DependencyService.Get<IDeviceAction>().SyncAutofillAssociations();
        }

        /// <summary>
        /// An item counts as kept when allNewItems.Contains finds it, so the result depends on how
        /// T defines equality. Every removal runs in one write transaction.
        /// </summary>
        private static void RemoveDeletedItems<T>(Realm realmDB, List<T> allPreviousItems, List<T> allNewItems)
        {
            List<T> deletedItems = allPreviousItems.Where(x => !allNewItems.Contains(x)).ToList();

            realmDB.Write(() =>
            {
                foreach (T item in deletedItems)
                {
                    try
                    {
                        // The cast gives null for items that are not RealmObjects. Each removal
                        // has its own try, so one failure does not stop the rest of the list.
                        realmDB.Remove(item as RealmObject);
                    }
                    catch { }
                }
            });
        }

        /// <summary>
        /// Required to be called when a user clicks 'logout' to reset the Data Store and delete local credentials
        /// </summary>
        public static void Reset()
        {
            // Stops the sync run started last, and a later check in that run wipes anything it
            // wrote after this point.
            if (CancelOnLogout != null)
                CancelOnLogout.Cancel();

            // Wipes before OnReset fires, so listeners that reload from Realm see an empty
            // database.
            ResetDataStore();

            if (OnReset != null)
            {
                OnReset.Invoke(null, new EventArgs());
            }
        }

        private static void ResetDataStore()
        {
            // Also called from inside a cancelled sync run, so the same wipe covers both logout
            // and interrupted syncs.
            RealmDBFactory.DeleteAllData();

            _isVaultLoaded = false;
            _isClientLoaded = false;
        }

        public static UserLogin LoginInfo
        {
            get { return loginInfo; }
            // Each assignment builds a new APIAdapter from the login, so calls made afterwards use
            // these credentials and any earlier adapter is dropped.
            set
            {
                loginInfo = value;
                ApiAdapter = new APIAdapter(loginInfo);
            }
        }

        public static async Task<Results> UserAuthenticatedAsync()
        {
            // Runs the blocking authentication call on the thread pool so the caller's thread
            // stays free.
            return await Task.Run(async () =>
            {
                //Business Logic for User Authentication

                return ApiAdapter.V2UserAuthentication("everything");
            });
        }

        /// <summary>
        /// Only asks whether the adapter's session is still active, and wraps the answer in a
        /// Results with just Success set.
        /// </summary>
        public static Results UserAuthenticated()
        {
            //Business Logic for User Authentication

            return new Results()
            {
                Success = ApiAdapter.IsSessionActive()
            };
        }

        /// <summary>
        /// Completes an MFA Handshake
        /// </summary>
        /// <param name="code">TOTP Code for MFA</param>		
        /// <returns>Whether the MFA challenge succeeded</returns>
        public static bool MFAChallenge(string code)
        {
            return ApiAdapter.V2AuthMFA(code).Success;
        }


        /// <summary>
        /// Blocks until the API returns. On failure it shows an alert it does not await and returns
        /// null, so callers have to handle null.
        /// </summary>
        public static string GetPasswordNonAsync(Credential credential)
        {
            string password = ApiAdapter.GetPasswordFromIdNonAsync(credential.Id);
            if (password == null)
            {
                Application.Current.MainPage.DisplayAlert("There was a problem", "A problem occcured while trying to retrieve your password", "Ok");
            }

            return password;
        }

        public static async Task<string> GetPassword(Credential credential)
        {
            // On failure the alert is awaited, so this returns null only after the user dismisses
            // it.
            string password = await ApiAdapter.GetPasswordFromId(credential.Id);
            if (password == null)
            {
                await Application.Current.MainPage.DisplayAlert("There was a problem", "A problem occcured while trying to retrieve your password", "Ok");
            }

            return password;
        }

        public static async Task<Results> SavePassword(Credential credential)
        {
            return await ApiAdapter.SavePassword(credential);
        }

        public static async Task<Results> DisableCredential(Credential credential)
        {
            Results results = await ApiAdapter.DisableCredential(credential);
            // The local copy is removed only after the server confirms, so a failed call leaves
            // Realm as it was.
            if (results.Success)
            {
                Realm realmDB = RealmDBFactory.GetInstance();
                // An explicit transaction, committed before dispose; disposing without Commit
                // would roll it back.
                using (var txn = realmDB.BeginWrite())
                {
                    realmDB.Remove(credential);
                    txn.Commit();
                }
            }
            return results;
        }


        public static async Task<Results> SaveFolder(Folder folder)
        {
            //Saves a new Folder or updates an existing one
            //Returns the APIResults of the operation, check folder.Success to see if it was succesful
            return await ApiAdapter.SaveFolder(folder);
        }


        public static async Task<Results> SaveCredentialType(CredentialType credentialType)
        {
            //Saves a new Credential Type or updates an existing one
            //Returns the APIResults of the operation, check res.Success to see if it was succesful
            return await ApiAdapter.SaveCredentialType(credentialType);
        }


        public static async Task<String> GetRandomPassword()
        {
            // Moves the API call onto the thread pool; the string comes back unchanged.
            return await Task.Run(async () => {
                //Gets Random Password from API

                return await ApiAdapter.GetRandomPassword();
            });
        }

        /// <summary>
        /// Reads the stored DataCenters. The first time, when none exist, it seeds five defaults
        /// with Ids 1 to 5 and returns that list; later reads return the stored rows.
        /// </summary>
        public static List<DataCenter> Datacenters
        {
            get
            {
                Realm realmDB = RealmDBFactory.GetInstance();
                var clovers = realmDB.All<DataCenter>().ToList();

                //Create a default Datacenters if there are no datacenters stored
                if (clovers == null || clovers.Count == 0)
                {
                    List<DataCenter> defaultClovers = new List<DataCenter>(){
                        new DataCenter(){
                            Domain = "us.datacenter.example",
                            IsClover = true,
                            Title = "United States",
                            Id = 1
                        },
                                              new DataCenter(){
                            Domain = "ca.datacenter.example",
                            IsClover = true,
                            Title = "Canada",
                            Id = 2
                        },
                                              new DataCenter(){
                            Domain = "uk.datacenter.example",
                            IsClover = false,
                            Title = "UK",
                            Id = 3
                        },
                                              new DataCenter(){
                            Domain = "au.datacenter.example",
                            IsClover = false,
                            Title = "Australia",
                            Id = 4
                        },
                                              new DataCenter(){
                            Domain = "de.datacenter.example",
                            IsClover = false,
                            Title = "Germany",
                            Id = 5
                        },

                    };

                    foreach (var aDC in defaultClovers)
                    {
                        // One write transaction per default; upserting by Id means a repeated seed
                        // replaces rows instead of adding duplicates.
                        realmDB.Write(() =>
                        {
                            return realmDB.Add(aDC, true);
                        });
                    }

                    return defaultClovers;
                }
                else
                {
                    return clovers;
                }
            }
        }


        /// <summary>
        /// Download image to local storage
        /// </summary>
        public static async Task<long> DownloadLogoAsync(string url)
        {
            Realm realm = RealmDBFactory.GetInstance();
            // Logos are stored with increasing ids, so the highest id is the newest one. Only that
            // newest logo is compared with url.
            Logo lastLogo = realm.All<Logo>().OrderBy(x => x.Id).LastOrDefault();
            // A matching URL returns the stored id without downloading. A new URL is stored under
            // the next id: with logos 0 and 1 stored, it becomes 2. An empty table gives 0.
            if (lastLogo?.URL == url)
            {
                return lastLogo.Id;
            }

            byte[] bitmap = await ApiAdapter.DownloadImageAsync(url);
            Logo logo = new Logo(url, bitmap);
            logo.Id = lastLogo == null ? 0 : lastLogo.Id + 1;

            realm.Write(() =>
            {
                // update false adds a new row rather than replacing one, which fits because the id
                // is always one past the highest stored.
                realm.Add(logo, update: false);
            });

            return logo.Id;
        }

        /// <summary>
        /// Blocking version of DownloadLogoAsync with the same reuse and numbering rules.
        /// </summary>
        public static long DownloadLogo(string url)
        {
            Realm realm = RealmDBFactory.GetInstance();
            Logo lastLogo = realm.All<Logo>().OrderBy(x => x.Id).LastOrDefault();
            if (lastLogo?.URL == url)
            {
                return lastLogo.Id;
            }

            byte[] bitmap = ApiAdapter.DownloadImage(url, true);
            Logo logo = new Logo(url, bitmap);
            logo.Id = lastLogo == null ? 0 : lastLogo.Id + 1;

            realm.Write(() =>
            {
                realm.Add(logo, update: false);
            });

            return logo.Id;
        }

        /// <summary>
        /// Get a TOTP code
        /// </summary>
        /// <param name="passwordID"></param>
        /// <returns>TOTP code</returns>
        public static string GetTOTPCode(string passwordID, string username)
        {
            return ApiAdapter.GetTOTPCode(passwordID, username);
        }

        /// <summary>
        /// Add a TOTP code to a password
        /// </summary>
        /// <param name="passwordID"></param>
        /// <returns>success</returns>
        public static bool AddTOTPCode(string passwordID, string username, string setupCode)
        {
            return ApiAdapter.AddTOTPCode(passwordID, username, setupCode);
        }

        /// <summary>
        /// Deletes a TOTP code from a password
        /// </summary>
        /// <param name="passwordID"></param>
        /// <returns>success</returns>
        public static bool DeleteTOTPCode(string passwordID)
        {
            return ApiAdapter.DeleteTOTPCode(passwordID);
        }

        /// <summary>
        /// Gets the TemplateTypes the user has access to
        /// </summary>
        public static List<TemplateType> GetTemplateTypes()
        {
            // The credentials entry is always offered; the other types depend on permissions
            // checked through PermissionStore.
            var templateTypes = new List<TemplateType>()
            {
                new TemplateType(70, "Credentials", "\uF084", 0)
            };
            if (PermissionStore.HasAccess(PermissionConstants.DocumentView))
            {
                templateTypes.AddRange(new List<TemplateType>()
                {
                    new TemplateType ( 1, "Asset", "\uF1B2", 1 ),
	                new TemplateType ( 2,	"Active Directory",	"\uF17A", 2 ),
	                new TemplateType ( 5, "Application", "\uF2D0", 2 ),
	                new TemplateType ( 6, "Backup", "\uF2F1", 2 ),
	                new TemplateType ( 7, "Email", "\uF0E0", 2 ),
	                new TemplateType ( 8, "File Sharing", "\uF1E1", 2 ),
	                new TemplateType ( 9, "Internet/WAN", "\uF0AC", 2 ),
	                new TemplateType ( 10, "LAN", "\uF074", 2 ),
	                new TemplateType ( 11, "Printing", "\uF02F", 2 ),
	                new TemplateType ( 12, "Remote Access",	"\uF390", 2 ),
	                new TemplateType ( 13, "Vendors", "\uF2B5", 4 ),
	                new TemplateType ( 14, "Virtualization", "\uF24D", 2 ),
	                new TemplateType ( 15, "Voice/PBX", "\uF095", 2 ),
	                new TemplateType ( 16, "Wireless", "\uF1EB", 2 ),
	                new TemplateType ( 17, "Licensing", "\uF336", 4 ),
	                new TemplateType ( 18, "Custom Docs", "\uF1EA", 2 ),
	                new TemplateType ( 21,	"Contacts",	"\uF2BB", 4 ),
	                new TemplateType ( 24,	"Locations", "\uF1AD", 4 ),
	                    });
            }
            if (PermissionStore.HasAccess(PermissionConstants.DigidocsView))
            {
                templateTypes.AddRange(new List<TemplateType>()
                {
                    new TemplateType(30, "Articles", "\uF15C", 1),
                });
            }

            // OrderBy on a bool puts false before true, so each key pushes its category back. The
            // result is category 0 first, then 1, 3, 2 and finally 4, each group sorted by Name.
            // For example, Credentials comes first, then Articles before Asset, then the category
            // 2 types, then Contacts through Vendors.
            return templateTypes
                .OrderBy(i => i.CategoryId == 4)
                .ThenBy(i => i.CategoryId == 2)
                .ThenBy(i => i.CategoryId == 3)
                .ThenBy(i => i.CategoryId == 1)
                .ThenBy(i => i.Name)
                .ThenBy(i => i.CategoryId == 0)
                .ToList();
        }

    /// <summary>
    /// Builds one level of a folder tree: the folders under parentId come first, then the documents
    /// filed directly in it.
    /// </summary>
    public static List<DocumentFolderView> GetDocumentFolderViews(long clientId, TemplateType template, long parentId)
        {
            var folders = GetDocumentsFolders(clientId, template.FolderType, parentId);
            var documents = GetDocuments(clientId, template.Id);

            var documentFolderViews = new List<DocumentFolderView>();
            if (folders != null)
            {
                // The server is already asked for this type and parent, but the list is filtered
                // again here so that only matching entries are shown.
                var typedFolders = folders.FindAll(e => e.Type == template.FolderType);
                foreach (var folder in typedFolders)
                {
                    if (folder.Parent_Id == parentId)
                    {
                        var documentFolderView = new DocumentFolderView(folder);
                        documentFolderViews.Add(documentFolderView);
                    } else if (parentId == 0 && (folder.Parent_Id == 0 || folder.Parent_Id == null))
                    {
                        var documentFolderView = new DocumentFolderView(folder);
                        documentFolderViews.Add(documentFolderView);
                    }
                }
            }
            if (documents != null)
            {
                foreach (var document in documents.ToList())
                {
                    // Only documents in this folder are kept; a document at the root must have
                    // Folder_Id equal to 0.
                    if (document.Folder_Id == parentId)
                    {
                        
                        var documentFolderView = new DocumentFolderView(document);
                        // The template id is set on each document so later screens know which
                        // template it came from.
                        documentFolderView.DocumentItem.TemplateTypeId = template.Id;
                        documentFolderViews.Add(documentFolderView);
                    }
                }
            }

            return documentFolderViews;
        }

        /// <summary>
        /// Fetches one page of a client's documents, page 1 unless another pageIndex is given. The
        /// template id is turned into a document type through DocumentConstants.DocumentTypes.
        /// </summary>
        public static List<APIDocument> GetDocuments(long clientId, long templateId, int pageIndex = 1)
        {
            // The helper's default paging parameters come first; the filters added below follow
            // them in the query list.
            var paginationParams = PaginationParamHelper.GetPaginationParams();
            paginationParams.Add(new KeyValuePair<string, string>("pageNum", pageIndex.ToString()));
            paginationParams.Add(new KeyValuePair<string, string>("type", DocumentConstants.DocumentTypes[templateId]));
            paginationParams.Add(new KeyValuePair<string, string>("clientId", clientId.ToString()));
            return ApiAdapter.GetDocumentList(paginationParams);
        }

        /// <summary>
        /// Same parameter pattern as GetDocuments, but it filters by folder type and parent folder
        /// instead of by page.
        /// </summary>
        private static List<Folder> GetDocumentsFolders(long clientId, string templateType, long parentId = 0)
        {
            var paginationParams = PaginationParamHelper.GetPaginationParams();
            paginationParams.Add(new KeyValuePair<string, string>("type", templateType));
            paginationParams.Add(new KeyValuePair<string, string>("clientId", clientId.ToString()));
            paginationParams.Add(new KeyValuePair<string, string>("parentFolderId", parentId.ToString()));
            return ApiAdapter.GetDocumentFolders(paginationParams);
        }

        /// <summary>
        /// Returns the document's attributes as a dictionary keyed by name, asking the API by
        /// document id and template type.
        /// </summary>
        public static Dictionary<string, object> GetDocumentAttributes(long documentId, string templateType)
        {
            var paginationParams = PaginationParamHelper.GetPaginationParams();
            paginationParams.Add(new KeyValuePair<string, string>("type", templateType));
            paginationParams.Add(new KeyValuePair<string, string>("documentId", documentId.ToString()));
            return ApiAdapter.GetDocumentAttributes(paginationParams);
        }
    }
}
