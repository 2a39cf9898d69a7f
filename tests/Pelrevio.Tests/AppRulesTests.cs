/*
 * Checks the app's rules that need no device against a real Realm store: which template types and
 * permission flags follow the stored Permission rows, how autofill tags match and rank
 * credentials, how links to URLs are counted and numbered, how the sort setting orders
 * credentials, how URLs gain a scheme, and what the password generator and JSON reading produce.
 * The constructor empties the three tables before each test, and Store then adds or replaces rows
 * before the code under check runs. The shared "app" collection keeps these tests from running in
 * parallel with the autofill tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Pelrevio.MyPasswordApp;
using Pelrevio.MyPasswordApp.Helpers;
using Pelrevio.MyPasswordApp.Models;
using Pelrevio.MyPasswordApp.Services;
using Xunit;

namespace Pelrevio.Tests
{
    /// <summary>The rules of the shared app that need no device: permissions, autofill matching, sorting, URLs.</summary>
    [Collection("app")]
    public class AppRulesTests
    {
        public AppRulesTests()
        {
            // A Guid in N format (32 hex digits, no hyphens) gives each test instance a folder
            // name of its own.
            string home = Path.Combine(Path.GetTempPath(), "pelrevio-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            // HOME is set for the whole process, and this happens before the store is first asked
            // for below.
            Environment.SetEnvironmentVariable("HOME", home);
            var realm = RealmDBFactory.GetInstance();
            // The three removals share one write transaction, so no row left by another test
            // reaches this one.
            realm.Write(() =>
            {
                realm.RemoveAll<Permission>();
                realm.RemoveAll<Credential>();
                realm.RemoveAll<AutofillAssociation>();
            });
        }

        /// <summary>
        /// With update: true, an object whose primary key is already stored replaces that row
        /// instead of failing as a duplicate. All objects go in one transaction.
        /// </summary>
        static void Store(params Realms.RealmObject[] objects)
        {
            var realm = RealmDBFactory.GetInstance();
            realm.Write(() =>
            {
                foreach (var item in objects)
                    realm.Add(item, update: true);
            });
        }

        [Fact]
        public void TemplateTypesFollowTheStoredPermissions()
        {
            // With no Permission rows, only the Credentials template is offered and document
            // access is off.
            Assert.Equal(new[] { "Credentials" }, DataStore.GetTemplateTypes().Select(x => x.Name));
            Assert.False(PermissionStore.DocumentAccess);

            // The test expects the permission with Id 74 to unlock the Asset template and
            // DocumentAccess. Articles stays hidden until Id 64 is stored.
            Store(new Permission { Id = 74, Name = "Documents" });
            var withDocuments = DataStore.GetTemplateTypes().Select(x => x.Name).ToList();
            Assert.Contains("Asset", withDocuments);
            Assert.DoesNotContain("Articles", withDocuments);
            Assert.True(PermissionStore.DocumentAccess);

            Store(new Permission { Id = 64, Name = "Articles" });
            Assert.Contains("Articles", DataStore.GetTemplateTypes().Select(x => x.Name));
        }

        [Fact]
        public void PermissionFlagsReadTheirOwnIds()
        {
            // Only Id 57 is stored, so each flag is shown to check its own id: MyVaultAccess turns
            // on, while the two password flags stay off.
            Store(new Permission { Id = 57, Name = "My vault" });
            Assert.True(PermissionStore.MyVaultAccess);
            Assert.False(PermissionStore.PasswordAdd);
            Assert.False(PermissionStore.PasswordTotpAddRemove);
        }

        [Theory]
        [InlineData("https://sub.example.com/path", "example.com")]
        [InlineData("www.bbc.co.uk", "bbc.co.uk")]
        [InlineData("http://example.com:8080/x", "example.com:8080")]
        [InlineData("", "")]
        public void RootDomainKeepsTheLastLabels(string url, string expected)
        {
            // By these cases, the scheme, path and subdomains go, a www prefix goes, a co.uk
            // suffix keeps three labels, a port stays, and empty input gives an empty string.
            Assert.Equal(expected, new AutofillHelper().GetRootDomain(url));
        }

        [Fact]
        public void TagMatchingPutsLinkedCredentialsFirstMostUsedFirst()
        {
            // Credential 1 matches the tag through its own URL. Credentials 2 and 3 match only
            // through association rows for example.com. Credential 4 matches nothing.
            Store(
                new Credential { Id = 1, Description = "Shop", URL = "https://shop.example.com" },
                new Credential { Id = 2, Description = "Linked rarely", URL = "https://other.test" },
                new Credential { Id = 3, Description = "Linked often", URL = "https://third.test" },
                new Credential { Id = 4, Description = "Unrelated", URL = "https://unrelated.test" },
                new AutofillAssociation { Id = 1, Password_Id = 2, URL = "example.com", TimesUsed = 1 },
                new AutofillAssociation { Id = 2, Password_Id = 3, URL = "example.com", TimesUsed = 5 });

            var matched = new AutofillHelper().GetCredentialsAssociatedWithTags(new List<string> { "shop.example.com", "example" });

            // Linked credentials come first, by TimesUsed descending: 3 (used 5 times), then 2
            // (used once). The URL match 1 follows, and 4 is absent.
            Assert.Equal(new long[] { 3, 2, 1 }, matched.Select(x => x.Id));
        }

        [Fact]
        public void LinkingCountsRepeatUses()
        {
            Store(new Credential { Id = 7, Username = "ann", URL = "https://a.test" });
            var helper = new AutofillHelper();

            // The repeated call adds no second row. The single association carries the
            // credential's username and TimesUsed 2.
            helper.LinkCredentialToURL("7", "a.test");
            helper.LinkCredentialToURL("7", "a.test");

            var link = RealmDBFactory.GetInstance().All<AutofillAssociation>().Single();
            Assert.Equal(("ann", 2L), (link.Username, link.TimesUsed));
        }

        [Fact]
        public void SortOptionOrdersCredentialsAndKeepsBlanksLast()
        {
            var credentials = new List<Credential>
            {
                new Credential { Description = "b", Username = null, Credential_Name = "Web" },
                new Credential { Description = null, Username = "zed", Credential_Name = "Email" },
                new Credential { Description = "a", Username = "amy", Credential_Name = "Server" },
            };

            // The sort option is a shared setting, and it keeps its last value after the test
            // ends.
            AppSettings.CredentialSortOption = "Username";
            // A null username sorts after the named ones, and a null Description sorts last in the
            // next case.
            Assert.Equal(new[] { "amy", "zed", null }, CredentialsUtil.SortCredentialList(credentials).Select(x => x.Username));

            AppSettings.CredentialSortOption = "Description";
            Assert.Equal(new[] { "a", "b", null }, CredentialsUtil.SortCredentialList(credentials).Select(x => x.Description));

            AppSettings.CredentialSortOption = "Credential Type";
            Assert.Equal(new[] { "Email", "Server", "Web" }, CredentialsUtil.SortCredentialList(credentials).Select(x => x.Credential_Name));
        }

        [Theory]
        [InlineData("example.com", "http://example.com")]
        [InlineData("HTTPS://example.com", "HTTPS://example.com")]
        [InlineData("", "")]
        public void FormatUrlAddsAMissingScheme(string url, string expected)
        {
            Assert.Equal(expected, new CredentialHelper(new Credential()).FormatUrl(url));
        }

        [Fact]
        public void GeneratedPasswordsHaveEveryKindOfCharacterAndDiffer()
        {
            var passwords = Enumerable.Range(0, 5).Select(_ => PasswordGenerator.GenerateRandomPassword()).ToList();

            Assert.All(passwords, p => Assert.Equal(16, p.Length));
            // Each password needs an uppercase letter, a lowercase letter, a digit and one of the
            // six listed symbols. The password itself is the failure message.
            Assert.All(passwords, p => Assert.True(p.Any(char.IsUpper) && p.Any(char.IsLower) && p.Any(char.IsDigit) && p.Any(c => "!@$?_-".Contains(c)), p));
            // Five draws must give five distinct values, so any repeat fails the test.
            Assert.Equal(5, passwords.Distinct().Count());
        }

        [Fact]
        public void LinkingTakesAnIdAboveEveryStoredLink()
        {
            // With ids 2 and 1 already stored, the new link for credential 7 is expected to take
            // 3, one above the highest.
            Store(
                new Credential { Id = 7, Username = "ann", URL = "https://a.test" },
                new AutofillAssociation { Id = 2, Password_Id = 9, URL = "b.test", TimesUsed = 1 },
                new AutofillAssociation { Id = 1, Password_Id = 9, URL = "c.test", TimesUsed = 1 });

            new AutofillHelper().LinkCredentialToURL("7", "a.test");

            Assert.Equal(3, RealmDBFactory.GetInstance().All<AutofillAssociation>().ToList().Single(x => x.Password_Id == 7).Id);
        }

        [Fact]
        public void ACredentialWithANullClientDeserializesWithoutAClient()
        {
            // The JSON has lower-case keys and a null client. Reading it must not fail, and it
            // leaves Client_Id at 0 and Client_Name null.
            var credential = Newtonsoft.Json.JsonConvert.DeserializeObject<Credential>("{\"id\":5,\"description\":\"Router\",\"client\":null}");

            Assert.Equal(("Router", 0L, (string)null), (credential.Description, credential.Client_Id, credential.Client_Name));
        }
    }
}
