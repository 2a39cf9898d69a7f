using Pelrevio.MyPasswordApp.Helpers;
using Pelrevio.MyPasswordApp.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pelrevio.MyPasswordApp.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AutofillCredentialViewCell : ViewCell
    {
        private TOTPHelper totpHelper;

        /// <summary>
        /// This is overwritten on every tap.
        /// </summary>
        CredentialFolderView credentialFolderView;
        public AutofillCredentialViewCell()
        {
            // This must run before btnCopyTOTP or activityCpyTOTPCode are touched, since it
            // creates them.
            InitializeComponent();
            totpHelper = new TOTPHelper();
        }

        /// <summary>
        /// The bound credential is read at tap time, not cached at construction, because the cell's
        /// BindingContext can change after it is created. The code is copied between the two
        /// toggles, so the button reappears only after the copy returns.
        /// </summary>
        private async void btnCopyTOTP_Clicked(object sender, System.EventArgs e)
        {
            //start animation.
            await ToggleCopyActivity(true);

            //get current bound credential.
            credentialFolderView = (CredentialFolderView)BindingContext;

            //copy totp code to clipbaord
            totpHelper.CopyTOTPCode(credentialFolderView.CredentialItem.Id.ToString(), credentialFolderView.CredentialItem.Username);

            //stop animation
            await ToggleCopyActivity(false);
        }

        /// <summary>
        /// Toggles the visibility of the TOTP button and its activity icon depending on whether the copy is happening.
        /// </summary>
        async System.Threading.Tasks.Task ToggleCopyActivity(bool isCopying)
        {
            //show/hide activity/button
            activityCpyTOTPCode.IsVisible = isCopying;
            btnCopyTOTP.IsVisible = !isCopying;

            //small delay to allow the UI to update.
            await System.Threading.Tasks.Task.Delay(100);
        }
    }
}
