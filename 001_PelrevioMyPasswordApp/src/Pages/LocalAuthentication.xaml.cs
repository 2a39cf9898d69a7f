/*
 * A gate page shown before the main page. When no security mode is stored, the mode is "None", or
 * the mode is "PIN" with no stored PIN, it shows a panel for choosing a mode; otherwise it starts
 * authentication at once. Tapping an option saves the choice in AppSettings.SecurityOption and
 * runs the matching flow. On success, a flow replaces Application.Current.MainPage with a new
 * MainPage. Run replays whichever mode is stored.
 */
using System;
using System.Threading.Tasks;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Application = Xamarin.Forms.Application;
using Xamarin.Forms.Xaml;

namespace Pelrevio.MyPasswordApp.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocalAuthentication : ContentPage
    {
        /// <summary>
        /// Set on the first appearance and never cleared here, so the decision in OnAppearing runs
        /// once per page instance, even if the page reappears after a modal closes.
        /// </summary>
        bool isAuthenticating = false;
        public long LogoId => AppSettings.LogoId;
        public static MainPage LoadedMainPage;
        private bool IsSetup;

        public LocalAuthentication()
        {
            InitializeComponent();
            this.BindingContext = this;
            this.IsSetup = AppSettings.SecurityOption == "";

        }

        protected override async void OnAppearing()
        {
            if (isAuthenticating == false)
            {
                isAuthenticating = true;
                base.OnAppearing();

                // For example, mode "PIN" with AuthorizationPIN "" shows the selection panel
                // instead of prompting.
                if (AppSettings.SecurityOption == "" || AppSettings.SecurityOption == "None" || (AppSettings.SecurityOption == "PIN" && (AppSettings.AuthorizationPIN == null || AppSettings.AuthorizationPIN.Length == 0)))
                {
                    this.PanelSecurity.IsVisible = true;
                    this.btnAuthenticate.IsVisible = false;
                }
                else
                {
                    btnAuthenticate.IsVisible = true;
                    await Authenticate();
                }
            }
        }

        private async void Handle_Clicked(object sender, EventArgs e)
        {

            await Authenticate();
        }

        private async Task Authenticate()
        {
            // Hidden while the check runs so it can't be pressed twice; it reappears only when
            // authentication returns false.
            this.btnAuthenticate.IsVisible = false;

            if (await AuthenticationService.Authenticate())
            {
                if (App.LoadedMainPage == null) Application.Current.MainPage = new MainPage();
                else
                {
                    try
                    {
                        Application.Current.MainPage = new MainPage();
                    }
                    catch (Exception ex)
                    {

                    }
                }

            }
            else btnAuthenticate.IsVisible = true;
        }

        private async Task RunPIN()
        {
            // The mode is saved before the dialog opens, so it stays stored even if the PIN step
            // is not completed.
            AppSettings.SecurityOption = "PIN";


            // The dialog is handed this source, and awaiting its Task below suspends the method
            // until the dialog sets the outcome.
            TaskCompletionSource<bool> authResult = new TaskCompletionSource<bool>();
            PINDialog pinDialog = new PINDialog(authResult);
            pinDialog.IsAuthenticating = false;

            await Application.Current.MainPage.Navigation.PushModalAsync(pinDialog);

            var result = await authResult.Task;

            if (result == true)
            {
                // A stored PIN after success opens the main page; with none stored, the page pops
                // back instead.
                if (AppSettings.AuthorizationPIN != null && AppSettings.AuthorizationPIN.Length > 0)
                {
                    Application.Current.MainPage = new MainPage();
                }
                else
                {
                    await Navigation.PopAsync();
                }
            }
        }

        private async Task RunTouchID()
        {
            AppSettings.SecurityOption = "TouchID/FaceID";

            // The availability query runs on a thread-pool task and is waited on synchronously.
            // When it reports false, the alert leaves the user on the panel to pick another mode.
            var isAvailableTask = Task.Run(() => CrossFingerprint.Current.IsAvailableAsync(false));
            isAvailableTask.Wait();

            if (!isAvailableTask.Result)
            {

                await this.DisplayAlert("Touch/Face ID not Available", "Touch/Face ID is not available on this device. Please select a different mode...", "OK");
                return;
            }

            await Authenticate();
        }

        private void RunNone()
        {
            // The mode is stored first, then authentication starts without being awaited.
            AppSettings.SecurityOption = "None";
            Authenticate();
        }

        private async void TapGestureRecognizer_Tapped_PIN(object sender, EventArgs e)
        {

            await RunPIN();

        }

        private async void TapGestureRecognizer_Tapped_TOUCH(object sender, EventArgs e)
        {

            await RunTouchID();

        }

        private void TapGestureRecognizer_Tapped_NONE(object sender, EventArgs e)
        {
            RunNone();
        }

        /// <summary>
        /// Any stored value other than these three cases, including a blank one, does nothing.
        /// </summary>
        public async Task Run()
        {
            switch (AppSettings.SecurityOption)
            {
                case "TouchID/FaceID":
                    await RunTouchID();
                    break;
                case "PIN":
                    await RunPIN();
                    break;
                case "None":
                    RunNone();
                    break;
            }
        }
    }
}
