/*
 * Creates or edits a folder inside a Realm write transaction that opens when the page is built.
 * The picker lists the same client's folders behind a "No Folder Selected" entry with Id 0, which
 * maps to a null parent. On a successful DataStore.SaveFolder, a new folder takes the returned Id
 * and is added to Realm, the transaction commits and the page leaves the stack. Leaving without a
 * commit rolls the edits back.
 */
using System.Threading.Tasks;
using Pelrevio.MyPasswordApp.Models;
using Pelrevio.MyPasswordApp.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.Collections.Generic;
using System.Linq;
using Pelrevio.MyPasswordApp.Helpers;
using Realms;

namespace Pelrevio.MyPasswordApp.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AddEditFolder : ContentPage
    {
		Transaction transaction;
		AddEditCredential CallingPage;

		//Class Properties
		private Folder FolderItem { get; set; }

		private List<Folder> Folders
		{
			get
			{
				// Rebuilt on every read: the folders sharing FolderItem's Client_Id, with the Id 0
				// entry inserted first.
				List<Folder> folders = RealmDB.All<Folder>().Where(n => n.Client_Id == FolderItem.Client_Id).ToList();
				Folder noFolderSelected = new Folder() { Name = "No Folder Selected" , Id = 0};
				folders.Insert(0, noFolderSelected);
				return folders;
			}
		}
		private Realm RealmDB = RealmDBFactory.GetInstance();

		public AddEditFolder(Folder folder, AddEditCredential callingPage = null)
		{



			InitializeComponent();

			// Opened before binding, so changes the bound controls make to a stored folder fall
			// inside a write; OnDisappearing ends it if Save never commits.
			transaction = RealmDB.BeginWrite();

			FolderItem = folder;
			BindingContext = folder;
			CallingPage = callingPage;

			cmbFolder.ItemDisplayBinding = new Binding("Name");
			cmbFolder.ItemsSource = Folders;

			if(folder.Parent_Id != null && folder.Parent_Id != 0)
			{
				cmbFolder.SelectedItem = Folders.FirstOrDefault(x => x.Id == folder.Parent_Id);
			}
			else
			{ 
				cmbFolder.SelectedIndex = 0;
			}

			
			
		}

		//Class Events
		async void btnSave_Clicked(object sender, EventArgs e)
		{
			Results results = await SaveFolder();
			//If folder is created, bubble currentFolderId to parent page.
			if(results != null && results.Success && CallingPage != null)
			{
				// Hands the saved folder's Id back to the credential page that opened this one.
				CallingPage.currentFolderId = results.Id;
			}
		}

		

		void cmbFolder_SelectedIndexChanged(object sender, EventArgs e)
		{
			Folder selected = (Folder)cmbFolder.SelectedItem;
			if(selected.Id != 0)
			{
				FolderItem.Parent_Id = selected.Id;
			}
			else
			{
				FolderItem.Parent_Id = null;
			}
		}

		//Class Methods
			
		private async Task<Results> SaveFolder()
		{
			try
			{
				// An Id above zero means the folder already exists; zero or less means it is new.
				Boolean isEdit = FolderItem.Id > 0 ? true : false;

				if(string.IsNullOrEmpty(tbtFolder.Text))
				{
					await DisplayAlert("Save Failed", "Folder name can not be empty!", "OK");
					return null;
				}


				Results returnResults = await DataStore.SaveFolder(FolderItem);
				if (returnResults.Success)
				{
					if(!isEdit)
					{
						FolderItem.Id = returnResults.Id;
						RealmDB.Add(FolderItem, update: false);

					}

					transaction.Commit();
					btnSave.IsVisible = !btnSave.IsVisible;
					await UpdateUI();
				}
				else
				{
					btnSave.IsVisible = true;
					lblStatus.Text = returnResults.Message;
					lblStatus.IsVisible = true;
				}

				return returnResults;

			}
			catch (Exception ex)
			{
				string requestId = Logger.WriteLog("Failed to save folder", ex);
				// Shows the request Id returned by the logger so the failure can be matched to its
				// log entry.
				await DisplayAlert("Save Failed", ex.Message + " \n\nRequest Id: " + requestId, "OK");
				return null;
			}


			

		}


		private async Task UpdateUI()
		{
			foreach (var page in Navigation.NavigationStack)
			{
				// Removes the first AddEditFolder found in the stack, then stops.
				if (page.GetType() == typeof(AddEditFolder))
				{
					Navigation.RemovePage(page);
					return;
				}
			}
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			if (RealmDB.IsInTransaction)
			{
				transaction.Rollback();
			}
		}

	
		

    }
}
