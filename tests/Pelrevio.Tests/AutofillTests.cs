/*
 * Drives the app end to end on the AndroidDevice that Phone wraps, checking the autofill service,
 * the picker page, the accessibility overlay and the settings switches. Each test gets a new Phone
 * with its own app data, connected to the one VaultServer that the "app" collection shares.
 * Commands such as fill, browse, tap and toggle go in as text, each answer is the screen as text,
 * and the assertions search that text. Most tests first sign in with a PIN and wait for the
 * vault's entries to show, and setting HasEnabledAutofillServices acts as the system switch for
 * the autofill service.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading;
using Android.Views.Autofill;
using Pelrevio.MyPasswordApp;
using Xunit;

namespace Pelrevio.Tests
{
    /// <summary>The autofill jobs as Android drives them on the device: the autofill service, the picker, the accessibility overlay and the settings that turn them on.</summary>
    [Collection("app")]
    public class AutofillTests
    {
        /// <summary>
        /// A fill command naming the Chrome package and the admin.microsoft.com site. Tests send it
        /// as is or append a field name.
        /// </summary>
        const string Site = "fill com.android.chrome admin.microsoft.com";

        /// <summary>
        /// xUnit builds a new class instance per test, so every test gets a fresh phone, while the
        /// server comes from the collection fixture.
        /// </summary>
        readonly Phone phone;

        public AutofillTests(VaultServer server)
        {
            phone = new Phone(server);
        }

        /// <summary>
        /// Fetched from the application context on each use. The last test checks that sign-out
        /// clears its flag.
        /// </summary>
        static AutofillManager Autofill => (AutofillManager)Android.App.Application.Context.GetSystemService("autofill");

        /// <summary>Alice signed in and remembered, unlocking with a PIN, her vault synced.</summary>
        void SignIn()
        {
            // Remember-me makes the app ask for an unlock method. A PIN is chosen and typed, and
            // the Personal Email entry appearing shows that the vault has loaded.
            phone.SignIn("alice@acme.example", "Alice#Vault1", rememberMe: true);
            phone.WaitFor("Choose Unlock Method");
            phone.Do("tap Pin", "type 1 1234", "tap OK");
            phone.WaitFor("Personal Email");
        }

        /// <summary>The legacy switch, through the app's explanation, to the system's accessibility page.</summary>
        void TurnLegacyAutofillOn() => phone.Do("tap Settings", "tap Autofill Services", "toggle 5", "answer Allow", "tap Pelrevio", "back");

        [Fact]
        public void AFillRequestFromASiteGetsItsCredentialsAndThePickerEntry()
        {
            SignIn();
            Autofill.HasEnabledAutofillServices = true;

            string screen = phone.Do(Site);

            Assert.Contains("\"Autofill with Pelrevio\" (opens Pelrevio)", screen);
            // The site's suggestion carries both username and password, while a credential for
            // another site is left out.
            Assert.Contains("\"Microsoft 365 Admin admin@acme.example\": username \"admin@acme.example\", password \"M365-Adm!n-77\"", screen);
            Assert.DoesNotContain("Online Bank", screen);
        }

        /// <summary>
        /// The first form adds only a password field, so the suggestion carries just the password.
        /// The second comes from a two-part package name and still gets the full credential.
        /// </summary>
        [Theory]
        [InlineData(Site + " password", "\"Microsoft 365 Admin admin@acme.example\": password \"M365-Adm!n-77\"")]
        [InlineData("fill com.microsoft", "\"Microsoft 365 Admin admin@acme.example\": username \"admin@acme.example\", password \"M365-Adm!n-77\"")]
        public void AFormWithoutAUsernameFieldOrFromATwoPartPackageGetsItsCredentials(string form, string suggestion)
        {
            SignIn();
            Autofill.HasEnabledAutofillServices = true;

            Assert.Contains(suggestion, phone.Do(form));
        }

        [Fact]
        public void ThePickerBehindTheUnlockFillsTheChoiceAndTheNextRequestSuggestsIt()
        {
            SignIn();
            Autofill.HasEnabledAutofillServices = true;
            // Marked as not authenticated, the next request offers no credentials, only the picker
            // entry, which leads through the PIN unlock.
            AuthenticationService.IsAuthenticated = false;

            Assert.DoesNotContain("Microsoft 365 Admin", phone.Do(Site));
            phone.Do("tap Autofill with Pelrevio");
            phone.WaitFor("Enter your PIN");
            phone.Do("type 1 1234", "tap OK");
            string screen = phone.Do("tap Online Bank");

            // The chosen credential returns as the result's dataset and fills field [1]. The
            // following request from the same site then lists it.
            Assert.Contains("Pelrevio's result: Ok, with a dataset: username \"alice1985\", password \"B4nk-Secure!\"", screen);
            Assert.Contains("[1] username \"alice1985\"", screen);
            Assert.Contains("\"Online Bank alice1985\"", phone.Do(Site));
        }

        [Fact]
        public void CancellingThePickerFillsNothing()
        {
            SignIn();
            Autofill.HasEnabledAutofillServices = true;

            // Tapping X leaves the picker, so the result is Canceled and username field [1] stays
            // empty.
            string screen = phone.Do(Site, "tap Autofill with Pelrevio", "tap X");

            Assert.Contains("Pelrevio's result: Canceled; nothing filled", screen);
            Assert.Contains("[1] username \"\"", screen);
        }

        [Theory]
        [InlineData("fill com.pelrevio.ocular")]
        [InlineData("fill com.acme.notes search")]
        public void TheAppsOwnFormsAndFormsWithoutLoginFieldsGetNoResponse(string form)
        {
            // The app is only started, not signed in. Both the first package's form and a form
            // with just a search field get no suggestions.
            phone.Device.Start();
            Autofill.HasEnabledAutofillServices = true;

            Assert.Contains("(autofill: Pelrevio has no suggestions)", phone.Do(form));
        }

        [Fact]
        public void TheOverlayOverABrowsersPasswordFieldFillsTheChosenSuggestion()
        {
            SignIn();
            TurnLegacyAutofillOn();

            // The overlay comes from the accessibility switch set in TurnLegacyAutofillOn, not
            // from the autofill flag. Tapping the password field lists matching credentials.
            Assert.Contains("Microsoft 365 Admin admin@acme.example", phone.Do("browse org.mozilla.firefox https://admin.microsoft.com/login", "tap password"));
            string screen = phone.Do("tap Microsoft 365 Admin");

            Assert.Contains("username \"admin@acme.example\"", screen);
            Assert.Contains("password \"M365-Adm!n-77\"", screen);
            // After the choice, both fields are filled and no overlay text remains.
            Assert.DoesNotContain("over the screen", screen);
        }

        [Fact]
        public void RefocusingThePasswordFieldHalfAMinuteLaterLeavesOneOverlayThatCloses()
        {
            SignIn();
            TurnLegacyAutofillOn();
            phone.Do("browse org.mozilla.firefox https://admin.microsoft.com/login", "tap password");
            // Waits past thirty seconds before refocusing. Exactly one overlay must then show, and
            // choosing a suggestion must close it.
            Thread.Sleep(TimeSpan.FromSeconds(31));

            Assert.Single(Regex.Matches(phone.Do("tap password"), "over the screen"));
            Assert.DoesNotContain("over the screen", phone.Do("tap Microsoft 365 Admin"));
        }

        [Fact]
        public void TheOverlaysListButtonOpensThePickerAndItsChoiceIsFilledOnReturn()
        {
            SignIn();
            TurnLegacyAutofillOn();

            // The overlay's Search button opens AutofillSelectionPage, and picking Online Bank
            // there fills its credentials on return.
            Assert.Contains("AutofillSelectionPage", phone.Do("browse org.mozilla.firefox https://admin.microsoft.com/login", "tap password", "tap Search"));
            string screen = phone.Do("tap Online Bank");

            Assert.Contains("username \"alice1985\"", screen);
            Assert.Contains("password \"B4nk-Secure!\"", screen);
        }

        [Fact]
        public void WithLegacyAutofillOnEachBrowserIsServedByOneOfTheTwoServices()
        {
            SignIn();
            TurnLegacyAutofillOn();
            // With both services on, Firefox's fill request gets no suggestions, Chrome's does,
            // and Chrome's password field shows no overlay, so each browser is served once.
            Autofill.HasEnabledAutofillServices = true;

            Assert.Contains("(autofill: Pelrevio has no suggestions)", phone.Do("fill org.mozilla.firefox admin.microsoft.com"));
            Assert.Contains("Microsoft 365 Admin", phone.Do(Site));
            Assert.DoesNotContain("over the screen", phone.Do("browse com.android.chrome https://admin.microsoft.com/login", "tap password"));
        }

        [Fact]
        public void TheSwitchesTurnTheServicesOnInTheSystemsSettingsAndSignOutTurnsAutofillOff()
        {
            SignIn();
            TurnLegacyAutofillOn();
            // Switch 4 leads to the system's list of autofill services, where Pelrevio is then
            // marked with an asterisk. The two backs return to the app.
            phone.Do("toggle 4");
            Assert.Contains("[2] Pelrevio *", phone.Do("tap Pelrevio"));
            phone.Do("back", "back");

            string screen = phone.Do("tap Autofill Services");
            // Back in the app, both switches read on.
            Assert.Contains("[4] switch on", screen);
            Assert.Contains("[5] switch on", screen);

            // Logging out must clear the autofill flag that switch 4 turned on.
            phone.Do("back", "tap Log Out");
            Assert.False(Autofill.HasEnabledAutofillServices);
        }
    }
}
