/*
 * A Xamarin.Forms view that lets a credential page show, copy, add or stage removal of a TOTP code
 * for one password entry, handing code generation and storage to a TOTPHelper. Init must run
 * first: it stores the id, username and edit flag that later calls read, hooks both timers'
 * newCodeEvent to refresh the code, and picks which of the show, add and edit panels is visible.
 * The owning page checks HasChanges or IsCodeDeleted, then calls SaveTOTP or DeleteCode, which
 * raise beforeTOTPSave and afterTOTPSave around the helper call. The edit flag decides,
 * throughout, whether timerEdit and lblTOTPEditCode or timerView and totpCode are used.
 */
using System;
using System.Threading.Tasks;
using Pelrevio.MyPasswordApp.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pelrevio.MyPasswordApp.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TOTPElement : ContentView
    {
        /// <summary>
        /// Both handlers are invoked directly by SaveTOTP and DeleteCode, so the owner subscribes
        /// to them before calling either method.
        /// </summary>
        public EventHandler beforeTOTPSave;
        public EventHandler afterTOTPSave;
        /// <summary>
        /// Set from hasTotp in Init, cleared when a removal is staged, and set again by
        /// ResetDeletedCode.
        /// </summary>
        public bool TOTPSet;
        /// <summary>
        /// Chooses between the edit-page timer and label and the view-page ones in every timer and
        /// code method.
        /// </summary>
        bool isEdit;
        bool deleteCode = false;
        string passwordId;
        string passwordUsername;
        private readonly TOTPHelper totpHelper;

        public TOTPElement()
        {
            InitializeComponent();
            totpHelper = new TOTPHelper();
        }


        /// <summary>
        /// In edit mode the edit panel shows when a code exists and the add panel otherwise, and
        /// the delete label appears only with permission. In view mode with no code, no panel
        /// method runs, so visibility stays as the XAML sets it.
        /// </summary>
        public void Init(bool hasTotp, string id,string username, bool isEditPage, bool hasTOTPPermission)
        {
            this.passwordId = id;
            this.passwordUsername = username;
            this.isEdit = isEditPage;

            this.InitializeTOTPTimers();

            // Runs after isEdit is assigned because it branches on it; the code stays masked until
            // ToggleTOTPCode(true) or the view tap.
            this.HideTOTPTimer();

            this.SetupTapGestures();

            this.TOTPSet = hasTotp;

            if (isEditPage)
            {
                if (hasTotp)
                {
                    DisplayEdit();
                    
                } else this.DisplayAdd();
                if(hasTOTPPermission)
                    lblDeleteTOTP.IsVisible = true;
            }
            else if (hasTotp)
            {
                DisplayShow();
            }
        }

        private void InitializeTOTPTimers()
        {
            timerEdit.Init(isEdit);
            timerView.Init(isEdit);
            timerEdit.newCodeEvent += NewCodeEvent;
            timerView.newCodeEvent += NewCodeEvent;
        }

        private void NewCodeEvent(object sender,EventArgs e)
        {
            SetTOTPCode();
        }

        private void SetupTapGestures()
        {
            TapGestureRecognizer tapShowTOTPCode = new TapGestureRecognizer();
            // Tapping the add label swaps it for the entry box and focuses it so the setup code
            // can be typed at once.
            tapShowTOTPCode.Tapped += (s, e) =>
            {
                lblAddTOTP.IsVisible = false;
                entryAddTOTP.IsVisible = true;
                entryAddTOTP.Focus();
            };

            lblAddTOTP.GestureRecognizers.Add(tapShowTOTPCode);

            TapGestureRecognizer tapSetDeleteCode = new TapGestureRecognizer();
            tapSetDeleteCode.Tapped += async (s, e) =>
            {
                // Removal is only staged here: TOTPSet goes false and deleteCode true, but nothing
                // is deleted until the owner calls DeleteCode. ResetDeletedCode reverses the
                // staging if the save is abandoned.
                if(await Application.Current.MainPage.DisplayAlert("Confirm", "Are you Sure? \nWarning: TOTP needs to be disabled from the service it's attached to before being removed here. Failing to do so could lead to loss of access to the account that requires it.", "Remove TOTP", "Cancel"))
                {
                    TOTPSet = false;
                    this.deleteCode = true;
                    DisplayAdd();
                }
              
            };

            lblDeleteTOTP.GestureRecognizers.Add(tapSetDeleteCode);
        }

        public bool IsCodeDeleted()
        {
            return this.deleteCode;
        }

        /// <summary>
        /// Deletes by the id stored in Init, whereas SaveTOTP uses the id and username passed to
        /// it.
        /// </summary>
        public bool DeleteCode()
        {
            beforeTOTPSave(this,new EventArgs());
            var result = this.totpHelper.DeleteTOTPCode(this.passwordId);
            afterTOTPSave(this, new EventArgs());
            return result;
        }

        /// <summary>
        /// Undoes the staging done by the delete tap and returns to the edit panel.
        /// </summary>
        public void ResetDeletedCode()
        {
            this.TOTPSet = true;
            this.deleteCode = false;
            this.DisplayEdit();
        }

        /// <summary>
        /// Any non-empty text counts, including whitespace.
        /// </summary>
        public bool HasTOTPSetupCode => !string.IsNullOrEmpty(entryAddTOTP.Text);

        public bool SaveTOTP(string id,string username)
        {
            beforeTOTPSave(this, new EventArgs());
            var result = totpHelper.AddTOTPCode(id,username,entryAddTOTP.Text);
            afterTOTPSave(this, new EventArgs());
            return result;
        }


        /// <summary>
        /// True when a removal is staged or the entry holds any text, whether or not a code already
        /// existed.
        /// </summary>
        public bool HasChanges()=> this.deleteCode || !string.IsNullOrEmpty(entryAddTOTP.Text);

        private void DisplayAdd()
        {
            ShowTOTPCode.IsVisible = false;
            AddTOTPCode.IsVisible = true;
            EditTOTPCode.IsVisible = false;
        }

        private void DisplayEdit()
        {
            ShowTOTPCode.IsVisible = false;
            AddTOTPCode.IsVisible = false;
            EditTOTPCode.IsVisible = true;
        }

        private void DisplayShow()
        {

            ShowTOTPCode.IsVisible = true;
            AddTOTPCode.IsVisible = false;
            EditTOTPCode.IsVisible = false;
        }

        /// <summary>
        /// Fetches the code right away so the label shows it without waiting for the timer's first
        /// newCodeEvent.
        /// </summary>
        private void ShowTOTPTimer()
        {
            if (isEdit)
                timerEdit.ShowTimer(true);
            else
                timerView.ShowTimer(true);
            SetTOTPCode();
        }

        private void HideTOTPTimer()
        {
            if (isEdit)
            {
                timerEdit.ShowTimer( false);
                // Placeholder text replaces the code whenever the timer is hidden.
                lblTOTPEditCode.Text = "View credential to see code";
            } else
            {
                timerView.ShowTimer( false);
                totpCode.Text = "••••••••••••••••";
            }
        }

        public void ToggleTOTPCode(bool showTOTP)
        {
            if (showTOTP)
                ShowTOTPTimer();
            else
                HideTOTPTimer();
        }

        public void CancelTimer()
        {
            if (isEdit)
               timerEdit.CancelTimer();
            else
                timerView.CancelTimer();
        }

        /// <summary>
        /// Reads the code for the id and username stored in Init and writes it to the label that
        /// matches the mode.
        /// </summary>
        public void SetTOTPCode()
        {
            var code = totpHelper.GetTOTPCode(this.passwordId, this.passwordUsername);
            if (isEdit)
                lblTOTPEditCode.Text = code;
            else
                totpCode.Text = code;
        }

        private void SetMessage(bool isError,string message)
        {
            this.lblMessage.Text = message;
            this.lblMessage.IsVisible = true;
            if (isError)
                this.lblMessage.TextColor = Color.Red;
            else this.lblMessage.TextColor = Color.Green;
        }

        /// <summary>
        /// Hides the copy button behind the spinner while the helper copies, then shows a green or
        /// red message from its result.
        /// </summary>
        private async void btnCopyTOTP_Clicked(object sender, EventArgs e)
        {
            await ToggleCopyActivity(true);
            var result = this.totpHelper.CopyTOTPCode(this.passwordId, this.passwordUsername);
            if(result)
                SetMessage(false, "Successfully copied TOTP Code");
            else
                SetMessage(true, "Failed to copy TOTP Code");
            await ToggleCopyActivity(false);
        }

        /// <summary>
        /// The spinner and button are shown one at a time; the 100 ms wait follows each swap.
        /// </summary>
        private async Task ToggleCopyActivity(bool isCopying)
        {
            activityCpyTOTPCode.IsVisible = isCopying;
            btnCopyTOTP.IsVisible = !isCopying;
            await Task.Delay(100);
        }

        /// <summary>
        /// SetTOTPCode runs here and again inside ShowTOTPTimer, so the code is fetched twice per
        /// tap.
        /// </summary>
        private void btnViewTOTP_Tapped(object sender, EventArgs e)
        {
            SetTOTPCode();
            ShowTOTPTimer();
        }
    }
}
