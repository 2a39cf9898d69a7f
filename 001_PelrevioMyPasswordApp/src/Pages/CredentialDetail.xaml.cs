/*
 * Shows one credential from the Realm database on a Xamarin.Forms page and offers copy, view,
 * launch, edit and disable actions for it. The credential constructor binds the page to the given
 * credential and fills in its folder name. OnAppearing then reloads that credential by Id,
 * rebuilds the CredentialHelper, hides the password again and starts the TOTP element, whose timer
 * OnDisappearing cancels. Password visibility is kept in the HeightRequest of two labels, where -1
 * means sized to content (shown) and 0 means collapsed. Password, edit and disable actions are
 * allowed when the credential belongs to a personal vault client or when the matching
 * PermissionStore flag is set.
 */
using Pelrevio.MyPasswordApp.Controls;
using Pelrevio.MyPasswordApp.Helpers;
using Pelrevio.MyPasswordApp.Models;
using Pelrevio.MyPasswordApp.Services;
using Plugin.Clipboard;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pelrevio.MyPasswordApp.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CredentialDetail : ContentPage
    {
        private CredentialHelper helper;
        public CredentialDetail()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs a new Realm query on every read and returns a fresh list holding only the folders
        /// of the current credential's client.
        /// </summary>
        List<Folder> Folders
        {
            get
            {
                return RealmDBFactory.GetInstance().All<Folder>()
                    .Where(x => x.Client_Id == CredentialItem.Client_Id)
                    .ToList();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Reloads the credential by Id so edits saved on another page show here; it relies on
            // CredentialItem already being set by the credential constructor, and a null result
            // (the credential was removed) is guarded for the folder lookup and the TOTP init below.
            CredentialItem = RealmDBFactory.GetInstance().All<Credential>().Where(n => n.Id == CredentialItem.Id).FirstOrDefault();
            // The helper is rebuilt from the reloaded object, so its copy and launch actions use
            // the latest saved values.
            this.helper = new CredentialHelper(CredentialItem);
            this.BindingContext = CredentialItem;

            if (CredentialItem != null)
            {
                // The name is empty when the credential has no folder any more, or when its folder
                // Id is not among this client's folders.
                FolderName.Text = Folders.FirstOrDefault(x => x.Id == CredentialItem.Folder_Id)?.Name;
            }

            // A password left visible when the page was last shown is hidden again here.
            // ToggleButtonText is not awaited, but it sets the icon before its first await, so the
            // icon is already set. The height is -1 at that point, so it picks the second icon.
            // Clearing the text makes the next view fetch the password again.
            if (lblPassword.HeightRequest < 0)
            {
                ToggleButtonText(btnViewPassword, lblPassword, "\uF070", "\uF06E");
                lblPassword.Text = "";
                lblPassword.HeightRequest = 0;
                lblPasswordHidden.HeightRequest = -1;
            }
            if (CredentialItem != null)
                totpElement.Init(CredentialItem.Totp, CredentialItem.Id.ToString(), CredentialItem.Username, false, PermissionStore.PasswordTotpAddRemove);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Stops the TOTP refresh while the page is off screen. OnAppearing calls Init again
            // when the page returns.
            totpElement.CancelTimer();
        }
        public CredentialDetail(Credential credential)
        {
            InitializeComponent();
            CredentialItem = credential;
            this.helper = new CredentialHelper(credential);
            this.BindingContext = credential;
            lblStatus.IsVisible = false;

            // A Folder_Id of 0 means the credential has no folder, so the folder row is disabled
            // instead of looked up.
            if (credential.Folder_Id != 0)
            {
                FolderName.Text = Folders.FirstOrDefault(x => x.Id == credential.Folder_Id)?.Name;
            }
            else
            {
                stkFolder.IsEnabled = false;
            }
        }

        private Credential CredentialItem { get; set; }

        private async void btnLaunchWebsite_Clicked(object sender, EventArgs e)
        {
            // Only an empty string stops here. A null URL still goes on to LaunchWebsite.
            if (CredentialItem.URL == "") return;

            // With this setting on, the password is put on the clipboard before the site opens,
            // with the button hidden meanwhile; it is shown again below.
            if (AppSettings.URLAlwaysCopyPassword)
            {
                btnLaunchWebsite.IsVisible = !btnLaunchWebsite.IsVisible;

                CrossClipboard.Current.SetText(DataStore.GetPasswordNonAsync(CredentialItem));
            }

            btnLaunchWebsite.IsVisible = true;
            helper.LaunchWebsite(this);
        }

        private void btnCopyUsername_Clicked(object sender, EventArgs e)
        {
            helper.CopyUsername(this);
        }

        private async void btnCopyPassword_Clicked(object sender, EventArgs e)
        {
            // Copying is allowed for a personal vault item, or with either the view or the edit
            // password permission.
            if (IsMyVaultItem() || PermissionStore.PasswordView || PermissionStore.PasswordEdit)
            {
                // The button stays hidden while the copy is awaited and is restored afterwards.
                // The TOTP code is then set to show.
                btnCopyPassword.IsVisible = !btnCopyPassword.IsVisible;
                await helper.CopyPassword(this);
                btnCopyPassword.IsVisible = !btnCopyPassword.IsVisible;
                totpElement.ToggleTOTPCode(true);
            }
            else
            {
                await DisplayAlert("Permission Denied", "You do not have access to copy passwords", "OK");
            }
        }

        private async Task CopyPassword()
        {
            copyToglInd.IsVisible = !copyToglInd.IsVisible;
            viewToglInd.HeightRequest = -1;

            await Task.Delay(100); // Allow toggle to work
        }

        /// <summary>
        /// Swaps the two labels. When the password label is shown (-1), it collapses and the
        /// placeholder shows, and the reverse happens when it is collapsed.
        /// </summary>
        private async Task ViewPassword()
        {
            if (this.lblPassword.HeightRequest < 0)
            {
                this.lblPasswordHidden.HeightRequest = -1;
                this.lblPassword.HeightRequest = 0;
            }
            else
            {
                this.lblPasswordHidden.HeightRequest = 0;
                this.lblPassword.HeightRequest = -1;
            }

            await Task.Delay(100); // Allow toggle to work
        }
        private async Task ToggleButtonText(Label button, Label entry, string buttonActiveIcon, string buttonInactiveIcon)
        {
            // The icon depends on the label's height before the swap. A collapsed label (0) gives
            // the active icon, which matches the state it is about to enter.
            button.Text = entry.HeightRequest >= 0 ? buttonActiveIcon : buttonInactiveIcon;

            await Task.Delay(100); // Allow toggle to work
        }

        private async void btnViewPassword_Clicked(object sender, EventArgs e)
        {
            if (IsMyVaultItem() || PermissionStore.PasswordView || PermissionStore.PasswordEdit)
            {
                btnViewPassword.IsVisible = !btnViewPassword.IsVisible;

                // Check if password label is hidden and the password is empty
                if (lblPassword.HeightRequest == 0 && string.IsNullOrEmpty(lblPassword.Text))
                {
                    // The password is fetched only when the label is collapsed and still empty. So
                    // it is read at most once each time the page appears, until OnAppearing clears
                    // it.
                    string savedPassword = GetPasswordNonAsync();

                    if (string.IsNullOrEmpty(lblPassword.Text))
                    {
                        lblPassword.Text = savedPassword;
                    }
                }

                // The icon is set before ViewPassword swaps the heights, and the TOTP call reads
                // the height after the swap. A height below zero then means the password is now
                // visible.
                await ToggleButtonText(btnViewPassword, lblPassword, "\uF070", "\uF06E");
                await ViewPassword();
                btnViewPassword.IsVisible = !btnViewPassword.IsVisible;
                totpElement.ToggleTOTPCode(lblPassword.HeightRequest < 0);
            }
            else
            {
                await DisplayAlert("Permission Denied", "You do not have access to view passwords", "OK");
            }
        }

        public string GetPasswordNonAsync()
        {
            // Pass credential to datastore to get credential password
            return DataStore.GetPasswordNonAsync(CredentialItem);
        }

        public async Task<string> GetPassword()
        {
            // Pass credential to datastore to get credential password
            return await DataStore.GetPassword(CredentialItem);
        }

        private async void ToolbarItem_Clicked_DisableCredential(object sender, EventArgs e)
        {
            if (IsMyVaultItem() || PermissionStore.PasswordArchive)
            {
                // There is no cancel or destroy button. Any answer other than "Yes", including
                // dismissing the sheet, leaves the credential unchanged.
                var action = await DisplayActionSheet("Are you sure you wish to disable this credential?", null, null, "Yes", "No");
                if (action != "Yes") return;

                try
                {
                    // On success the page pops back to the previous page. Otherwise the service's
                    // own message is shown.
                    var result = await DataStore.DisableCredential(CredentialItem);

                    if (result.Success == true)
                    {
                        // Send back to credentials page
                        await this.Navigation.PopAsync();
                        return;
                    }

                    await DisplayAlert("Disabled Failed", result.Message, "OK");
                }
                catch (Exception ex)
                {
                    // The request id returned by the logger is shown to the user next to the
                    // exception message.
                    string requestId = Logger.WriteLog("Failed to save disable credential", ex);
                    await DisplayAlert("Disabled Failed", ex.Message + " \n\nRequest Id: " + requestId, "OK");
                }
            }
            else
            {
                await DisplayAlert("Permission Denied", "You do not have access to disable passwords", "OK");
            }
        }

        private async void ToolbarItem_Clicked_EditCredential(object sender, EventArgs e)
        {
            if (IsMyVaultItem() || PermissionStore.PasswordEdit)
            {
                // The push is started without being awaited. The page reloads the edited
                // credential in OnAppearing when it comes back.
                EditCredential(CredentialItem);
            }
            else
            {
                await DisplayAlert("Permission Denied", "You do not have access to edit passwords", "OK");
            }
        }

        private void ToolbarItem_Clicked_Settings(object sender, EventArgs e)
        {
            this.Navigation.PushAsync(new Settings());
        }

        private void EditCredential(Credential cred)
        {
            var page = new AddEditCredential(cred, null);
            this.Navigation.PushAsync(page);
        }
        /// <summary>
        /// Creates an unsaved Folder tied only to the given client and opens it in the add/edit
        /// folder page.
        /// </summary>
        private void CreateFolder(long clientId)
        {
            Folder folder = new Folder
            {
                Client_Id = clientId
            };
            var page = new AddEditFolder(folder, null);
            this.Navigation.PushAsync(page);
        }
        /// <summary>
        /// Same pattern as CreateFolder, but opens a new credential for the client in
        /// AddEditCredential.
        /// </summary>
        private void CreateCredential(long clientId)
        {
            Credential credential = new Credential
            {
                Client_Id = clientId
            };
            var page = new AddEditCredential(credential, null);
            this.Navigation.PushAsync(page);
        }

        /// <summary>
        /// True only when the credential's client exists, is a vault, and is not a company vault. A
        /// missing client counts as not a personal vault item.
        /// </summary>
        private bool IsMyVaultItem()
        {
            var client = RealmDBFactory.GetInstance().All<Client>()
                    .FirstOrDefault(x => x.Id == CredentialItem.Client_Id);

            return client != null && client.IsVault && !client.Is_Company_Vault;
        }

    }
}
