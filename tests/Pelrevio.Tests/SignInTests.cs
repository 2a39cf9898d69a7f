/*
 * Drives the app through a Phone object against the shared vault server, covering start, password
 * sign-in, second factors, single sign-on, local unlock, sync, sign-out, token refresh and error
 * logs. Each test steers the phone with text commands through Do, SignIn and WaitFor and gets back
 * the screen as text. Its assertions then check that text, the persisted AppSettings and the Realm
 * store. Small helpers call the server's test routes to read the current second-factor code or
 * approve a pending sign-in, and RunDevice starts a separate device process so that a real restart
 * over one data folder can be checked. App state that lives for the whole process, such as
 * AuthenticationService.IsAuthenticated and HttpClient.DefaultProxy, is set through
 * MainLooper.Invoke or put back in a finally block.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Pelrevio.MyPasswordApp;
using Pelrevio.MyPasswordApp.Helpers;
using Pelrevio.MyPasswordApp.Models;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Pelrevio.Tests
{
    /// <summary>Start, password sign-in, second factor, single sign-on, local unlock and sync, on the device against the server.</summary>
    [Collection("app")]
    public class SignInTests
    {
        /// <summary>
        /// The collection's shared server: the helpers call its test routes, and its Uri is handed
        /// to the device process and to the direct HTTP request.
        /// </summary>
        readonly VaultServer server;
        /// <summary>
        /// A new Phone is built for every test, since xUnit creates one instance of this class per
        /// test method; the server behind it is still shared.
        /// </summary>
        readonly Phone phone;

        public SignInTests(VaultServer server)
        {
            this.server = server;
            phone = new Phone(server);
        }

        /// <summary>The current authenticator code or Duo passcode the stand-in's phone shows.</summary>
        string Code(string email) => Regex.Match(server.Call(HttpMethod.Get, "/stand-in/code?email=" + email), "\"code\":\"(\\d+)\"").Groups[1].Value;

        /// <summary>
        /// Approves the user's pending push or magic-link sign-in on the server side. The tests
        /// call it after the app is already waiting, or after leaving that page to check that
        /// nothing follows.
        /// </summary>
        void Approve(string email) => server.Call(HttpMethod.Post, "/stand-in/approve?email=" + email);

        /// <summary>Signs a user without second factor in, waiting for the sync to end on the unlock choice.</summary>
        string SignIn(string email, string password, bool rememberMe = false)
        {
            // phone.SignIn only fills in and submits the form, so this call alone does not show
            // that the server accepted it.
            phone.SignIn(email, password, rememberMe);
            // Waiting for the unlock choice is what shows that sign-in and the first sync have
            // finished; users with a second factor would stop on their code page and never reach
            // this text.
            return phone.WaitFor("Choose Unlock Method:");
        }

        /// <summary>
        /// The unlock window of an earlier unlock in this process (another test's) is over, as after
        /// ten minutes; set through the app's own public state, as signing out does.
        /// </summary>
        static void UnlockWindowPassed() => MainLooper.Invoke(() => AuthenticationService.IsAuthenticated = false);

        /// <summary>Runs the device program on the data folder with the commands on its input, as a user at a terminal would; answers what it printed.</summary>
        string RunDevice(string folder, params string[] commands)
        {
            // Starts Device.dll from the test output folder under dotnet, passing the data folder
            // as its one argument; both paths are quoted so that spaces in them survive.
            var start = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "Device.dll")}\" \"{folder}\"")
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
            };
            // The device program learns this run's server address from an environment variable,
            // not from its arguments.
            start.Environment["PELREVIO_SERVER"] = server.Uri.ToString();
            using (var device = Process.Start(start))
            {
                // Standard error is redirected, so it is drained with an empty handler; otherwise
                // a full error pipe could block the child.
                device.ErrorDataReceived += (s, e) => { };
                device.BeginErrorReadLine();
                // Reading starts before any command is written, because reading only after the
                // writes could deadlock if the child filled its output pipe while the test was
                // still writing.
                var output = device.StandardOutput.ReadToEndAsync();
                // A final quit is always appended, so the program ends and ReadToEndAsync can
                // complete.
                foreach (var command in commands.Concat(new[] { "quit" }))
                    device.StandardInput.WriteLine(command);
                // The test fails after 60 seconds instead of hanging the run if the program never
                // exits.
                Assert.True(device.WaitForExit(60000), "the device program did not quit");
                // Result is read only after the process has exited, when its output stream has
                // ended.
                return output.Result;
            }
        }

        /// <summary>
        /// The search starts at Length - 2, so a blank line that ends the text is skipped and the
        /// block before it is returned. For example, "A\n\nB\n\n" has length 6; the match ending by
        /// index 4 is at 1, so the result is "\nB\n\n". With no blank line the index is -1 and the
        /// whole output comes back.
        /// </summary>
        static string Last(string output) => output.Substring(output.LastIndexOf("\n\n", output.Length - 2, StringComparison.Ordinal) + 1);

        // ---- 1. Start ----

        [Fact]
        public void ARememberedUserReopensIntoTheVaultAfterTheProgramIsStartedAgain()
        {
            // A new folder per run, so the first program starts with no stored data and the second
            // sees only what the first one left behind.
            string folder = Path.Combine(Path.GetTempPath(), "pelrevio-restart-" + Guid.NewGuid().ToString("N"));
            // The first run signs in with remember-me toggled on and picks None as the unlock
            // method. The username field is typed twice, and the second value replaces the first.
            RunDevice(folder, "tap Log in with Pelrevio", "type #tbxUsername godmode", "type #tbxUsername alice@acme.example",
                "type #tbxPassword Alice#Vault1", "type #tbxPassphrase ACME-ORG-KEY-2024", "pick #ddlCountry Local Box",
                "toggle #cbxRememberMe", "tap #btnLogin", "tap None");

            // Last keeps only the final screen, the one printed by look before the appended quit
            // in the restarted program.
            string reopened = Last(RunDevice(folder, "look"));

            Assert.Contains("My Vault *", reopened);
            Assert.Contains("Personal Email", reopened);
        }

        [Fact]
        public void ARememberedUserWithAPinReopensIntoTheLocalUnlock()
        {
            SignIn("alice@acme.example", "Alice#Vault1", rememberMe: true);
            // Choosing Pin and entering a code sets it as the local unlock method.
            phone.Do("tap Pin", "type 1 1234", "tap OK");
            // Ending the unlock window is what makes the next start ask for the PIN instead of
            // opening the vault straight away.
            UnlockWindowPassed();

            Assert.Contains("Enter your PIN:", phone.Device.Start());
        }

        // ---- 2. Password sign-in ----

        [Fact]
        public void PasswordSignInOpensTheUnlockChoiceThenTheVault()
        {
            SignIn("alice@acme.example", "Alice#Vault1", rememberMe: true);

            // None skips local unlock and lands on the vault list.
            string vault = phone.Do("tap None");

            Assert.Contains("Personal Email", vault);
            // Remember-me leaves both the signed-in flag and the stored login set.
            Assert.True(AppSettings.LoggedIn);
            Assert.Equal("alice@acme.example", AppSettings.StoredUserLogin.Username);
        }

        [Fact]
        public void EachMissingFieldIsReportedInTurn()
        {
            phone.Device.Start();
            // The username field is typed here and cleared in the next step, so the first submit
            // fails on the username.
            phone.Do("tap Log in with Pelrevio", "type #tbxUsername godmode");
            // Each submit comes after exactly one more field has been filled, so every dialog
            // names the next gap, in the order username, password, organization key, country.
            Assert.Contains("Username is required", phone.Do("type #tbxUsername ", "tap #btnLogin"));
            // answer OK closes the previous dialog before the next field is typed.
            Assert.Contains("Password is required", phone.Do("answer OK", "type #tbxUsername alice@acme.example", "tap #btnLogin"));
            Assert.Contains("Organization Key is required", phone.Do("answer OK", "type #tbxPassword Alice#Vault1", "tap #btnLogin"));
            Assert.Contains("Country is required", phone.Do("answer OK", "type #tbxPassphrase ACME-ORG-KEY-2024", "tap #btnLogin"));
        }

        [Fact]
        public void AWrongPasswordIsRefused()
        {
            phone.SignIn("alice@acme.example", "Alice#Wrong");
            // The refusal arrives as a dialog after the server answers, so the test waits for it
            // before dismissing it.
            phone.WaitFor("dialog: Failed to Authenticate");

            string screen = phone.Do("answer OK");

            // After OK the login form is still shown, and the signed-in flag is still false.
            Assert.Contains("#btnLogin", screen);
            Assert.False(AppSettings.LoggedIn);
        }

        [Fact]
        public void WithoutRememberMeAStartAsksToSignInAgainAndWipesTheVault()
        {
            SignIn("alice@acme.example", "Alice#Vault1");
            phone.Do("tap None");

            // Without remember-me, a later start goes back to the sign-in choice, and the Realm
            // store holds no Credential rows.
            Assert.Contains("Log in with Pelrevio", phone.Device.Start());
            Assert.Empty(RealmDBFactory.GetInstance().All<Credential>());
        }

        // ---- 3. Second factor ----

        [Fact]
        public void BobsTypedAuthenticatorCodeSignsHimIn()
        {
            phone.SignIn("bob@acme.example", "Bob#Vault2");
            // This user's code page offers no push option.
            Assert.DoesNotContain("Send Push", phone.WaitFor("Enter your MFA Code:"));

            // The code is read from the server at this moment and typed into field 1 of the page.
            phone.Do("type 1 " + Code("bob@acme.example"), "tap OK");

            phone.WaitFor("Choose Unlock Method:");
        }

        [Fact]
        public void AWrongAuthenticatorCodeIsRefused()
        {
            phone.SignIn("bob@acme.example", "Bob#Vault2");
            phone.WaitFor("Enter your MFA Code:");

            // A code the server does not accept ends in the failure dialog and leaves the
            // signed-in flag false.
            phone.Do("type 1 000000", "tap OK");

            phone.WaitFor("dialog: Failed to Authenticate - The code entered is not correct");
            Assert.False(AppSettings.LoggedIn);
        }

        [Fact]
        public void CarolsDuoPasscodeSignsHerIn()
        {
            phone.SignIn("carol@acme.example", "Carol#Vault3");
            // This user first sees the push choice, and the passcode field appears only after
            // Enter passcode is tapped.
            Assert.DoesNotContain("Enter your DUO Code:", phone.WaitFor("Send Push"));
            phone.Do("tap Enter passcode");

            // Field 2 takes the passcode, and the same button is tapped again to send it.
            phone.Do("type 2 " + Code("carol@acme.example"), "tap Enter passcode");

            phone.WaitFor("Choose Unlock Method:");
        }

        [Fact]
        public void ADuoPushSignsInOnlyOnceApproved()
        {
            phone.SignIn("carol@acme.example", "Carol#Vault3");
            phone.WaitFor("Send Push");
            // The first push, sent before any approval, must fail with a dialog; Ok with this
            // casing closes it.
            phone.Do("tap Send Push");
            phone.WaitFor("Duo Push Failed");
            phone.Do("answer Ok");

            // Only after the approval does a second push complete the sign-in.
            Approve("carol@acme.example");
            phone.Do("tap Send Push");

            phone.WaitFor("Choose Unlock Method:");
        }

        [Fact]
        public void DavesMagicLinkSignsHimInOnceApproved()
        {
            phone.SignIn("dave@acme.example", "Dave#Vault4");
            // The magic-link page appears without any command, and the sign-in ends only after the
            // approval.
            phone.WaitFor("magic link");

            Approve("dave@acme.example");

            // A wait limit of 30 is passed here, since the unlock choice shows up only after the
            // approval from the test side.
            phone.WaitFor("Choose Unlock Method:", 30);
        }

        // ---- 4. Single sign-on ----

        string SingleSignOnToTheKeyPage()
        {
            // The second sign-in choice leads to a form with a country picker.
            phone.Device.Start();
            phone.Do("tap Log in with Branovik");
            // After four taps on the Country label, Local Box is still not offered.
            Assert.DoesNotContain("Local Box", phone.Do("tap Country:", "tap Country:", "tap Country:", "tap Country:"));
            // After the fifth tap Local Box can be picked. Fields 3 and 4 then take the host and
            // the port.
            phone.Do("tap Country:", "pick #ddlCountry Local Box", "type 3 10.0.2.2", "type 4 82");
            // Returns the screen that follows the first submit; the two tests below expect it to
            // ask for the organization key.
            return phone.Do("tap #btnLogin");
        }

        [Fact]
        public void SingleSignOnThroughLocalBoxSignsErinInWithTheOrganizationKey()
        {
            Assert.Contains("Organization Key:", SingleSignOnToTheKeyPage());

            // The key is entered on that second page, which completes this sign-in.
            phone.Do("type #tbxPassphrase ACME-ORG-KEY-2024", "tap #btnLogin");
            phone.WaitFor("Choose Unlock Method:");

            Assert.Contains("Payroll", phone.Do("tap None"));
            // The stored login names the user that single sign-on signed in, even though no
            // username was typed.
            Assert.Equal("erin@acme.example", AppSettings.StoredUserLogin.Username);
        }

        [Fact]
        public void SingleSignOnRefusesAWrongOrganizationKey()
        {
            SingleSignOnToTheKeyPage();

            // A key the server refuses brings up the failure dialog, and OK returns to the key
            // page, not to the start.
            phone.Do("type #tbxPassphrase WRONG-KEY", "tap #btnLogin");
            phone.WaitFor("dialog: Failed to Authenticate");
            Assert.Contains("Organization Key:", phone.Do("answer OK"));
            Assert.False(AppSettings.LoggedIn);
        }

        // ---- 5. Local unlock ----

        [Fact]
        public void APinUnlocksAndAWrongPinIsRefused()
        {
            SignIn("alice@acme.example", "Alice#Vault1", rememberMe: true);
            // Setting the PIN unlocks at once, showing the vault.
            Assert.Contains("Personal Email", phone.Do("tap Pin", "type 1 1234", "tap OK"));
            UnlockWindowPassed();
            // After the window is closed, a start shows the PIN page.
            phone.Device.Start();

            // A wrong PIN brings up a dialog and leaves the page open for another try.
            Assert.Contains("Incorrect PIN", phone.Do("type 1 9999", "tap OK"));
            Assert.Contains("Personal Email", phone.Do("answer OK", "type 1 1234", "tap OK"));
        }

        [Fact]
        public void TheEnrolledFingerUnlocksAndAnotherDoesNot()
        {
            SignIn("alice@acme.example", "Alice#Vault1", rememberMe: true);
            // No unlock method was picked, yet TouchID is offered once the window has passed.
            UnlockWindowPassed();
            Assert.Contains("** fingerprint:", phone.Do("tap TouchID"));

            // A finger that is not enrolled ends the scan and leaves an Authenticate button for a
            // retry.
            Assert.Contains("Authenticate", phone.Do("finger other"));
            Assert.Contains("** fingerprint:", phone.Do("tap Authenticate"));
            // A plain finger command stands for the enrolled finger.
            Assert.Contains("Personal Email", phone.Do("finger"));
        }

        [Fact]
        public void AResumeInsideTheUnlockWindowStaysUnlockedAndAfterItLocksAgain()
        {
            SignIn("alice@acme.example", "Alice#Vault1", rememberMe: true);
            phone.Do("tap Pin", "type 1 1234", "tap OK");

            // A sleep and resume inside the unlock window goes straight back to the vault.
            Assert.Contains("Personal Email", phone.Do("sleep", "resume"));

            // The window is ten minutes of the clock; the app's own public state says it has passed.
            MainLooper.Invoke(() => AuthenticationService.IsAuthenticated = false);
            // Once the window has passed, the same sleep and resume asks for the PIN.
            Assert.Contains("Enter your PIN:", phone.Do("sleep", "resume"));
            Assert.Contains("Personal Email", phone.Do("type 1 1234", "tap OK"));
        }

        // ---- 6. Sync ----

        [Fact]
        public void SignInSyncsBrandingClientsCredentialsTypesFoldersAndPermissions()
        {
            SignIn("alice@acme.example", "Alice#Vault1");
            // This sign-in is without remember-me; the check runs on the data the first sync
            // fetched.
            string vault = phone.Do("tap None");

            Assert.Contains("Finance", vault);
            Assert.Contains("Personal Email", vault);
            Assert.Contains("Globex Corporation", phone.Do("tap Clients"));
            var realm = RealmDBFactory.GetInstance();
            // These lookups check that each kind of record the server serves arrived in its own
            // Realm table.
            Assert.Contains(realm.All<CredentialType>().ToList(), t => t.Name == "Network Device");
            Assert.Contains(realm.All<Folder>().ToList(), f => f.Name == "Servers");
            Assert.Contains(realm.All<Credential>().ToList(), c => c.Description == "Core Router");
            // The sync is expected to store exactly 15 Permission rows.
            Assert.Equal(15, realm.All<Permission>().Count());
            // Brand colours are read from the running Application's resources on the looper, not
            // from settings.
            Assert.Equal(Color.FromHex("#0B5394"), MainLooper.Invoke(() => Application.Current.Resources["ColorPrimary"]));
            Assert.Equal(Color.FromHex("#E69138"), MainLooper.Invoke(() => Application.Current.Resources["ColorSecondary"]));
            // The logo row is found by AppSettings.LogoId, and its URL carries this run's server
            // port.
            Assert.Equal("http://127.0.0.1:" + server.Uri.Port + "/stand-in/logo.png", realm.All<Logo>().ToList().Single(l => l.Id == AppSettings.LogoId).URL);
        }

        [Fact]
        public void PullToRefreshShowsWhatTheServerGained()
        {
            // A user with the authenticator second factor, signed in with remember-me, then taken
            // to the vault.
            phone.SignIn("bob@acme.example", "Bob#Vault2", rememberMe: true);
            phone.WaitFor("Enter your MFA Code:");
            phone.Do("type 1 " + Code("bob@acme.example"), "tap OK");
            phone.WaitFor("Choose Unlock Method:");
            phone.Do("tap None");
            // A random six-character suffix keeps the description unique across runs, so its
            // absence before the refresh proves something.
            string description = "Added elsewhere " + Guid.NewGuid().ToString("N").Substring(0, 6);
            Assert.DoesNotContain(description, phone.Device.Look());

            // Another device of Bob's saves a credential in his vault.
            using (var client = new HttpClient(new HttpClientHandler { UseProxy = false }))
            {
                // UseProxy = false keeps this request off any process-wide proxy, so it reaches
                // the server directly.
                var request = new HttpRequestMessage(HttpMethod.Post, new Uri(server.Uri, "/api/v2/clients/3/passwords"))
                {
                    Content = new FormUrlEncodedContent(new[] { ("credentialTypeId", "1"), ("username", "bob"), ("description", description), ("password", "Pw-1") }
                        .ToDictionary(x => x.Item1, x => x.Item2)),
                };
                // The app's own stored access token authorises the save, so the server files it
                // under the same user as the phone.
                request.Headers.Add("x-access-token", AppSettings.ApiTokens.V2AuthToken);
                var response = client.Send(request);
                // On failure the response body becomes the assertion message.
                Assert.True(response.IsSuccessStatusCode, response.Content.ReadAsStringAsync().Result);
            }

            // Only the refresh brings the new credential to the list.
            Assert.Contains(description, phone.Do("tap refresh"));
        }

        [Fact]
        public void SignOutWipesTheLocalData()
        {
            SignIn("alice@acme.example", "Alice#Vault1", rememberMe: true);
            phone.Do("tap None");

            // Log Out is reached through the Settings tab.
            string screen = phone.Do("tap Settings", "tap Log Out");

            Assert.Contains("#btnLogin", screen);
            Assert.False(AppSettings.LoggedIn);
            // Sign-out empties the Credential, Client, Folder and CredentialType tables.
            var realm = RealmDBFactory.GetInstance();
            Assert.Empty(realm.All<Credential>());
            Assert.Empty(realm.All<Client>());
            Assert.Empty(realm.All<Folder>());
            Assert.Empty(realm.All<CredentialType>());
            // A later start goes back to the sign-in choice.
            Assert.Contains("Log in with Pelrevio", phone.Device.Start());
        }

        [Fact]
        public void AnExpiredSessionIsRefreshedWhenTheAppReopens()
        {
            SignIn("alice@acme.example", "Alice#Vault1", rememberMe: true);
            phone.Do("tap None");
            var tokens = AppSettings.ApiTokens;
            // Sets the expiry to one minute in the past, written in the round-trip "o" format.
            tokens.Expiry = DateTime.UtcNow.AddMinutes(-1).ToString("o");
            // Written back through the ApiTokens setter, so the app sees an expired session on its
            // next start.
            AppSettings.ApiTokens = tokens;

            Assert.Contains("Personal Email", phone.Device.Start());
            // tokens still holds the old access token, so a different stored token shows that a
            // refresh took place.
            Assert.NotEqual(tokens.V2AuthToken, AppSettings.ApiTokens.V2AuthToken);
        }

        [Fact]
        public void ARefusedRefreshAsksToSignInAgain()
        {
            SignIn("alice@acme.example", "Alice#Vault1", rememberMe: true);
            phone.Do("tap None");
            var tokens = AppSettings.ApiTokens;
            tokens.Expiry = DateTime.UtcNow.AddMinutes(-1).ToString("o");
            // With an expired session and a refresh token the server rejects, the next start
            // cannot renew the tokens.
            tokens.V2RefreshToken = "revoked";
            AppSettings.ApiTokens = tokens;
            var autofill = new Android.Content.Intent();
            // The extra makes this start an autofill start, which must also fall back to the
            // sign-in choice.
            autofill.PutExtra("SelectingPasswordForAutoSelect", true);

            Assert.Contains("Log in with Pelrevio", phone.Device.Start(autofill));
            // A launcher start after that shows the sign-in choice as well.
            Assert.Contains("Log in with Pelrevio", phone.Device.Start());
        }

        [Fact]
        public void AnErrorLogReachesTheServerWithItsRequestIdAndTheSignedInUser()
        {
            SignIn("alice@acme.example", "Alice#Vault1");

            // WriteLog runs on the looper and returns the request id under which the server stored
            // the log.
            string id = MainLooper.Invoke(() => Pelrevio.MyPasswordApp.Services.Logger.WriteLog("Failed to load vaults", new InvalidOperationException("no vault")));

            // The server's test route returns the logs recorded for that id.
            string logs = server.Call(HttpMethod.Get, "/stand-in/logs?requestId=" + id);
            Assert.Contains("Failed to load vaults", logs);
            Assert.Contains("no vault", logs);
            // The user's login is sent along with the log, since no remember-me was needed for it.
            Assert.Contains("alice@acme.example", logs);
        }

        // ---- Leaving a second factor or an unlock, logs without a network ----

        [Fact]
        public void BackingOutOfTheMagicLinkPageStopsWaitingForTheLink()
        {
            phone.SignIn("dave@acme.example", "Dave#Vault4");
            phone.WaitFor("magic link");
            // Back returns to the login form while the app is still waiting for the link.
            Assert.Contains("#btnLogin", phone.Do("tap Back"));

            Approve("dave@acme.example");
            // The approval comes after leaving the page; the pause gives any leftover wait time to
            // act on it before the check.
            Thread.Sleep(12000);

            Assert.Contains("#btnLogin", phone.Device.Look());
            // Neither the screen nor the signed-in flag may change as a result of that late
            // approval.
            Assert.False(AppSettings.LoggedIn);
        }

        [Fact]
        public void BackOnAPinDialogAnswersItsWaitingCallerWithNo()
        {
            SignIn("alice@acme.example", "Alice#Vault1");
            phone.Do("tap None");
            // The test stands in for a caller awaiting the dialog's answer through this
            // TaskCompletionSource.
            var answer = new TaskCompletionSource<bool>();
            // IsAuthenticating = false opens the dialog for setting a PIN, not for unlocking.
            MainLooper.Invoke(() => Application.Current.MainPage.Navigation.PushModalAsync(new PINDialog(answer) { IsAuthenticating = false }));
            phone.WaitFor("Enter your PIN:");

            // Back closes the dialog and returns to the vault underneath.
            Assert.Contains("Personal Email", phone.Do("tap Back"));
            // The waiting caller must be answered within five seconds, and the answer must be
            // false.
            Assert.True(answer.Task.Wait(5000), "the PIN dialog's caller still waits");
            Assert.False(answer.Task.Result);
        }

        [Fact]
        public void AnotherUnlockRequestDuringAScanLeavesTheUnlockPageUsable()
        {
            SignIn("alice@acme.example", "Alice#Vault1", rememberMe: true);
            UnlockWindowPassed();
            // The fingerprint scan is open when the second unlock request comes in.
            Assert.Contains("** fingerprint:", phone.Do("tap TouchID"));

            // Another screen's check asks for the unlock while the scan is open.
            MainLooper.Invoke(() => AuthenticationService.Authenticate());

            // The enrolled finger, followed by the Authenticate button, still ends on the vault.
            Assert.Contains("Personal Email", phone.Do("finger", "tap Authenticate"));
        }

        [Fact]
        public void ALogThatCannotBeSentKeepsTheSignedInUser()
        {
            SignIn("alice@acme.example", "Alice#Vault1", rememberMe: true);
            phone.Do("tap None");
            // HttpClient.DefaultProxy is shared by the whole process, so the old value is kept for
            // restoring it.
            var network = HttpClient.DefaultProxy;
            // Pointing the default proxy at a local port that nothing answers makes every
            // HttpClient that uses it fail, as with no network.
            HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:9");
            try
            {
                // The app is opened again while the phone has no network.
                phone.Device.Start();
                // Record.Exception catches anything WriteLog throws, so the test can go on to
                // check the signed-in user.
                Record.Exception(() => MainLooper.Invoke(() => Pelrevio.MyPasswordApp.Services.Logger.WriteLog("Failed to load vaults", new InvalidOperationException("offline"))));
            }
            finally
            {
                // Restored in finally, so the other tests in the collection get their network back
                // even if this one fails.
                HttpClient.DefaultProxy = network;
            }

            // The current adapter still names the signed-in user after the failed send.
            Assert.Equal("alice@acme.example", MainLooper.Invoke(() => Pelrevio.MyPasswordApp.Services.DataStore.CurrentAPIAdapter.UserLogin.Username));
        }
    }
}
