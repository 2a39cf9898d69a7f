/*
 * Creates a credential type. A Realm write transaction opens as soon as the page is built, and a
 * new, empty CredentialType is bound to the form. On save, the name is checked and the object is
 * sent to DataStore. Only on success does the object get the returned id, get added to Realm and
 * have the transaction committed. The page then leaves the navigation stack, and any calling page
 * receives the new id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Realms;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Pelrevio.MyPasswordApp.Models;
using Pelrevio.MyPasswordApp.Helpers;
using Pelrevio.MyPasswordApp.Services;

namespace Pelrevio.MyPasswordApp.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddEditCredentialType : ContentPage
    {
        Realms.Realm RealmDB = RealmDBFactory.GetInstance();

        Transaction transaction;

        CredentialType credentialType;

        AddEditCredential CallingPage;

        public AddEditCredentialType(AddEditCredential callingPage = null)
        {
            InitializeComponent();

            // Stays open for the page's life; it ends either by Commit after a successful save or
            // by Rollback in OnDisappearing.
            this.transaction = RealmDB.BeginWrite();
            this.credentialType = new CredentialType();
            this.BindingContext = this.credentialType;

            CallingPage = callingPage;
        }

        private async void btnSave_Clicked(object sender, EventArgs e)
        {
            Results results = await SaveCredentialType();

            // A null result means validation or an exception stopped the save, so the caller keeps
            // its current selection.
            if (results != null && results.Success && this.CallingPage != null)
            {
                this.CallingPage.currentCredentialTypeId = results.Id;
            }
        }

        private async Task<Results> SaveCredentialType()
        {
            try
            {
                //validate form inputs
                if (String.IsNullOrEmpty(tbtCredentialType.Text))
                {
                    await DisplayAlert("Save Failed", "Credential Type name can not be empty!", "OK");
                    return null;
                }

                // The remote save runs first; Realm is only written when it reports Success.
                Results returnResults = await DataStore.SaveCredentialType(this.credentialType);
                if (returnResults.Success == true)
                {
                    //First update id of the object
                    credentialType.Id = returnResults.Id;

                    //Save local
                    RealmDB.Add<CredentialType>(this.credentialType, false);

                    //Commit transaction
                    transaction.Commit();

                    // The button was visible when clicked, so this hides it once the transaction
                    // is committed.
                    btnSave.IsVisible = !btnSave.IsVisible;

                    await this.UpdateUI();
                }
                else
                {
                    // The transaction stays open here, so the user can correct the input and save
                    // again.
                    btnSave.IsVisible = true;

                    lblStatus.Text = returnResults.Message;
                    lblStatus.IsVisible = true;
                }
                return returnResults;
            }
            catch (Exception ex)
            {
                string requestId = Logger.WriteLog("Failed to save credential type", ex);
                await DisplayAlert("Save Failed", ex.Message + " \n\nRequest Id: " + requestId, "OK");
                return null;
            }
        }

        private async Task UpdateUI()
        {
            var enumerator = this.Navigation.NavigationStack.GetEnumerator();
            while (enumerator.MoveNext())
            {
                // Matches by type, removes the first AddEditCredentialType found and stops.
                if (enumerator.Current.GetType() == typeof(AddEditCredentialType))
                {
                    //Remove AddEditCredentialType from Navigation Stack                
                    this.Navigation.RemovePage(enumerator.Current);

                    break;
                }
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // A pending write is undone only if Commit never ran.
            if (RealmDB.IsInTransaction)
            {
                transaction.Rollback();
            }
        }
    }
}
