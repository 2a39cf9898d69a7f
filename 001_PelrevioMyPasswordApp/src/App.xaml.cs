/*
 * Chooses the app's first page at startup and again on resume. The constructor resets settings on
 * first run. It then either opens an autofill picker, after trying the stored sign-in when
 * remember-me is set, or runs the stored sign-in directly. LoginUser checks the stored login with
 * DataStore, applies organization branding, and routes to the vault, local unlock, an MFA dialog
 * or the sign-in choice page. OnSleep records in SystemDialog whether an authentication request is
 * still pending, and OnResume reads it to decide whether to ask again.
 */
using Plugin.Fingerprint.Abstractions;
using Plugin.Settings;
using Xamarin.Forms;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Newtonsoft.Json;
using Pelrevio.MyPasswordApp.Models;
using Pelrevio.MyPasswordApp.Services;
using Pelrevio.MyPasswordApp.Pages;
using Pelrevio.MyPasswordApp.Controls;


namespace Pelrevio.MyPasswordApp
{
    public partial class App : Application
    {

        /// <summary>
        /// Set by OnSleep to true when AuthenticationService's task has not completed; while true,
        /// OnResume does not re-authenticate.
        /// </summary>
        public static  bool SystemDialog;
        /// <summary>
        /// Assigned only by LoginUser, when no local security option is configured.
        /// </summary>
        public static MainPage LoadedMainPage;
        public App()
        {

            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            //Handle First Run
            if (AppSettings.FirstRun)
            {
                // Runs once, because FirstRun is cleared right after the reset.
                AppSettings.ResetSettings();
                AppSettings.FirstRun = false;
            }
           
            InitializeComponent();



            if (AppSettings.AutofillSession)
            {
                if (AppSettings.RememberMe)
                {
                    AuthLocal();
                }
                // Cleared so the next launch is not treated as an autofill session.
                AppSettings.AutofillSession = false;
                NavigationPage nav = new AutofillNavigationPage(new AutofillSelectionPage(AppSettings.AutofillDomainTags.ToList()));
                nav.BarBackgroundColor = Color.FromRgb(246, 246, 246); //f6f6f6
                nav.BarTextColor = Color.Black; 
                AppSettings.AutofillDomain = "";
                // This is assigned after AuthLocal, so the picker replaces the vault or the local
                // unlock that LoginUser set synchronously (the picker asks for the local unlock
                // itself); a failed sign-in keeps its sign-in page.
                if (!AppSettings.RememberMe || MainPage is MainPage || MainPage is LocalAuthentication)
                    MainPage = nav;

            }
            else
            {
                // Normal launch: the stored sign-in alone decides the first page.
                AuthLocal();
            }
            
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = (Exception)e.ExceptionObject;
            // The exception is logged and then thrown again, so logging does not swallow it.
            Logger.WriteLog(ex.Message, ex);
            throw ex;
        }

        protected override void OnSleep()
        {
            IDeviceAction deviceAction = DependencyService.Get<IDeviceAction>();
            // The database is copied only when the user is signed in and the device both supports
            // and has enabled autofill.
            if (AppSettings.LoggedIn && deviceAction.CanUseAutofill() && deviceAction.AutofillEnabled())
            {
                deviceAction.CopyDB();
            }

            // Any failure reading the task is ignored, which leaves SystemDialog at its previous
            // value.
            try
            {
                SystemDialog = !AuthenticationService.task.Task.IsCompleted;
            }
            catch (Exception)
            { }
        }



        protected async override void OnResume()
        {
            try
            {
                // Handle when your app resumes
                if (!SystemDialog)
                {
                    // Both a failed authentication and an exception fall back to the local unlock
                    // page.
                    if (!await AuthenticationService.Authenticate()){

                        MainPage = new LocalAuthentication();
                    }
                }
            }catch(Exception)
            {
                MainPage = new LocalAuthentication();
            }
        }
        /// <summary>
        /// Failures fetching fresh branding are ignored, so the stored AppSettings branding is
        /// used. Button_Primary feeds both ActiveButtonPrimary and ColorSecondary. LogoId is -1
        /// when there is no logo URL. The outer catch means an error partway through leaves the
        /// later resources unchanged.
        /// </summary>
        static void SetCustomBranding()
        {
            try
            {
                try
                {
                    //Update the organization branding on load
                    DataStore.UpdateOrganizationBranding();
                }
                catch (Exception) { }

                OrganizationBranding theme = AppSettings.OrganizationBranding;

                Current.Resources["ActiveButtonPrimary"] =  Color.FromHex(theme.Button_Primary);
                Current.Resources["ColorPrimary"] = Color.FromHex(theme.Primary);
                Current.Resources["ColorSecondary"] = Color.FromHex(theme.Button_Primary);

                if (theme.Logo_Url != null)
                {
                    AppSettings.LogoId = DataStore.DownloadLogo(theme.Logo_Url);
                }
                else
                {
                    AppSettings.LogoId = -1;
                }

            }
            catch (Exception) { }

        }
        async void AuthLocal()
        {
            // The returned task is not awaited, but every page assignment in LoginUser except the
            // error alert runs before its first await.
            LoginUser(this);
        }



        public static async Task LoginUser(Application app)
        {
            UserLogin userLogin = AppSettings.StoredUserLogin;

            // With no stored login or remember-me off, the stored login and DataStore are cleared
            // before showing the sign-in choice.
            if(userLogin == null || !AppSettings.RememberMe)
            {
                AppSettings.LoggedIn = false;
                
                AppSettings.StoredUserLogin = new UserLogin();
                DataStore.Reset();
                app.MainPage = new LoginChoiceDialog();
                return;
            }

            // Remember-me on but signed out keeps the stored login and only shows the sign-in
            // choice.
            if (AppSettings.RememberMe && !AppSettings.LoggedIn)
            {
                app.MainPage = new LoginChoiceDialog();
                return;
            }


            try
            {

                DataStore.LoginInfo = userLogin;

                Results result = DataStore.UserAuthenticated();
                // Branding is applied whether or not authentication succeeded.
                SetCustomBranding();
                if (result.Success)
                {
                    // A null or "None" security option opens the vault directly; any other value
                    // requires local unlock first.
                    if (AppSettings.SecurityOption == null || AppSettings.SecurityOption == "None")
                    {
                  
                        try
                        {
                            LoadedMainPage = new MainPage();
                            app.MainPage = LoadedMainPage;
                        }
                        catch (Exception ex)
                        {
                            string id = Logger.WriteLog("Failed to load main page", ex);
                            // The alert appears on whatever page is current, with the log id
                            // returned by Logger.
                            await app.MainPage.DisplayAlert("Failed to contact server", "Request Id : " + id, "OK");
                        }
                      
                    }
                    else
                    {

                        app.MainPage = new LocalAuthentication();
                        
                    }
                }
                else
                {
                    // A non-empty MFA method sends the user to the MFA dialog with the login and
                    // result.
                    if (!string.IsNullOrEmpty(result.MFAMethod))
                    {

                        app.MainPage = new MFADialog(userLogin, result); 

                    }
                    else
                    {

                        // Other failures clear the data store and the API tokens before returning
                        // to the sign-in choice.
                        DataStore.Reset();
                        AppSettings.ApiTokens =  new ApiTokens();


                        app.MainPage = new LoginChoiceDialog();
                    }
                }

            }
            catch (Exception)
            {

                app.MainPage = new LoginChoiceDialog();
            }
        }
    }
}
