/*
 * Drives the form for creating or editing a credential: it fills the client, folder and credential
 * type pickers from the local Realm database, keeps the bound credential in step with the user's
 * choices, and sends it to DataStore on save. A Realm write transaction is opened when the page is
 * initialised and stays open while the user edits. It is rolled back before leaving for the folder
 * page or before the TOTP element saves, and begun again in OnAppearing or in the TOTP callback.
 * Saving validates the fields, handles TOTP changes, calls the server, and only then commits
 * locally with the password cleared. Picker change handlers are attached after the initial
 * selections, so setup does not overwrite the credential's stored ids.
 */
using Pelrevio.MyPasswordApp.Controls;
using Pelrevio.MyPasswordApp.Helpers;
using Pelrevio.MyPasswordApp.Models;
using Pelrevio.MyPasswordApp.Services;
using Realms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pelrevio.MyPasswordApp.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddEditCredential : ContentPage
    {
        public long currentCredentialTypeId = -1;
        /// <summary>
        /// Starts at -1 and then follows the folder picker; InitializePage sets it from the initial
        /// folder.
        /// </summary>
        public long currentFolderId = -1;

        /// <summary>
        /// Same instance as originalCredential and BindingContext, so edits made through bindings
        /// and through the picker handlers all land on one object.
        /// </summary>
        Models.Credential CredentialItem { get; set; }
        CredentialHelper CredentialHelper { get; set; }

        string originalPassword;
        long originalFolderId;
        long originalClientId;
        Credential originalCredential;
        string originalDescription;
        /// <summary>
        /// Current write transaction. It is replaced each time it is rolled back and begun again,
        /// so it is always read through this field at the moment of use.
        /// </summary>
        Transaction transaction;
        /// <summary>
        /// CreatingFolder and CreatingCredentialType tell OnAppearing that the page is returning
        /// from a creation page and must open a new transaction.
        /// </summary>
        bool CreatingCredentialType;
        bool CreatingFolder;
        /// <summary>
        /// Client to restore when the vault toggle is turned off; the client handler only stores
        /// clients whose IsVault is false.
        /// </summary>
        Client PreviousClient { get; set; }
        /// <summary>
        /// The field initializer runs before either constructor body, so InitializePage can use
        /// RealmDB straight away.
        /// </summary>
        Realm RealmDB = RealmDBFactory.GetInstance();

        /// <summary>
        /// Loads the XAML only: no credential, transaction or handlers are set, so members that
        /// read CredentialItem or transaction have nothing to work with.
        /// </summary>
        public AddEditCredential()
        {
            InitializeComponent();
        }

        private void AddFolderTGR_Tapped(object sender, EventArgs e)
        {
            var folder = new Folder
            {
                Client_Id = ((Client)cmbClient.SelectedItem).Id
            };

            // The rollback drops uncommitted edits before navigating away. Because CreatingFolder
            // is set, OnAppearing later opens a new transaction and reapplies the form values.
            transaction.Rollback();
            CreatingFolder = true;

            // Index 0 is the "No Folder Selected" placeholder with Id 0, so any other index is a
            // real parent folder. At index 0 the new folder sits under the client, whose name is
            // shown as the parent, and Parent_Id is left unset.
            if (cmbFolder.SelectedIndex != 0)
            {
                folder.Parent_Id = ((Folder)cmbFolder.SelectedItem).Id;
                folder.ParentFolderName = ((Folder)cmbFolder.SelectedItem).Name;
            }
            else
            {
                folder.ParentFolderName = ((Client)cmbClient.SelectedItem).Name;
            }

            Navigation.PushAsync(new AddEditFolder(folder, this));
        }

        /// <summary>
        /// Re-queried on every access and filtered by the credential's current client, with the
        /// placeholder inserted first. A client with two folders gives three entries, the
        /// placeholder at index 0.
        /// </summary>
        List<Folder> Folders
        {
            get
            {
                List<Folder> currentClientFolders = RealmDB.All<Folder>().Where(n => n.Client_Id == CredentialItem.Client_Id).ToList();
                Folder noFolderSelected = new Folder
                {
                    Name = "No Folder Selected",
                    Id = 0
                };
                currentClientFolders.Insert(0, noFolderSelected);
                return currentClientFolders;
            }
        }
        /// <summary>
        /// All clients, unfiltered; the MyVaultAccess filter is applied only when filling the
        /// client picker.
        /// </summary>
        List<Client> Clients => RealmDB.All<Client>().ToList();

        List<CredentialType> CredentialTypes
        {
            get
            {
                var credentialTypes = RealmDB.All<CredentialType>().ToList();
                // Sorted with string.CompareTo, which compares culture-aware. Each access queries
                // and sorts again.
                credentialTypes.Sort((x, y) => x.Name.CompareTo(y.Name));
                return credentialTypes;
            }
        }

        /// <summary>
        /// The tap recognizers for the two "add on the fly" labels are attached after
        /// InitializePage has loaded the XAML that contains those labels.
        /// </summary>
        public AddEditCredential(Credential credential, long? folderId = null)
        {
            InitializePage(credential, folderId);
            var lblAddCredentialTypeOnTheFly_TGR = new TapGestureRecognizer();
            lblAddCredentialTypeOnTheFly_TGR.Tapped += AddCredentialTypeTGR_Tapped;
            lblAddCredentialTypeOnTheFly.GestureRecognizers.Add(lblAddCredentialTypeOnTheFly_TGR);

            var lblAddFolderOnTheFly_TGR = new TapGestureRecognizer();
            lblAddFolderOnTheFly_TGR.Tapped += AddFolderTGR_Tapped;
            lblAddFolderOnTheFly.GestureRecognizers.Add(lblAddFolderOnTheFly_TGR);
        }

        private void InitializePage(Credential credential, long? folderId = null)
        {
            // Designer generated
            InitializeComponent();

            // Custom intializations
            CredentialHelper = new CredentialHelper(credential);
            CreatingFolder = false;

            // Realm
            transaction = RealmDB.BeginWrite();
            // originalCredential is the same reference as the edited credential, not a snapshot of
            // its earlier values.
            originalCredential = credential;
            CredentialItem = credential;
            BindingContext = credential;
            Title = CredentialHelper.IsEdit ? "Edit Credential" : "Add Credential";
            // When editing, the stored password is not loaded into the box; it is fetched only
            // when the user reveals it or saves without typing one.
            tbxPassword.Placeholder = CredentialHelper.IsEdit ? "••••••••••••••••" : "";
            UpdateOnTheFlyButtons();

            // A passed folderId takes precedence for the original folder. For example, a new
            // credential opened with folderId 7 and Folder_Id 0 gives originalFolderId 7 and
            // currentFolderId 7.
            originalFolderId = folderId ?? credential.Folder_Id;
            originalClientId = credential.Client_Id;
            originalDescription = credential.Description;
            currentFolderId = originalFolderId;
            cmbFolder.ItemsSource = Folders;
            cmbFolder.ItemDisplayBinding = new Binding("Name");
            // The placeholder is selected first as the default before any specific folder is
            // looked up.
            cmbFolder.SelectedIndex = 0;

            // Checks for strange item id on folder items source, in which case we select first index which is set to "No Folder Selected" by default in Folders.

            if (credential.Folder_Id != 0)
            {
                cmbFolder.SelectedItem = Folders.FirstOrDefault(x => x.Id == credential.Folder_Id);
            }
            else if (folderId != null)
            {
                cmbFolder.SelectedItem = Folders.FirstOrDefault(x => x.Id == folderId.Value);
                // Only reached when the credential has no folder, so an existing folder assignment
                // is never replaced by the folderId argument.
                credential.Folder_Id = folderId.Value;
            }

            // Attached after the initial selection, so setting index 0 above does not write
            // Folder_Id 0 into the credential.
            cmbFolder.SelectedIndexChanged += CmbFolder_SelectedIndexChanged;

            // Without MyVaultAccess, every client with IsVault true, personal or company vault, is
            // left out of the picker.
            if (PermissionStore.MyVaultAccess)
            {
                cmbClient.ItemsSource = Clients;
            }
            else
            {
                cmbClient.ItemsSource = Clients.Where(n => !n.IsVault).ToList();
            }

            cmbClient.ItemDisplayBinding = new Binding("Name");

            // Client_Id 0 means no client, so the picker stays empty and SavePassword later
            // reports "Client is required".
            if (credential.Client_Id != 0)
            {
                cmbClient.SelectedItem = Clients.FirstOrDefault(x => x.Id == credential.Client_Id);
                CredentialItem.Client_Name = ((Client)cmbClient.SelectedItem).Name;
                // The toggle handler is attached only later, so setting the toggle here does not
                // move the client picker.
                SetMyVaultToggle();
            }

            // Attached after the initial selection, so it does not reset the folder picker that
            // was just restored.
            cmbClient.SelectedIndexChanged += CmbClient_SelectedIndexChanged;

            cmbCredentialType.ItemsSource = CredentialTypes;
            cmbCredentialType.ItemDisplayBinding = new Binding("Name");

            if (!string.IsNullOrEmpty(credential.Credential_Name))
            {
                // The type is matched by name, not by id. An unknown name falls back to the
                // alphabetically first type, and First throws if there are no credential types at
                // all.
                var curCredentialType = CredentialTypes.FirstOrDefault(x => x.Name == credential.Credential_Name);

                if (curCredentialType == null)
                {
                    curCredentialType = CredentialTypes.First();
                }
                
                cmbCredentialType.SelectedItem = curCredentialType;
                CredentialItem.CredentialId = curCredentialType.Id;
            }

            cmbCredentialType.SelectedIndexChanged += CmbCredentialType_SelectedIndexChanged;

            cbxIsVault.IsEnabled = PermissionStore.MyVaultAccess;
            cbxIsVault.Toggled += CbxIsVault_Toggled;

            if (cbxIsVault.IsToggled)
            {
                // With the toggle on, the credential is in the personal vault, so the restore
                // target is the first client with IsVault false and Is_Company_Vault true.
                // Otherwise it is the credential's own client, or null when Client_Id matches
                // none.
                PreviousClient = Clients.FirstOrDefault(x => !x.IsVault && x.Is_Company_Vault);
            }
            else
            {
                PreviousClient = Clients.FirstOrDefault(x => x.Id == credential.Client_Id);
            }

            // Randomize Anim
            Animation rotateAnimation = new Animation((v) => btnRandomize.Rotation = v, -360, 1);
            // The repeat callback always returns true, so the animation (16 ms rate, 2000 ms per
            // round) loops for the life of the page. The finished callback sets the rotation back
            // to -360 after each round.
            rotateAnimation.Commit(this, "RotateLoop", 16, 2000, null, (v, c) => btnRandomize.Rotation = -360, () => true);

            // TOTP
            if (CredentialHelper.IsEdit)
            {
                // The section is shown when the credential already has TOTP or the user may add
                // it; otherwise it is collapsed to height 0 and hidden.
                if (credential.Totp || (!credential.Totp && PermissionStore.PasswordTotpAddRemove))
                {
                    // An Id of 0 is passed as an empty string and a null username as an empty
                    // string.
                    totpElement.Init(credential.Totp, credential.Id != 0 ? credential.Id.ToString() : "", credential.Username != null ? credential.Username : "", true, PermissionStore.PasswordTotpAddRemove);
                    totpElement.beforeTOTPSave += beforeTotpSave;
                    totpElement.afterTOTPSave += afterTotpSave;
                }
                else
                {
                    stckTOTP.HeightRequest = 0;
                    stckTOTP.IsVisible = false;
                }
            }
            else
            {
                // A new credential gets a TOTP section only with add/remove permission, and it
                // starts with TOTP off.
                if (PermissionStore.PasswordTotpAddRemove)
                {
                    totpElement.Init(false, "", "", true, PermissionStore.PasswordTotpAddRemove);
                    totpElement.beforeTOTPSave += beforeTotpSave;
                    totpElement.afterTOTPSave += afterTotpSave;
                }
                else
                {
                    stckTOTP.HeightRequest = 0;
                    stckTOTP.IsVisible = false;
                }
            }
        }

        private void SetMyVaultToggle()
        {
            // The personal vault is the vault client that is not the company vault. If there is
            // none, the toggle keeps its current state.
            var myVault = Clients.FirstOrDefault(x => x.IsVault && !x.Is_Company_Vault);
            if (myVault != null)
            {
                cbxIsVault.IsToggled = CredentialItem.Client_Id == myVault.Id;
            }
        }

        private void beforeTotpSave(object sender, EventArgs e)
        {
            // Paired with afterTotpSave, so the TOTP element's own save runs while this page holds
            // no open transaction.
            transaction.Rollback();
        }

        private void afterTotpSave(object sender, EventArgs e)
        {
            // The rollback discarded the form's edits, so a new transaction is begun and the
            // values are reapplied from the UI.
            transaction = RealmDB.BeginWrite();
            UpdateCredentialFromUI();
        }

        private void UpdateOnTheFlyButtons()
        {
            // Adding a folder is offered for the personal vault or with folder permission; this
            // runs again on every client change.
            lblAddFolderOnTheFly.IsVisible = CredentialHelper.IsMyVault() || PermissionStore.FolderAddEdit;
            lblAddCredentialTypeOnTheFly.IsVisible = PermissionStore.CredentialTypesAddEdit;
        }

        private void CbxIsVault_Toggled(object sender, ToggledEventArgs e)
        {
            if (cbxIsVault.IsToggled)
            {
                // This selects the personal vault, the vault client that is not the company vault.
                // The client SelectedIndexChanged handler then updates the credential.
                cmbClient.SelectedItem = Clients.FirstOrDefault(x => x.IsVault && !x.Is_Company_Vault);
            }
            else
            {
                // Turning the toggle off restores the last non-vault client. If that is null, the
                // client handler skips any index of -1.
                cmbClient.SelectedItem = PreviousClient;
            }
        }

        private void CmbCredentialType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // An index of -1 means nothing is selected, and then the credential is left unchanged.
            if (cmbCredentialType.SelectedIndex != -1)
            {
                CredentialItem.Credential_Name = (cmbCredentialType.SelectedItem as CredentialType).Name;
                CredentialItem.CredentialId = ((CredentialType)cmbCredentialType.SelectedItem).Id;
            }
        }

        private void CmbClient_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cmbClient.SelectedIndex != -1)
            {
                CredentialItem.Client_Id = ((Client)cmbClient.SelectedItem).Id;
                CredentialItem.Client_Name = ((Client)cmbClient.SelectedItem).Name;
                // Folders depend on the client, so the list is rebuilt for the new client and
                // reset to the placeholder.
                cmbFolder.ItemsSource = Folders;
                cmbFolder.SelectedIndex = 0;

                if (!((Client)cmbClient.SelectedItem).IsVault)
                {
                    // PreviousClient is updated before SetMyVaultToggle. Example: the toggle is on
                    // and the user picks a normal client, so PreviousClient becomes that client,
                    // the toggle turns off, and its handler selects the same client again instead
                    // of an older one.
                    PreviousClient = (Client)cmbClient.SelectedItem;
                }

                SetMyVaultToggle();
                UpdateOnTheFlyButtons();
            }
        }

        private void CmbFolder_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cmbFolder.SelectedIndex != -1)
            {
                CredentialItem.Folder_Id = ((Folder)cmbFolder.SelectedItem).Id;
                currentFolderId = ((Folder)cmbFolder.SelectedItem).Id;
            }
        }

        async void cbxShowPassword_PropertyChanged(object sender, EventArgs e)
        {
            await ToggleButton();

            // Runs only when the box is still masked (about to reveal), the credential is being
            // edited, and no password has been fetched yet. After one fetch, later toggles reuse
            // it.
            if (tbxPassword.IsPassword && CredentialHelper.IsEdit && string.IsNullOrEmpty(CredentialItem.Password) && string.IsNullOrEmpty(originalPassword))
            {
                CredentialItem.Password = CredentialHelper.GetPasswordNonAsync();
                if (string.IsNullOrEmpty(originalPassword))
                {
                    originalPassword = CredentialItem.Password;
                }
            }

            await ViewPassword();

            // The TOTP code is shown only while the password is visible.
            if (stckTOTP.IsVisible)
            {
                totpElement.ToggleTOTPCode(!tbxPassword.IsPassword);
            }

            // -1 restores the button's default height, and the spinner collapses and stops.
            toglButton.HeightRequest = -1;
            credentialToglInd.HeightRequest = 0;
            credentialToglInd.IsRunning = false;
        }

        private async Task ToggleButton()
        {
            toglButton.HeightRequest = 0;
            credentialToglInd.HeightRequest = -1;
            credentialToglInd.IsRunning = true;

            // The short delay lets the spinner appear before the password fetch that follows.
            await Task.Delay(100);
        }

        private async Task ViewPassword()
        {
            // Flips the masking, then picks the button glyph from the new state.
            tbxPassword.IsPassword = !tbxPassword.IsPassword;
            toglButton.Text = tbxPassword.IsPassword ? "\uf06e" : "\uf070";
            tbxPassword.Text = CredentialItem.Password;

            await Task.Delay(100);
        }

        private async Task ShowGeneratedPassword()
        {
            // A generated password is shown masked, and the randomize button's rotation is reset
            // to 0.
            tbxPassword.IsPassword = true;
            tbxPassword.Text = CredentialItem.Password;
            btnRandomize.Rotation = 0;
            toglButton.Text = "\uf06e";
        }

        async void RandomizePassword_Tapped(object sender, EventArgs e)
        {
            var cancelOnPassword = new CancellationTokenSource();
            // Not awaited, so the spin runs while the password is fetched. The token is checked
            // only between turns, so after the Cancel the current turn still finishes.
            RotateElement(btnRandomize, cancelOnPassword.Token);
            CredentialItem.Password = await DataStore.GetRandomPassword();
            await ShowGeneratedPassword();
            cancelOnPassword.Cancel();
        }

        async Task RotateElement(VisualElement element, CancellationToken cancellation)
        {
            while (!cancellation.IsCancellationRequested)
            {
                // One linear 800 ms full turn, then an instant jump back to 0 so the next turn
                // starts from the same angle.
                await element.RotateTo(360, 800, Easing.Linear);
                await element.RotateTo(0, 0);
            }
        }

        async Task SavePassword()
        {
            try
            {
                string error;
                // Typed text is validated and copied only when the box is non-empty. When editing,
                // an empty box leaves the password to be fetched further down.
                if (!string.IsNullOrEmpty(tbxPassword.Text))
                {
                    if (CheckPassword(tbxPassword.Text, out error))
                    {
                        CredentialItem.Password = tbxPassword.Text;
                    }
                    else
                    {
                        lblStatus.Text = error;
                        lblStatus.IsVisible = true;
                        return;
                    }
                }

                // Checks run in order and the first failure is shown. The transaction stays open
                // so the user can correct the form and save again.
                if (CredentialItem.CredentialId <= 0)
                {
                    lblStatus.Text = "Credential Type is required";
                    lblStatus.IsVisible = true;
                    return;
                }

                if (string.IsNullOrEmpty(CredentialItem.Username))
                {
                    lblStatus.Text = "Username is required";
                    lblStatus.IsVisible = true;
                    return;
                }

                if (string.IsNullOrEmpty(CredentialItem.Description))
                {
                    lblStatus.Text = "Description is required";
                    lblStatus.IsVisible = true;
                    return;
                }

                if (string.IsNullOrEmpty(CredentialItem.Password) && !CredentialHelper.IsEdit)
                {
                    lblStatus.Text = "Password is required";
                    lblStatus.IsVisible = true;
                    return;
                }

                if (cmbClient.SelectedItem == null)
                {
                    lblStatus.Text = "Client is required";
                    lblStatus.IsVisible = true;
                    return;
                }

                // The loading label and save button are swapped by inverting them, and every
                // failure path below inverts them back.
                lblLoading.IsVisible = !lblLoading.IsVisible;
                btnSave.IsVisible = !btnSave.IsVisible;

                // When editing with no new password typed or revealed, the current password is
                // fetched so the server receives it.
                if (CredentialItem.Password == null && CredentialHelper.IsEdit)
                {
                    CredentialItem.Password = CredentialHelper.GetPasswordNonAsync();
                }


                // The TOTP flag is taken from the element only when the user may add or remove
                // TOTP.
                if (PermissionStore.PasswordTotpAddRemove)
                {
                    CredentialItem.Totp = totpElement.TOTPSet;
                }

                // For an edit, TOTP is handled before the server save using the existing Id, and a
                // failure stops the save before anything is sent.
                if (CredentialHelper.IsEdit && totpElement.HasChanges())
                {
                    if (!HandleTOTP(CredentialItem.Id.ToString()))
                    {
                        lblStatus.Text = "Failed to update TOTP Code";
                        lblLoading.IsVisible = !lblLoading.IsVisible;
                        btnSave.IsVisible = !btnSave.IsVisible;
                        lblStatus.IsVisible = true;

                        return;
                    }
                }

                CredentialItem.URL = CredentialHelper.FormatUrl(CredentialItem.URL);
                // The server save comes before any local commit. If it fails, the transaction
                // stays open for another attempt.
                var result = await DataStore.SavePassword(CredentialItem);

                if (result.Success)
                {
                    if (!CredentialHelper.IsEdit)
                    {
                        // A TOTP failure here still lets the save continue, because the credential
                        // already exists on the server. The loading and save toggles are set back
                        // below, so they end in their original state.
                        if (!HandleTOTP(result.Id.ToString()))
                        {
                            lblStatus.Text = "Credential saved but failed to update TOTP Code";
                            lblLoading.IsVisible = !lblLoading.IsVisible;
                            btnSave.IsVisible = !btnSave.IsVisible;
                            lblStatus.IsVisible = true;
                        }

                        // A new credential takes the server's Id and vault flags derived from the
                        // helper, and is added with update false before the commit.
                        CredentialItem.Id = result.Id;
                        CredentialItem.Password = null;
                        CredentialItem.IsVault = CredentialHelper.IsMyVault();
                        CredentialItem.Is_Company_Vault = CredentialHelper.IsCompanyVault();
                        RealmDB.Add(CredentialItem, update: false);
                        transaction.Commit();
                    }
                    else
                    {
                        // As for a new credential, the local copy never keeps the password.
                        CredentialItem.Password = null;
                        transaction.Commit();
                    }
                    
                    await UpdateUI();

                    lblLoading.IsVisible = false;
                    btnSave.IsVisible = true;
                }
                else
                {
                    // The loading and save toggles are set back and the server's message is shown.
                    lblLoading.IsVisible = !lblLoading.IsVisible;
                    btnSave.IsVisible = !btnSave.IsVisible;
                    lblStatus.Text = result.Message;
                    lblStatus.IsVisible = true;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Failed to save credential", ex);
                // The rollback discards all local edits. Any error from trying to close a modal is
                // ignored so the message can still be shown.
                transaction.Rollback();

                try
                {
                    await Navigation.PopModalAsync();
                }
                catch (Exception) { }

                lblStatus.Text = ex.Message;
                lblStatus.IsVisible = true;
            }
        }

        private bool HandleTOTP(string credentialID)
        {
            var saveSuccess = true;

            // With a new setup code, a code marked deleted is removed first and the new one is
            // saved only if that worked. With no setup code, a failed delete resets the deletion
            // mark. With nothing pending, the result is true.
            if (totpElement.HasTOTPSetupCode)
            {
                if (totpElement.IsCodeDeleted())
                {
                    saveSuccess = totpElement.DeleteCode();
                }
                if (saveSuccess)
                {
                    saveSuccess = totpElement.SaveTOTP(credentialID, CredentialItem.Username);
                }
            }
            else if (totpElement.IsCodeDeleted())
            {
                saveSuccess = totpElement.DeleteCode();

                if (!saveSuccess)
                {
                    totpElement.ResetDeletedCode();
                }
            }

            return saveSuccess;
        }

        bool CheckPassword(string password, out string errorMessage)
        {
            errorMessage = "";

            // A length of 150 is rejected and 149 accepted, and " abc" fails the space check. It
            // is called only with non-empty text, so indexing the first and last characters is in
            // range.
            if (password.Length >= 150)
            {
                errorMessage = "Password is too long, must be under 150 characters.";
                return false;
            }

            if (password[0] == ' ' || password[password.Length - 1] == ' ')
            {
                errorMessage = "Password cannot have leading or trailing white space.";
                return false;
            }

            return true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Returning from a creation page: the flags are cleared so later appearances skip
            // this, and a new transaction replaces the one rolled back before navigating.
            if (CreatingFolder || CreatingCredentialType)
            {
                CreatingFolder = false;
                CreatingCredentialType = false;

                transaction = RealmDB.BeginWrite();
                UpdateCredentialFromUI();
            }
        }
    }
}
