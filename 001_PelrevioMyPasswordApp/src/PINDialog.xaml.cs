/*
 * A PIN entry page that either checks a typed PIN against the stored one or, when not
 * authenticating, saves the typed PIN as the new stored PIN and selects PIN as the security
 * option. On a match it marks the user authenticated, closes the modal and completes an optional
 * TaskCompletionSource with true. The back button closes the page and completes it with false.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pelrevio.MyPasswordApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PINDialog : ContentPage
    {
        public long LogoId
        {
            get
            {
                return AppSettings.LogoId;
            }
        }

        /// <summary>
        /// Starts true; only the IsAuthenticating setter updates btnBack's visibility, so assigning
        /// this field directly leaves the button as it was.
        /// </summary>
        bool isAuthenticating = true;

        public PINDialog()
        {
            InitializeComponent();
            BindingContext = this;
        }

        protected override void OnAppearing()
        {
            txtPIN.Focus();
            BindingContext = this;
        }

        public string PIN { get; set; }

        public TaskCompletionSource<bool> TaskSource { get; set; }

        public bool IsAuthenticating
        {
            get { return isAuthenticating; }
            set
            {
                isAuthenticating = value;
                if (isAuthenticating)
                {
                    btnBack.IsVisible = false;
                }
                else
                {
                    btnBack.IsVisible = true;
                }
            }
        }

        public bool HasPIN
        {
            get { return PIN.Length > 0; }
        }

        public PINDialog(TaskCompletionSource<bool> tcs)
        {
            InitializeComponent();
            TaskSource = tcs;
            BindingContext = this;
        }

        async void btnOK_Clicked(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(txtPIN.Text))
            {
                await ProcessPIN();
            }
            else
            {
                await DisplayAlert("No PIN Entered", "The PIN can not be empty!", "OK");
            }
        }

        async Task ProcessPIN()
        {
            // These toggles flip the current state and the pair at the end flips it back, so the
            // loading label shows only while the PIN is processed.
            lblLoading.IsVisible = !lblLoading.IsVisible;
            btnOK.IsVisible = !btnOK.IsVisible;
            PIN = txtPIN.Text;


            // In setup mode the PIN is stored first, so the comparison below always matches and
            // setup finishes like a successful login.
            if (!IsAuthenticating)
            {
                AppSettings.AuthorizationPIN = PIN;
                AppSettings.SecurityOption = "PIN";
            }

            if (AppSettings.AuthorizationPIN != PIN)
            {
                await DisplayAlert("Incorrect PIN", "You have not entered the correct PIN", "OK");
                // The field is cleared for another try, and TaskSource stays pending.
                txtPIN.Text = "";
            }
            else
            {
                AuthenticationService.IsAuthenticated = true;
                // Any exception from closing the page or completing the task is swallowed, so the
                // visibility toggles below still run.
                try
                {
                    if (Navigation.ModalStack.Count > 0)
                    {
                        await Navigation.PopModalAsync();
                    }

                    if (TaskSource != null)
                    {
                        // TrySetResult is used so that a task already completed elsewhere does not
                        // throw.
                        TaskSource.TrySetResult(true);
                    }
                }
                catch (Exception)
                {
                }
            }
            lblLoading.IsVisible = !lblLoading.IsVisible;
            btnOK.IsVisible = !btnOK.IsVisible;
        }

        async void btnBack_Clicked(object sender, EventArgs e)
        {
            // While authenticating, or when a caller awaits TaskSource, the modal is popped from
            // the main page's stack. Otherwise it is popped from this page's stack only when a
            // modal is open.
            if (isAuthenticating)
            {
                await Application.Current.MainPage.Navigation.PopModalAsync();
            }
            else if (TaskSource != null)
            {
                await Application.Current.MainPage.Navigation.PopModalAsync();
            }
            else if (Navigation.ModalStack.Count > 0)
            {
                await Navigation.PopModalAsync();
            }

            if (TaskSource != null)
            {
                TaskSource.TrySetResult(false);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back button, so the page can be left only
            // through its own buttons.
            return true;
        }
    }
}
