/*
 * Offers a choice between SSO sign-in and password sign-in, and each button swaps the
 * application's main page. If remember-me is set, the stored login is handed to the password page
 * with its password cleared.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Pelrevio.MyPasswordApp.Models;

namespace Pelrevio.MyPasswordApp.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginChoiceDialog : ContentPage
    {
        public LoginChoiceDialog()
        {
            InitializeComponent();

            BindingContext = new UserLogin();
        }


        protected override async void OnAppearing()
        {
            base.OnAppearing();
        }

        void btnSSOLogin_Clicked(object sender, EventArgs e)
        {
            // Assigning MainPage replaces the root page rather than pushing onto a navigation
            // stack.
            Application.Current.MainPage = new SSODatacenterSelector();
        }

        void btnLogin_Clicked(object sender, EventArgs e)
        {

            UserLogin user = AppSettings.StoredUserLogin;

            if (AppSettings.RememberMe)
            {
                LoginDialog loginDialog = new LoginDialog();
                // Blanked so the login page receives the stored details without a password.
                user.Password = "";
                loginDialog.LoginUserItem = user;
                Application.Current.MainPage = loginDialog;
            }
            else
            {
                Application.Current.MainPage = new LoginDialog();
            }
        }
    }
}
