/*
 * Checks the vault screens against the test server: tabs, nested folders, search, credential
 * detail with TOTP codes, the quick menu, adding and editing credentials, folders and types,
 * document lists and settings. Each test first signs in the user without a second factor and picks
 * None as the unlock method, then steers the phone with text commands. Because controls are
 * numbered on the printed screen, the regex helpers pull the number of a row's menu, of a line's
 * first control or of the control after a quoted line out of one screen and feed it into the next
 * command. TotpCodes works out the expected authenticator codes on its own, so they can be
 * compared with what the detail page shows. Some tests also change the Realm store directly
 * through MainLooper.Invoke to reach states the screens cannot make.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using Pelrevio.MyPasswordApp;
using Pelrevio.MyPasswordApp.Helpers;
using Pelrevio.MyPasswordApp.Models;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Pelrevio.Tests
{
    /// <summary>The vault on the device against the server: tabs, browsing, credentials, folders, types, documents, settings.</summary>
    [Collection("app")]
    public class VaultTests
    {
        /// <summary>
        /// Needed only where a test talks to the server itself, for example to approve a magic
        /// link.
        /// </summary>
        readonly VaultServer server;
        /// <summary>
        /// A new Phone per test over the shared server; data saved by earlier tests stays on the
        /// server, so names created here are made unique.
        /// </summary>
        readonly Phone phone;

        public VaultTests(VaultServer server)
        {
            this.server = server;
            phone = new Phone(server);
        }

        /// <summary>Alice signed in, unlocking with none, on her vault.</summary>
        string SignIn()
        {
            // This user has no second factor, so waiting for the unlock choice is enough before
            // picking None.
            phone.SignIn("alice@acme.example", "Alice#Vault1");
            phone.WaitFor("Choose Unlock Method:");
            return phone.Do("tap None");
        }

        /// <summary>
        /// Adds the first six hex digits of a new Guid, for example "Router 3fa9c1", so repeated
        /// runs never collide with names already on the server.
        /// </summary>
        static string Unique(string name) => name + " " + Guid.NewGuid().ToString("N").Substring(0, 6);

        /// <summary>The number of the action icon at the end of the list row that shows the text.</summary>
        static string RowMenu(string screen, string row) =>
            Regex.Match(screen, @"\] ◆  " + Regex.Escape(row) + @".*\[(\d+)\] ◆\n").Groups[1].Value;

        /// <summary>The number of the first thing on the screen whose line shows the text.</summary>
        static string Number(string screen, string text) =>
            Regex.Match(screen, @"\[(\d+)\] [^\n]*?" + Regex.Escape(text)).Groups[1].Value;

        /// <summary>The number of what can be tapped right after the line that shows the text.</summary>
        static string After(string screen, string line) =>
            Regex.Match(screen, "\"" + Regex.Escape(line) + "\"\n\\[(\\d+)\\]").Groups[1].Value;

        /// <summary>RFC 6238 codes of the base32 key for this 30-second step and the one before.</summary>
        static string[] TotpCodes(string base32)
        {
            // Each base32 letter becomes its 5-bit index, padded with zeros to five bits, and the
            // bits are joined; for example 'B' is index 1, giving "00001".
            var bits = string.Concat(base32.Select(c => Convert.ToString("ABCDEFGHIJKLMNOPQRSTUVWXYZ234567".IndexOf(c), 2).PadLeft(5, '0')));
            // Bits are cut into whole bytes, and any trailing bits short of eight are dropped, as
            // base32 padding requires.
            var key = Enumerable.Range(0, bits.Length / 8).Select(i => Convert.ToByte(bits.Substring(i * 8, 8), 2)).ToArray();
            // The current 30-second step; the step before it is also returned, so a boundary
            // crossed between reading the screen and this calculation still matches.
            long step = DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 30;
            return new[] { step, step - 1 }.Select(s =>
            {
                // BitConverter gives host byte order; reversing it gives the big-endian 8-byte
                // counter on a little-endian host.
                var counter = BitConverter.GetBytes(s).Reverse().ToArray();
                var h = HMACSHA1.HashData(key, counter);
                // The low four bits of the last hash byte choose where the four bytes to read
                // begin.
                int o = h[^1] & 0x0f;
                // The top bit is masked to give a 31-bit number, which is reduced to six digits;
                // D6 keeps leading zeros, so 42 prints as "000042".
                return ((((h[o] & 0x7f) << 24) | (h[o + 1] << 16) | (h[o + 2] << 8) | h[o + 3]) % 1000000).ToString("D6");
            }).ToArray();
        }

        /// <summary>Adds a credential through the form of the vault on screen; answers the screen after saving.</summary>
        string AddCredential(string description, params string[] more)
        {
            // Fills in the required fields with fixed values and the Website type on the vault
            // that is open.
            phone.Do("tap #btnAdd", "answer Credential", "type #tbxDescription " + description, "type #tbxUsername tester",
                "type #tbxPassword Pw-Test-1", "pick #cmbCredentialType Website");
            // The extra commands run after the defaults, so they can replace a default value, as
            // the over-long password test does.
            phone.Do(more);
            // Returns whatever follows Save: the list after success, or the form with an error.
            return phone.Do("tap #btnSave");
        }

        // ---- 7. Vault tabs ----

        [Fact]
        public void TheTabsListTheirVaultsAndAClientOpensItsRecordKinds()
        {
            Assert.Contains("Personal Email", SignIn());

            // The company tab shows only its own credentials, not those of the personal vault.
            string company = phone.Do("tap Company Vault");
            Assert.Contains("Office Wi-Fi", company);
            Assert.DoesNotContain("Personal Email", company);

            // A client opens a list of record kinds, each shown as a row between the diamond
            // markers.
            string kinds = phone.Do("tap Clients", "tap Globex Corporation");
            Assert.Contains("] ◆  Credentials  ◆", kinds);
            Assert.Contains("] ◆  Articles  ◆", kinds);
            Assert.Contains("GLX-DC01 Local Admin", phone.Do("tap Credentials"));
        }

        [Fact]
        public void WithoutMyVaultAccessMyVaultShowsNoAccessAndAClientOpensItsCredentials()
        {
            // This user reaches the vault by the magic link, approved here through a direct server
            // call.
            phone.SignIn("dave@acme.example", "Dave#Vault4");
            phone.WaitFor("magic link");
            server.Call(HttpMethod.Post, "/stand-in/approve?email=dave@acme.example");
            phone.WaitFor("Choose Unlock Method:", 30);

            string myVault = phone.Do("tap None");
            // Without access to the personal vault, that tab shows a notice and no add button.
            Assert.Contains("You do not have access to this vault.", myVault);
            Assert.DoesNotContain("#btnAdd", myVault);

            // Client records are still reachable through the Clients tab.
            Assert.Contains("GLX-DC01 Local Admin", phone.Do("tap Clients", "tap Globex Corporation"));
        }

        // ---- 8. Browsing and search ----

        [Fact]
        public void NestedFoldersOpenInTurnAndSearchFindsAcrossThem()
        {
            SignIn();

            // Each tap opens one folder level deeper until the innermost one, whose title and rows
            // are checked.
            string edge = phone.Do("tap Clients", "tap Globex Corporation", "tap Credentials", "tap Network", "tap Edge");
            Assert.Contains("== Edge ==", edge);
            Assert.Contains("Edge Firewall  fwadmin", edge);

            // The search field's number is found from its empty value on the screen after the
            // search button is tapped.
            string search = Number(phone.Do("tap Company Vault", "tap #btnSearch"), "search \"\"");
            // The text is typed into that field, and enter runs the search across folders.
            string found = phone.Do("type " + search + " admin", "enter " + search);
            Assert.Contains("Domain Admin", found);
            Assert.DoesNotContain("Office Wi-Fi", found);
        }

        // ---- 9. Credential detail ----

        [Fact]
        public void TheDetailShowsAndCopiesThePasswordUsernameAndTotpCodeAndOpensTheSite()
        {
            SignIn();
            // The first switch on Settings, which the reset test shows to be the
            // always-copy-password option, is turned on, so opening a site below also copies the
            // password.
            phone.Do("toggle " + Number(phone.Do("tap Settings"), "switch off"), "back");
            phone.Do("tap Company Vault", "tap Microsoft 365 Admin");

            string shown = phone.Do("tap #btnViewPassword");
            Assert.Contains("\"M365-Adm!n-77\"", shown);
            // Either the current or the previous step's code counts, since the two screens may
            // fall on either side of a boundary.
            Assert.Contains(TotpCodes("KRUGKIDROVUWG2ZAMJZG653OEBTG66BA"), code => shown.Contains("\"" + code + "\""));

            // After finds the copy button that follows the username line.
            Assert.Contains("** dialog: Username Copied", phone.Do("tap " + After(shown, "admin@acme.example")));
            Assert.Contains("clipboard: admin@acme.example", phone.Do("answer OK"));

            // The button after the site line opens the site and, with the switch on, copies the
            // password first.
            string opened = phone.Do("tap " + After(shown, "https://admin.microsoft.com"));
            Assert.Contains("clipboard: M365-Adm!n-77", opened);
            Assert.Contains("opened: https://admin.microsoft.com/", opened);
        }

        [Fact]
        public void TheTotpCodeFollowsItsWindowAndStaysHiddenOnceHidden()
        {
            SignIn();
            phone.Do("tap Company Vault", "tap Microsoft 365 Admin", "tap #btnViewPassword");

            // Just past the start of the next 30-second window.
            void NextWindow() => Thread.Sleep(32500 - (int)(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() % 30000));
            // NextWindow sleeps until 2.5 s into the next window; at 12,000 ms into a window it
            // sleeps 20,500 ms. So the shown code must already be the new one.
            NextWindow();
            Assert.Contains("\"" + TotpCodes("KRUGKIDROVUWG2ZAMJZG653OEBTG66BA")[0] + "\"", phone.Device.Look());

            // Tapping the same button again hides the password and the code.
            phone.Do("tap #btnViewPassword");
            NextWindow();
            string hidden = phone.Device.Look();
            // A window later the new code is still not shown, only its label.
            Assert.DoesNotContain(TotpCodes("KRUGKIDROVUWG2ZAMJZG653OEBTG66BA")[0], hidden);
            Assert.Contains("\"TOTP Code\"", hidden);
        }

        [Fact]
        public void TheDetailKeepsItsSiteButtonAndDropsAFolderThatIsGone()
        {
            SignIn();
            string detail = phone.Do("tap Finance", "tap Online Bank");
            // The folder name stands on a line of its own on the detail page.
            Assert.Matches("\n\"Finance\"\n", detail);

            string opened = phone.Do("tap " + After(detail, "https://bank.example.com"));
            Assert.Contains("opened: https://bank.example.com/", opened);
            // After the site opens, the site line still has its button.
            Assert.NotEqual("", After(opened, "https://bank.example.com"));

            // The Finance folder is removed straight from Realm on the looper; the lambda returns
            // 0 only because Invoke is used with a value here.
            MainLooper.Invoke(() =>
            {
                var realm = RealmDBFactory.GetInstance();
                realm.Write(() => realm.Remove(realm.All<Folder>().ToList().Single(f => f.Name == "Finance")));
                return 0;
            });
            // Going to edit and back rebuilds the detail, which then has no folder line.
            Assert.DoesNotMatch("\n\"Finance\"\n", phone.Do("tap #btnEdit", "back"));

            string search = Number(phone.Do("back", "back", "tap #btnSearch"), "search \"\"");
            // The credential is still found by search and opens its detail.
            Assert.Contains("== Credential Details ==", phone.Do("type " + search + " Online", "enter " + search, "tap Online Bank"));
        }

        [Fact]
        public void DisablingACredentialTakesItOffTheList()
        {
            SignIn();
            string description = Unique("Retired");
            phone.Do("tap Company Vault");
            AddCredential(description);

            // The delete button on the detail page is confirmed with Yes.
            phone.Do("tap " + description, "tap #btnDelete");
            string list = phone.Do("answer Yes");

            Assert.Contains("== Company Vault ==", list);
            Assert.DoesNotContain(description, list);
            // After a refresh the credential is still absent, so the disable reached the server.
            Assert.DoesNotContain(description, phone.Do("tap refresh"));
        }

        // ---- 10. Quick menu ----

        [Fact]
        public void TheQuickMenuCopiesThePasswordAndBackClosesIt()
        {
            SignIn();
            string list = phone.Do("tap Company Vault");

            // RowMenu gives the action icon at the end of the row; the menu names the credential
            // and offers its actions.
            string menu = phone.Do("tap " + RowMenu(list, "Office Wi-Fi"));
            Assert.Contains("\"Office Wi-Fi\"", menu);
            Assert.Contains("◆  Show Password", menu);

            // Copying shows a dialog, and the clipboard line appears after OK.
            Assert.Contains("** dialog: Password Copied", phone.Do("tap Copy Password"));
            Assert.Contains("clipboard: Sunny-Meadow-42", phone.Do("answer OK"));
            // Back closes the menu, and the list shows none of its actions any more.
            string closed = phone.Do("back");
            Assert.Contains("== Company Vault ==", closed);
            Assert.DoesNotContain("Disable Credential", closed);
        }

        [Fact]
        public void TheQuickMenuDisablesACredential()
        {
            SignIn();
            string description = Unique("Old kiosk");
            string list = phone.Do("tap Company Vault");
            // The list returned after the save has the new row, which RowMenu needs.
            list = AddCredential(description);

            phone.Do("tap " + RowMenu(list, description), "tap Disable Credential");

            Assert.DoesNotContain(description, phone.Do("answer Yes"));
        }

        // ---- 11. Add and edit a credential ----

        [Fact]
        public void AnAddedCredentialKeepsItsRandomPasswordAndAnEditShowsOnTheDetail()
        {
            SignIn();
            string description = Unique("Router");
            phone.Do("tap Company Vault", "tap #btnAdd", "answer Credential", "type #tbxDescription " + description,
                "type #tbxUsername netops", "pick #cmbCredentialType Network Device", "pick #cmbFolder Infrastructure");
            // After randomizing, the control right under the Randomize line shows the password.
            string shownToggle = Regex.Match(phone.Do("tap #btnRandomize"), @"#btnRandomize\n\[(\d+)\]").Groups[1].Value;
            // The password is read from the entry's quoted text; the generator is expected to give
            // 16 characters.
            string random = Regex.Match(phone.Do("tap " + shownToggle), "entry \"([^\"]*)\" #tbxPassword").Groups[1].Value;
            Assert.Equal(16, random.Length);

            // The credential was saved in the Infrastructure folder, so it is opened from there.
            phone.Do("tap #btnSave", "tap Infrastructure", "tap " + description);
            Assert.Contains("\"" + random + "\"", phone.Do("tap #btnViewPassword"));

            string renamed = description + " B";
            string detail = phone.Do("tap #btnEdit", "type #tbxDescription " + renamed, "type #tbxPassword Router-Pw-2", "tap #btnSave");
            Assert.Contains("== Credential Details ==", detail);
            Assert.Contains("\"" + renamed + "\"", detail);
            // After the edit the local Credential row holds no Password, yet the detail shows the
            // new one, so the shown password does not come from that field.
            Assert.Null(RealmDBFactory.GetInstance().All<Credential>().ToList().Single(c => c.Description == renamed).Password);
            Assert.Contains("\"Router-Pw-2\"", phone.Do("tap #btnViewPassword"));
        }

        [Fact]
        public void LeavingAnEditWithoutSavingPutsTheCredentialBack()
        {
            SignIn();
            string form = phone.Do("tap Company Vault", "tap Office Wi-Fi", "tap #btnEdit", "type #tbxDescription Guest Wi-Fi");
            // Turning the switch off shows a vault picker on the personal vault.
            Assert.Contains("picker \"Alice's Vault\"", phone.Do("toggle " + Number(form, "switch off")));

            // Back without saving must bring back both the old description and the old vault.
            string detail = phone.Do("back");

            Assert.Contains("\"Office Wi-Fi\"", detail);
            Assert.Contains("\"Acme Company Vault\"", detail);
            // The list row keeps the old description and username.
            Assert.Contains("Office Wi-Fi  acme-staff", phone.Do("back"));
        }

        [Fact]
        public void ATotpKeyIsAddedAndThenRemovedWithAnEditOfTheSameSave()
        {
            SignIn();
            string description = Unique("Mail admin");
            phone.Do("tap Company Vault");
            AddCredential(description);
            // Add TOTP setup code adds an entry, and After finds it from the TOTP Code line.
            string key = After(phone.Do("tap " + description, "tap #btnEdit", "tap Add TOTP setup code"), "TOTP Code");
            phone.Do("type " + key + " JBSWY3DPEHPK3PXP", "tap #btnSave");

            string shown = phone.Do("tap #btnViewPassword");
            Assert.Contains(TotpCodes("JBSWY3DPEHPK3PXP"), code => shown.Contains("\"" + code + "\""));

            string renamed = description + " B";
            // Rename and TOTP removal are saved in one edit, and the detail must show both.
            string detail = phone.Do("tap #btnEdit", "type #tbxDescription " + renamed, "tap #btnDeleteTOTP", "answer Remove TOTP", "tap #btnSave");
            Assert.Contains("\"" + renamed + "\"", detail);
            Assert.DoesNotContain("TOTP Code", detail);
        }

        [Fact]
        public void ANewCredentialSavedWithATotpKeyLeavesTheFormAndHasItsCodeAfterARefresh()
        {
            SignIn();
            string description = Unique("Cloud console");
            phone.Do("tap Company Vault");

            // The TOTP entry is added before the other fields are filled in, on a new credential.
            string key = After(phone.Do("tap #btnAdd", "answer Credential", "tap Add TOTP setup code"), "TOTP Code");
            // Saving returns to the list instead of staying on the form.
            string list = phone.Do("type " + key + " JBSWY3DPEHPK3PXP", "type #tbxDescription " + description, "type #tbxUsername ops",
                "type #tbxPassword Console-1", "pick #cmbCredentialType Website", "tap #btnSave");
            Assert.Contains("== Company Vault ==", list);
            Assert.Contains(description, list);

            // The code appears only after a refresh, from the record stored on the server.
            string shown = phone.Do("tap refresh", "tap " + description, "tap #btnViewPassword");
            Assert.Contains(TotpCodes("JBSWY3DPEHPK3PXP"), code => shown.Contains("\"" + code + "\""));
        }

        [Fact]
        public void APasswordOf150CharactersIsRefused()
        {
            SignIn();
            phone.Do("tap Company Vault");

            // The extra command replaces the default password with 150 characters.
            string screen = AddCredential(Unique("Long"), "type #tbxPassword " + new string('x', 150));

            Assert.Contains("\"Password is too long, must be under 150 characters.\"", screen);
            // The save is refused, and the form stays open with the error.
            Assert.Contains("== Add Credential ==", screen);
        }

        // ---- 12. Folders ----

        [Fact]
        public void AFolderIsAddedUnderItsParentAndFromTheCredentialForm()
        {
            SignIn();
            string folder = Unique("Cloud");
            string form = phone.Do("tap Company Vault", "tap #btnAdd", "answer Folder");
            // Saving with an empty name is refused with a dialog.
            Assert.Contains("** dialog: Save Failed - Folder name can not be empty!", phone.Do("tap Save"));

            // The field numbers from the first form screen are used for the name entry and the
            // parent picker.
            phone.Do("answer OK", "type " + After(form, "Folder Name:") + " " + folder, "pick " + After(form, "Folder Parent") + " Infrastructure", "tap Save");
            Assert.Contains(folder, phone.Do("tap Infrastructure"));

            string onTheFly = Unique("Keys");
            // Create Folder on the credential form opens the folder form over it.
            string name = After(phone.Do("tap #btnAdd", "answer Credential", "tap Create Folder"), "Folder Name:");
            string credential = phone.Do("type " + name + " " + onTheFly, "tap Save");
            Assert.Contains("== Add Credential ==", credential);
            // Saving returns to the credential form with the new folder already picked.
            Assert.Contains("picker \"" + onTheFly + "\"", credential);
        }

        // ---- 13. Credential types ----

        [Fact]
        public void ACredentialTypeIsAddedFromTheFormAndADuplicateIsRefused()
        {
            SignIn();
            string entry = After(phone.Do("tap Company Vault", "tap #btnAdd", "answer Credential", "tap Create Type"), "Credential Type Name:");
            string name = Unique("VPN");

            // "website" in lower case is refused as a match for the existing Website type, so the
            // name check ignores case.
            Assert.Contains("\"A credential type with this name already exists\"", phone.Do("type " + entry + " website", "tap Save"));

            // The same entry takes a unique name, and saving returns to the form with it picked.
            string form = phone.Do("type " + entry + " " + name, "tap Save");
            Assert.Contains("== Add Credential ==", form);
            Assert.Contains("picker \"" + name + "\"", form);
        }

        // ---- 14. Documents ----

        [Fact]
        public void DocumentListsPageOnScrollAndFoldersOpenToTheDetail()
        {
            SignIn();
            // Two scrolls reach the Contacts kind further down the client's list.
            phone.Do("tap Clients", "tap Globex Corporation", "scroll scroll", "tap Contacts");

            // Each scroll near the end loads more rows, until the list holds 25.
            string contacts = phone.Do("scroll scroll", "scroll scroll");
            Assert.Contains("list, 25 rows", contacts);
            Assert.Contains("Yara Zein", contacts);

            // A document in a folder opens to its detail with fields, a linked credential and a
            // web section.
            string detail = phone.Do("back", "tap Asset", "tap Servers", "tap GLX-DC01");
            Assert.Contains("\"glx-dc01.globex.local\"", detail);
            Assert.Contains("\"GLX-DC01 Local Admin (GLX\\administrator)\"", detail);
            Assert.Contains("web page: Primary domain controller ; holds all FSMO roles.", detail);
        }

        // ---- 15. Settings ----

        [Fact]
        public void TheSortOptionReordersTheVaultAndTheUnlockMethodBecomesAPin()
        {
            SignIn();
            string byDescription = phone.Do("tap Company Vault");
            // The default order is by description.
            Assert.True(byDescription.IndexOf("Microsoft 365 Admin") < byDescription.IndexOf("Office Wi-Fi"));

            string settings = phone.Do("tap Settings");
            // The sort picker's number comes from the first settings screen, and after switching
            // to Username the order of the two rows reverses.
            string byUsername = phone.Do("pick " + Number(settings, "picker \"Description\"") + " Username", "back");
            Assert.True(byUsername.IndexOf("Office Wi-Fi") < byUsername.IndexOf("Microsoft 365 Admin"));

            // The number saved earlier is used again, on the assumption that the settings screen
            // has the same layout when reopened.
            phone.Do("tap Settings", "pick " + Number(settings, "picker \"None\"") + " PIN", "type 1 2468", "tap OK");
            Assert.Equal("PIN", AppSettings.SecurityOption);
            // Choosing PIN stores the method and the code entered.
            Assert.Equal("2468", AppSettings.AuthorizationPIN);
            Assert.Contains("== Autofill Settings ==", phone.Do("tap Autofill Services"));
        }

        [Fact]
        public void ResetSettingsAndLogOutLeaveTheVault()
        {
            SignIn();
            // The first switch on Settings sets the always-copy-password option.
            phone.Do("toggle " + Number(phone.Do("tap Settings"), "switch off"));
            Assert.True(AppSettings.URLAlwaysCopyPassword);

            phone.Do("tap Reset App Settings");
            // Reset, once confirmed, ends on the login form with the option back to false and the
            // session ended.
            string reset = phone.Do("answer OK");
            Assert.Contains("#btnLogin", reset);
            Assert.False(AppSettings.URLAlwaysCopyPassword);
            Assert.False(AppSettings.LoggedIn);

            // Signs in again to check that Log Out alone also leaves the vault.
            SignIn();
            Assert.Contains("#btnLogin", phone.Do("tap Settings", "tap Log Out"));
            Assert.False(AppSettings.LoggedIn);
        }

        // ---- Saves refused by the server, adding from Clients, folder search and closed folders ----

        [Fact]
        public void ARefusedFolderOrTypeSaveKeepsItsSaveButtonForAnotherTry()
        {
            SignIn();
            string form = phone.Do("tap Company Vault", "tap #btnAdd", "answer Folder");
            // A name that already exists under this parent is refused with an error shown on the
            // form.
            string refused = phone.Do("type " + After(form, "Folder Name:") + " Infrastructure", "tap " + Number(form, "button \"Save\""));
            Assert.Contains("\"A folder with this name already exists here\"", refused);
            string folder = Unique("Archive");
            // The Save number from the refused screen is used, showing that the button is still
            // there for another try.
            Assert.Contains(folder, phone.Do("type " + After(form, "Folder Name:") + " " + folder, "tap " + Number(refused, "button \"Save\"")));

            form = phone.Do("tap #btnAdd", "answer Credential", "tap Create Type");
            // The type form works the same way: a refused duplicate and then a retry with a unique
            // name.
            refused = phone.Do("type " + After(form, "Credential Type Name:") + " website", "tap " + Number(form, "button \"Save\""));
            Assert.Contains("\"A credential type with this name already exists\"", refused);
            string type = Unique("Token");
            Assert.Contains("picker \"" + type + "\"", phone.Do("type " + After(form, "Credential Type Name:") + " " + type, "tap " + Number(refused, "button \"Save\"")));
        }

        [Fact]
        public void AddingFromClientsWithoutAPersonalVaultOpensTheFormForAnotherVault()
        {
            SignIn();
            MainLooper.Invoke(() =>
            {
                var realm = RealmDBFactory.GetInstance();
                // Removes the personal vault's Client row, the one with IsVault set and
                // Is_Company_Vault not set.
                realm.Write(() => realm.Remove(realm.All<Client>().ToList().Single(x => x.IsVault && !x.Is_Company_Vault)));
                return realm;
            });

            // Adding from the Clients tab still opens the credential form.
            Assert.Contains("== Add Credential ==", phone.Do("tap Clients", "tap add.png"));
        }

        [Fact]
        public void SearchInAFolderFindsACredentialBesideASubfolder()
        {
            SignIn();
            // The search is opened inside the Infrastructure folder.
            string search = Number(phone.Do("tap Company Vault", "tap Infrastructure", "tap #btnSearch"), "search \"\"");

            string found = phone.Do("type " + search + " admin", "enter " + search);

            // A matching credential is found, and the subfolder beside it is not listed.
            Assert.Contains("Core Switch", found);
            Assert.DoesNotContain("Servers", found);
        }

        [Fact]
        public void AClosedFolderPageNoLongerRebuildsItsListOnChanges()
        {
            SignIn();
            phone.Do("tap Company Vault", "tap Infrastructure");
            // The folder page is the current page of the selected tab's navigation stack.
            var folder = MainLooper.Invoke(() => ((NavigationPage)((TabbedPage)Application.Current.MainPage).CurrentPage).CurrentPage);
            Assert.Equal("Infrastructure", folder.Title);
            phone.Do("back");
            // Its list source is kept after the page has been closed.
            var shown = MainLooper.Invoke(() => folder.FindByName<ListView>("CredentialView").ItemsSource);

            MainLooper.Invoke(() =>
            {
                var realm = RealmDBFactory.GetInstance();
                // A credential in that folder is changed in Realm, which would rebuild the list of
                // a page that is still open.
                realm.Write(() => realm.All<Credential>().ToList().Single(x => x.Description == "Core Switch").Notes = "Moved to rack 2");
                return realm;
            });

            // The closed page must keep the very same source object.
            Assert.Same(shown, MainLooper.Invoke(() => folder.FindByName<ListView>("CredentialView").ItemsSource));
        }
    }
}
