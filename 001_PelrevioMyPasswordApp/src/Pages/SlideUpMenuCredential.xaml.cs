using Pelrevio.MyPasswordApp.Extensions;
using Pelrevio.MyPasswordApp.Helpers;
using Pelrevio.MyPasswordApp.Models;
using Pelrevio.MyPasswordApp.Services;
using Plugin.Clipboard;
using SlideOverKit;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pelrevio.MyPasswordApp.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SlideUpMenuCredential : SlideMenuView
    {
        // refers to Parent Credential Page.
        public MenuContainerPage ParentPage { get; }
        public TaskCompletionSource<bool> TaskSource { get; set; }
        private CredentialHelper helper;

        private Credential credentialItem;
        public Credential CredentialItem
        {
            get { return credentialItem; }
            set
            {
                // Assigning null throws when the title is set, and every handler reads
                // credentialItem, so this must be set before InitializeMenu or any tap.
                credentialItem = value;
                // The helper is rebuilt whenever the credential changes, so its copy, show and
                // launch actions always act on the credential shown in the title.
                helper = new CredentialHelper(credentialItem);
                lblTitle.Text = credentialItem.Description;
            }
        }
                

        #region Slide Up Menu
        /// <summary>
        /// Initializes a new instance of the <see cref="T:SlideUpMenuCredential"/> class.
        /// </summary>
        /// <param name="parentPage">Menu items are shown/hiden on this page.</param>
        public SlideUpMenuCredential(MenuContainerPage parentPage, 
                                     TaskCompletionSource<bool> tcs)
        {
            InitializeComponent();

            TaskSource = tcs;

            HeightRequest = 410;
            IsFullScreen = true;
            MenuOrientations = MenuOrientation.RightToLeft;
            // Color's double constructor expects channels from 0 to 1, so 250 is clamped to full
            // white. The alpha of 0 makes the menu background fully transparent.
            BackgroundColor = new Color(250, 250, 250, 0);
            BackgroundViewColor = new Color(0, 0, 0, 0.5);

            // Android gets 30 extra units on top of the 410 base, for 440 in all.
            if (Device.RuntimePlatform == Device.Android)
            {
                HeightRequest += 30;
            }

            this.ParentPage = parentPage;
        }

        /// <summary>
        /// Sets the initial menu state
        /// </summary>
        public void InitializeMenu()
        {
            CheckURL();

            CheckPermissions();
        }

        /// <summary>
        /// Check url value. If not value disable url option(s). If value enable and add event to enable url options.
        /// </summary>
        private void CheckURL()
        {
            // Handlers are removed before they are added, so calling InitializeMenu again for a
            // new credential never attaches a second copy. Without this, one tap would launch or
            // copy the URL twice.
            gstrLauchUrl.Tapped -= OnTapped_LaunchURL;
            gstrCopyUrl.Tapped -= OnTapped_CopyURL;

            // check url value
            if (credentialItem.URL == "" ||
                String.IsNullOrWhiteSpace(credentialItem.URL))
            {
                lblURLIcon.TextColor = Color.Silver;
                lblURLName.TextColor = Color.Silver;
                lblURLName.IsEnabled = false;

                lblCopyURLIcon.TextColor = Color.Silver;
                lblCopyURLName.TextColor = Color.Silver;
                lblCopyURLName.IsEnabled = false;

                return;
            }

            // The enabled colour comes from the View Credential label, which is never disabled, so
            // re-enabled URL rows match the other rows.
            var color = lblViewPasswordName.TextColor;

            // Enable launch url
            lblURLIcon.TextColor = color;
            lblURLName.TextColor = color;
            lblURLName.IsEnabled = true;
            gstrLauchUrl.Tapped += OnTapped_LaunchURL;

            // Enable coy url
            lblCopyURLIcon.TextColor = color;
            lblCopyURLName.TextColor = color;
            lblCopyURLName.IsEnabled = true;
            gstrCopyUrl.Tapped += OnTapped_CopyURL;
        }

        /// <summary>
        /// Enables and disables options depending on user permissions.
        /// </summary>
        private void CheckPermissions()
        {
            // enable edit while in vault or with edit permission
            lblEditPasswordName.IsEnabled = IsMyVaultItem() || PermissionStore.PasswordEdit;          

            // enable copy password while in vault or with view password permission
            lblCopyPasswordName.IsEnabled = IsMyVaultItem() || PermissionStore.PasswordView;

            // enable show password while in vault or with view password permission
            lblShowPasswordName.IsEnabled = IsMyVaultItem() || PermissionStore.PasswordView;

            // enable disable password while in vault or with archive password permission
            lblDisablePasswordName.IsEnabled = IsMyVaultItem() || PermissionStore.PasswordArchive;
        }

        /// <summary>
        /// Opens links to a website
        /// </summary>
        private async void OnTapped_LaunchURL(object sender, EventArgs e)
        {
            // Only the empty string is rejected here, but the handler is attached only when
            // CheckURL found a non-blank URL, so whitespace URLs never reach it.
            if (credentialItem.URL == "")
            {
                return;
            }

            TapFeedback(lblURLName);

            // When this setting is on, the password is copied before the site opens, so it can be
            // pasted straight into the login page. The launch still happens even if the copy
            // fails.
            if (AppSettings.URLAlwaysCopyPassword)
            {
                ShowSuccessPopup(lblURLName, "Fetching Credential", "Copying Credential");
                await this.ShowIndicator(launchUrldActivityIndicator, lblURLIcon);
                // The result of the copy is not checked, so the "Copy Successful" popup below is
                // shown whether or not the copy worked.
                await helper.CopyPassword(ParentPage);                
                await this.HideIndicator(launchUrldActivityIndicator, lblURLIcon);
                ShowSuccessPopup(lblURLName, "Copy Successful", "Launch URL");
            }         

            helper.LaunchWebsite(ParentPage);
        }

        /// <summary>
        /// Opens a detail view of this credential
        /// </summary>
        private void OnTapped_ViewCredential(object sender, EventArgs e)
        {
            TapFeedback(lblViewPasswordName);

            var credentialDetail = new CredentialDetail(credentialItem);
            Navigation.PushAsync(credentialDetail);

            ParentPage.HideMenu();
        }

        /// <summary>
        /// Opens a page to edit this credential
        /// </summary>
        private void OnTapped_EditCredential(object sender, EventArgs e)
        {
            // not enough permission
            if (!IsMyVaultItem() && PermissionStore.PasswordEdit == false)
            {
                return;
            }

            TapFeedback(lblEditPasswordName);

            var addEditCredentialPage = new AddEditCredential(credentialItem);
            Navigation.PushAsync(addEditCredentialPage);

            ParentPage.HideMenu();
        }

        /// <summary>
        /// Shows the password for editing and copying
        /// </summary>
        private async void OnTapped_ShowPassword(object sender, EventArgs e)
        {
            // not enough permission
            if (!IsMyVaultItem() && PermissionStore.PasswordView == false)
            {
                return;
            }
      
            TapFeedback(lblShowPasswordName);

            // The indicator is shown and then awaited so the UI can redraw before the password
            // work begins.
            await ShowIndicator(showPasswordActivityIndicator, lblShowPasswordIcon);
            helper.ShowPassword(ParentPage);
            await HideIndicator(showPasswordActivityIndicator, lblShowPasswordIcon);                
        }

        /// <summary>
        /// Copys the password for pasting 
        /// </summary>
        private async void OnTapped_CopyPassword(object sender, EventArgs e)
        {
            // not enough permission
            if (!IsMyVaultItem() && PermissionStore.PasswordView == false)
            {
                return;
            }

            TapFeedback(lblCopyPasswordName);

            await ShowIndicator(copyPasswordActivityIndicator, lblCopyPasswordIcon);

            bool successful = await helper.CopyPassword(ParentPage);

            await HideIndicator(copyPasswordActivityIndicator, lblCopyPasswordIcon);

            // The success popup appears only if the helper reports that the copy worked. A failure
            // leaves the row unchanged.
            if (successful)
            {
                ShowSuccessPopup(lblCopyPasswordName, "Copy Successful", "Copy Password");
            }


        }

        /// <summary>
        /// Copys the username for pasting 
        /// </summary>
        private void OnTapped_CopyUsername(object sender, EventArgs e)
        {
            TapFeedback(lblCopyUserName);

            helper.CopyUsername(ParentPage);

            ShowSuccessPopup(lblCopyUserName, "Copy Successful", "Copy Username");
        }

        /// <summary>
        /// Copys the url for pasting 
        /// </summary>
        private void OnTapped_CopyURL(object sender, EventArgs e)
        {
            if (credentialItem.URL == "")
            {
                return;
            }

            TapFeedback(lblCopyURLName);

            helper.CopyURL(ParentPage);

            ShowSuccessPopup(lblCopyURLName, "Copy Successful", "Copy URL");
        }

        /// <summary>
        /// Disables a credential after confirmation
        /// </summary>
        private async void OnTapped_DeleteCredential(object sender, EventArgs e)
        {
            // not enough permission
            if (!IsMyVaultItem() && PermissionStore.PasswordArchive == false)
            {
                return;
            }

            TapFeedback(lblDisablePasswordName);

            string answer = await ParentPage.DisplayActionSheet("Are you sure you wish to disable this credential?",
                                                                null, null, "Yes", "No");
            // Dismissing the sheet returns null, and that counts as "No".
            if (answer != "Yes")
            {
                return;
            }

            try
            {               
                // The disable call is awaited, so the UI thread stays free. Any exception from the
                // call is caught below and shown together with the logged request id.
                var results = await DataStore.DisableCredential(CredentialItem);

                if (results.Success)
                {
                    // The menu closes only on success. On failure it stays open so the user can
                    // try again.
                    ParentPage.HideMenu();
                }
                else
                {
                    await ParentPage.DisplayAlert("Disabled Failed", results.Message, "OK");
                }
            }
            catch (Exception ex)
            {
                string requestId = Logger.WriteLog("Failed to disable credential", ex);
                await ParentPage.DisplayAlert("Disabled Failed", ex.Message + " \n\nRequest Id: " + requestId, "OK");
            }
        }
        #endregion

        #region Helper

        private async Task ShowIndicator(ActivityIndicator activityIndicator, Label label)
        {
            // HeightRequest -1 gives the control back its natural size and 0 collapses it. This
            // swaps the spinner and the icon in the same grid cell without changing IsVisible.
            activityIndicator.HeightRequest = -1;
            label.HeightRequest = 0;
            // The short delay gives the layout time to render the change before the caller goes
            // on.
            await Task.Delay(100);
        }

        private async Task HideIndicator(ActivityIndicator activityIndicator, Label label)
        {
            activityIndicator.HeightRequest = 0;
            label.HeightRequest = -1;
            await Task.Delay(100);
        }

        /// <summary>
        /// Removes every page from the navigation stack except the three vault pages, so going back
        /// lands on a vault list.
        /// </summary>
        private void ResetStack()
        {
            foreach (var item in this.Navigation.NavigationStack.ToList())
            {
                if (item.GetType() != typeof(CompanyVault) &&
                    item.GetType() != typeof(MyVault) &&
                    item.GetType() != typeof(ClientVault))
                {
                    this.Navigation.RemovePage(item);
                }
            } 

        }

        /// <summary>
        /// Toggles Activity indicator and icon
        /// </summary>
        /// <param name="activityIndicator">The Activity indicator to toggle.</param>
        /// <param name="icon">The icon to change</param>
        private void ToggleActivityIndicator(ActivityIndicator activityIndicator, Label icon)
        {
            // Visibility is flipped rather than set, so the indicator and icon stay opposite only
            // if they start opposite.
            Device.BeginInvokeOnMainThread(() =>
            {
                activityIndicator.IsVisible = !activityIndicator.IsVisible;
                icon.IsVisible = !icon.IsVisible;
            });
        }

        /// <summary>
        /// Provides tap feedback
        /// </summary>
        /// <param name="targetName">Name of the target to provide tap feedback.</param>
        private void TapFeedback(Label targetName)
        {
            // Fades the row background to translucent blue and back over 500 ms each. Both fades
            // start at the same time and are not awaited, so the tap handler carries on at once.
            Task.WhenAll(targetName.ColorTo(Color.Transparent, new Color(52, 143, 226, 0.5), c => targetName.BackgroundColor = c, 500),
                         targetName.ColorTo(new Color(52, 143, 226, 0.5), Color.Transparent, c => targetName.BackgroundColor = c, 500));
        }

        /// <summary>
        /// Shows popup with success message
        /// </summary>
        /// <param name="targetName"> The label to change.</param>
        /// <param name="Message">The success message.</param>
        /// <param name="originalText">The original label text.</param>
        private async void ShowSuccessPopup(Label targetName, string Message, string originalText)
        {
            // Completing the task source tells the caller that an action succeeded. TrySetResult
            // ignores later calls once the task has completed.
            if (TaskSource != null)
            {
                TaskSource.TrySetResult(true);
            }
            // The label text is replaced for 1.5 seconds and then set to originalText. The caller
            // must pass the label's normal caption, or the row keeps the wrong text.
            targetName.BackgroundColor = Color.GreenYellow;
            targetName.Text = Message;
            await Task.WhenAll(targetName.ColorTo(Color.GreenYellow, 
                                                  Color.Transparent, 
                                                  c => targetName.BackgroundColor = c,
                                                  1500));

            targetName.Text = originalText;
            targetName.BackgroundColor = Color.Transparent;
        }

        /// <summary>
        /// Returns true if it is a my vault item.
        /// </summary>
        /// <returns>true if it is a my vault item.</returns>
        private bool IsMyVaultItem()
        {
            // Vault ownership is looked up fresh in the Realm database on every call, so each
            // permission check reflects the current Client record. A credential whose Client_Id
            // matches no Client counts as not owned, and so do company vaults.
            Client client = RealmDBFactory.GetInstance().All<Client>().Where(x => x.Id == CredentialItem.Client_Id).FirstOrDefault();

            return (client != null && client.IsVault && !client.Is_Company_Vault) ;
        }
        #endregion
    }
}
