/*
 * Collects a second sign-in factor and, once it is accepted, finishes logging the user in. The
 * constructor that takes a login and results picks a panel from the MFA method: a Duo passcode or
 * push, a polled magic link, or a typed code. The constructor that takes a TaskCompletionSource
 * instead hands the typed code to whoever awaits it. Every path checks the factor with
 * DataStore.MFAChallenge and, on success, goes through LogUserIn. The back button and the hardware
 * back press both clear the login state, stop magic link polling and return to the login dialog.
 */
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Pelrevio.MyPasswordApp;
using Pelrevio.MyPasswordApp.Services;
using Pelrevio.MyPasswordApp.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;

using System;

namespace Pelrevio.MyPasswordApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MFADialog : ContentPage
    {
        /// <summary>
        /// Kept so LogUserIn can save it as the stored login after the factor is accepted; only the
        /// login-and-results constructor sets it.
        /// </summary>
        Models.UserLogin UserLogin;
        /// <summary>
        /// Blocks repeat taps: a second tap while a check is running or within 600 ms after it is
        /// ignored.
        /// </summary>
        bool _checkingTFA = false;
        string mfaMethod;
        // Set when the user backs out of the page, which ends the magic link polling.
        volatile bool magicLinkStopped = false;

        /// <summary>
        /// Read from the page's bindings, since BindingContext is the page itself.
        /// </summary>
        public long LogoId
        {
            get => AppSettings.LogoId;
        }

        public MFADialog(Models.UserLogin userLogin, Services.Results returnResults)
        {
            InitializeComponent();

            UserLogin = userLogin;
            mfaMethod = returnResults.MFAMethod;
            
            BindingContext = this;

            // A HeightRequest of -1 lets a panel take its natural size, and 0 collapses it, so
            // only the panel for the chosen method shows. For "magic" the OK button is collapsed
            // because there is nothing to type.
            if (mfaMethod == "duo")
            {
                lblMFACode.Text = "Enter your DUO Code: ";
                btnOK.Text = "Enter passcode";
                stkDuo.HeightRequest = -1;
            }
            else if (returnResults.MFAMethod == "magic")
            {
                btnOK.HeightRequest = 0;
                stkMagic.HeightRequest = -1;
                // Starts the polling loop without waiting, so construction finishes and the page
                // can be shown while it runs.
                HandleMagicCode();
            }
            else
            {
                stkCode.HeightRequest = -1;
            }
        }

        /// <summary>
        /// If the authentication service is not authenticated and Authenticate fails, this page is
        /// replaced by a fresh login dialog. Remember-me prefills the stored login with its
        /// password cleared.
        /// </summary>
        protected async override void OnAppearing()
        {
            BindingContext = this;
            if (!AuthenticationService.IsAuthenticated)
            {
                if (!await AuthenticationService.Authenticate())
                {
                    AppSettings.LoggedIn = false;
                    LoginDialog loginDialog = new LoginDialog();
                    Models.UserLogin userLogin = new Models.UserLogin();
                    if (AppSettings.RememberMe)
                    {
                        userLogin = AppSettings.StoredUserLogin;
                        userLogin.Password = "";
                    }
                    loginDialog.LoginUserItem = userLogin;

                    Application.Current.MainPage = loginDialog;
                }
            }

        }

        public string MFACode => tbxMFACode.Text;
        public TaskCompletionSource<string> MFATaskSource { get; set; }
        /// <summary>
        /// True once the code box holds at least one character.
        /// </summary>
        public bool HasMFACode => MFACode.Length > 0;
        /// <summary>
        /// Used when a caller awaits the code. mfaMethod and UserLogin stay unset, so OK tapping
        /// takes the typed code path.
        /// </summary>
        public MFADialog(TaskCompletionSource<string> tcs)
        {
            InitializeComponent();

            MFATaskSource = tcs;
            BindingContext = this;

        }

        #region Event Handlers

        private async void btnOK_Clicked(object sender, EventArgs e)
        {
            if (!_checkingTFA)
            {
                _checkingTFA = true;
                if(mfaMethod == "duo")
                {
                    await HandleMFACode();
                }
                else
                {
                    await HandleMFACode();
                }
                
                await Task.Delay(600);
                _checkingTFA = false;
            }
        }

        /// <summary>
        /// When the code panel is collapsed to zero height, the first tap only expands it, and a
        /// later tap submits. An empty code is rejected with an alert before any challenge is sent.
        /// </summary>
        private async Task HandleMFACode()
        {
            if (stkCode.HeightRequest == 0)
            {
                stkCode.HeightRequest = -1;
            }
            else
            {
                if (string.IsNullOrEmpty(MFACode))
                    await DisplayAlert("Empty Code", "Code provided cannot be empty", "OK");
                else
                {
                    await ProcessMFACode();
                }
            }

        }

        //Handle Magic Code will await the code to see if the user has tapped the link on their email.
        private async Task HandleMagicCode()
        {
            bool magicLinkClick = false;

            try
            {
                // Polling runs on a worker thread. magicLinkStopped is volatile because the back
                // handlers set it from the UI thread while this loop reads it.
                await Task.Run(async () => {
                    float elapsedTime = 0;
                    do
                    {
                        // elapsedTime counts seconds in steps of 10, so the cap of 1000000 allows up
                        // to 100000 polls unless the link is clicked or the user backs out first.
                        await Task.Delay(10000);//wait 10 seconds
                        elapsedTime += 10;
                        // Checking magicLinkStopped first skips the server call when the user has
                        // just backed out during the 10-second wait.
                        magicLinkClick = !magicLinkStopped && DataStore.MFAChallenge("");
                        
                    } while (!magicLinkClick && elapsedTime < 1000000 && !magicLinkStopped);

                });
            }
            catch (Exception ex)
            {
                // An exception leaves magicLinkClick false, so the failure alert below is shown.
                Logger.WriteLog("Failed to check the magic link", ex);
            }

            // A user who backed out of the page is neither logged in nor told of a failure.
            if (magicLinkStopped)
                return;

            if (magicLinkClick)
            {
                LogUserIn();
            }
            else
            {
                await DisplayAlert("Magic Link Failed", "Log in to try again", "Ok");
            }
           
        }

        private async void btnDuoPush_Clicked(object sender, EventArgs e)
        {
            if (!_checkingTFA)
            {
                _checkingTFA = true;

                // Sends an empty challenge, as the magic link poll does, rather than a typed code.
                if (DataStore.MFAChallenge(""))
                {
                    LogUserIn();
                }
                else
                {
                    DisplayAlert("Duo Push Failed", "Try again or enter a passcode", "Ok");
                }
                await Task.Delay(600);
                _checkingTFA = false;
            }

        }

        /// <summary>
        /// The awaiting caller gets the code before it is checked, whatever the outcome.
        /// TrySetResult does nothing once the task is complete, so submitting again does not throw.
        /// </summary>
        private async Task ProcessMFACode()
        {
            // tell the awaiting task
            // that we have the MFA Code
            if (this.MFATaskSource != null)
            {
                this.MFATaskSource.TrySetResult(this.MFACode);
            }

            // Go do anything needed
            // with the MFA Code
            if (DataStore.MFAChallenge(MFACode))
            {
                LogUserIn();
            }
            else
            {
                await DisplayAlert("Failed to Authenticate", "The code entered is not correct", "OK");
                // The box is cleared after a rejected code, so HasMFACode is false until new input
                // is typed.
                tbxMFACode.Text = "";
            }
        }

        /// <summary>
        /// Saves the login, shows a loading page and syncs the vault database if it is not loaded
        /// yet. It then replaces the main page with local authentication or the main page,
        /// depending on the security option.
        /// </summary>
        private async void LogUserIn()
        {
                

            AppSettings.StoredUserLogin = UserLogin;
            AppSettings.LoggedIn = true;

            await Navigation.PushModalAsync(new LoadingData());

            if (!DataStore.IsVaultDBLoaded)
                await DataStore.SyncDatabaseAsync();

            if (AppSettings.SecurityOption != "None")
            {
                // Only this branch closes the loading page before swapping MainPage; the else
                // branch replaces MainPage directly.
                if(Application.Current.MainPage.Navigation.ModalStack.Count > 0)
                    await Application.Current.MainPage.Navigation.PopModalAsync();//close loading page

                Application.Current.MainPage = new LocalAuthentication();
            }
            else
            {
                Application.Current.MainPage = new MainPage();
            }


        }

        /// <summary>
        /// Clears both authentication flags and stops polling before navigating, so a pending magic
        /// link result cannot log the user in.
        /// </summary>
        private async void btnBack_Clicked(object sender, EventArgs e)
        {
            AuthenticationService.IsAuthenticated = false;
            AppSettings.LoggedIn = false;
            magicLinkStopped = true;

            if (MFATaskSource != null)
            {
                // A page built with a TaskCompletionSource was shown modally, so it closes itself
                // first; the awaiting caller gets no code.
                await Application.Current.MainPage.Navigation.PopModalAsync();
                // A null result tells the awaiting caller that no code was given.
                MFATaskSource.TrySetResult(null);
            }

            // With no modal left, the app root is replaced by the login dialog. Otherwise every
            // remaining modal is popped, one at a time, until the stack is empty.
            if (Application.Current.MainPage.Navigation.ModalStack.Count ==  0)
            {
                LoginDialog loginDialog = new LoginDialog();
                if (AppSettings.RememberMe)
                {
                    Models.UserLogin userLogin = AppSettings.StoredUserLogin;
                    userLogin.Password = "";
                    loginDialog.LoginUserItem = userLogin;
                }
                Application.Current.MainPage = loginDialog;
            }
            else
            {
                while (Application.Current.MainPage.Navigation.ModalStack.Count > 0)
                    await Application.Current.MainPage.Navigation.PopModalAsync();
            }

        }

        #endregion

        #region Back Button Events
        /// <summary>
        /// Does the same work as the back button, but the pops are not awaited. Returning true
        /// marks the press as handled, so the platform's own back navigation does not run.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            AuthenticationService.IsAuthenticated = false;
            AppSettings.LoggedIn = false;
            magicLinkStopped = true;

            if (MFATaskSource != null)
            {
                Application.Current.MainPage.Navigation.PopModalAsync();
                MFATaskSource.TrySetResult(null);
            }

            if (Application.Current.MainPage.Navigation.ModalStack.Count == 0)
            {
                LoginDialog loginDialog = new LoginDialog();
                if (AppSettings.RememberMe)
                {
                    Models.UserLogin userLogin = AppSettings.StoredUserLogin;
                    userLogin.Password = "";
                    loginDialog.LoginUserItem = userLogin;
                }

                Application.Current.MainPage = loginDialog;
            }
            else
            {
                while (Application.Current.MainPage.Navigation.ModalStack.Count > 0)
                    Application.Current.MainPage.Navigation.PopModalAsync();

            }


            return true;
        }
        #endregion
    }
}
