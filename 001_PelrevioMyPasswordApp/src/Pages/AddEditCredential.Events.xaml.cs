/*
 * Copies the edit form's fields into CredentialItem, restoring the chosen credential type and
 * folder by stored id when returning from the pages that add them. Event handlers save the
 * credential, open settings or the credential-type page, and track the password text. The page
 * works inside an open Realm transaction held in the transaction field. Leaving the page rolls
 * that transaction back unless the CreatingCredentialType or CreatingFolder flag shows a child
 * page was opened. UpdateUI removes the edit page from the navigation stack.
 */
using Pelrevio.MyPasswordApp.Models;
using Pelrevio.MyPasswordApp.Services;
using Realms;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pelrevio.MyPasswordApp.Pages
{
    public partial class AddEditCredential : ContentPage
    {
        #region Methods

        private void UpdateCredentialFromUI()
        {
            //save and load current Credential Type after coming back from "add credential type"
            var currentCredType = (Models.CredentialType)cmbCredentialType.SelectedItem;
            // A currentCredentialTypeId of -1 means no stored type, so the combo box selection is
            // kept; otherwise the type with that id wins, e.g. id 3 picks the CredentialTypes
            // entry whose Id is 3, or null if none matches.
            if (currentCredentialTypeId != -1)
            {
                currentCredType = CredentialTypes.Where(x => x.Id == currentCredentialTypeId).FirstOrDefault();
            }
            // Resetting ItemsSource shows any type added on the child page.
            cmbCredentialType.ItemsSource = CredentialTypes;
            if (currentCredType != null)
            {
                CredentialItem.Credential_Name = currentCredType.Name;
                CredentialItem.CredentialId = currentCredType.Id;
                cmbCredentialType.SelectedItem = currentCredType; //do not change to selectedindex
            }

            CredentialItem.Notes = tbxNotes.Text;
            CredentialItem.Description = tbxDescription.Text;
            CredentialItem.URL = tbxURL.Text;
            CredentialItem.Username = tbxUsername.Text;
            var client = (Models.Client)cmbClient.SelectedItem;
            // Requires a selected client; a null SelectedItem would throw here.
            CredentialItem.Client_Id = client.Id;
            CredentialItem.Client_Name = client.Name;
            CredentialItem.Password = tbxPassword.Text;

            //save and load current folder after coming back from add folder
            cmbFolder.ItemsSource = Folders;
            var currentFolder = RealmDB.All<Folder>().Where(x => x.Id == currentFolderId).FirstOrDefault();
            // Falls back to the first folder when currentFolderId matches nothing, so Folders must
            // hold at least one entry.
            cmbFolder.SelectedItem = currentFolder ?? cmbFolder.ItemsSource[0];
            CredentialItem.Folder_Id = ((Models.Folder)cmbFolder.SelectedItem).Id;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (RealmDB.IsInTransaction && CreatingCredentialType == false && CreatingFolder == false)
            {
                transaction.Rollback();
            }
        }

        async Task UpdateUI()
        {
            //remove add/edit page from stack
            foreach (var page in Navigation.NavigationStack.ToList())
            {
                if (page.GetType() == typeof(AddEditCredential))
                {
                    // Only the first AddEditCredential found is removed; iterating a copy lets the
                    // stack change during the loop.
                    Navigation.RemovePage(page);
                    break;
                }
            }
        }

        private void btnSave_Clicked(object sender, EventArgs e)
        {
            SavePassword();
        }

        private void ToolbarItem_Clicked_Settings(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Settings());
        }

        private void tbxPassword_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue != "" || string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                CredentialItem.Password = e.NewTextValue;
            }
        }

        private async void AddCredentialTypeTGR_Tapped(object sender, EventArgs e)
        {
            // Discards pending edits before leaving; the flag set next tells OnDisappearing the
            // page is only being covered.
            transaction.Rollback();
            CreatingCredentialType = true;
            var addCredentialTypePage = new AddEditCredentialType(this);
            await Navigation.PushAsync(addCredentialTypePage);
        }

        #endregion
    }
}
