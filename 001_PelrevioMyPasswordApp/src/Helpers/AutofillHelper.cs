/*
 * Matches stored credentials to a website or app for autofill, and records which credential was
 * used for which URL. GetPasswordForWebsiteUsername finds a credential with the given username
 * whose URL either shares a root domain with the page or contains the app's package name as a
 * whole token, then fetches its password from DataStore. GetCredentialsAssociatedWithTags puts
 * credentials linked through AutofillAssociation records ahead of credentials whose own URL
 * matches a tag. LinkCredentialToURL creates those records or raises their use count. Data comes
 * from RealmDBFactory.GetInstance().
 */
using Pelrevio.MyPasswordApp.Models;
using Pelrevio.MyPasswordApp.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pelrevio.MyPasswordApp.Helpers
{
    public class AutofillHelper
    {
        public string GetPasswordForWebsiteUsername(string username, string url, bool isApp)
        {
            // Stays empty when the username or URL is null or empty, or when no credential
            // matches.
            string password = "";

            if (username != null && username != "" && url != null && url != "")
            {
                //base url without www. or http/https
                string rootDomain;

                var credentials = RealmDBFactory.GetInstance().All<Credential>();

                //if it's an app (passed in with package name), then find credentials that have the app name in their url/display_url
                rootDomain = isApp ? url : GetRootDomain(url);

                // The username and Display_URL filters run in the Realm query; AsEnumerable then
                // moves the rest to memory so the helper methods can run on each record. The first
                // match in enumeration order wins.
                var credential = credentials.Where(n => n.Username == username && n.Display_URL != null)
                                            .AsEnumerable()
                                            .FirstOrDefault(n => isApp ? ContainsPackageName(n.URL, rootDomain) : HasRootDomain(n.URL, rootDomain));

                if (credential != null)
                {
                    password = DataStore.GetPasswordNonAsync(credential);
                }
            }

            return password;
        }

        private bool HasRootDomain(string storedUrl, string rootDomain)
        {
            if (string.IsNullOrEmpty(storedUrl) || string.IsNullOrEmpty(rootDomain))
            {
                return false;
            }

            try
            {
                // The stored URL is reduced the same way as the page URL before the
                // case-insensitive compare; a stored URL that Uri cannot parse counts as no match.
                return string.Equals(GetRootDomain(storedUrl), rootDomain, StringComparison.OrdinalIgnoreCase);
            }
            catch (UriFormatException)
            {
                return false;
            }
        }

        private static bool ContainsPackageName(string storedUrl, string packageName)
        {
            if (string.IsNullOrEmpty(storedUrl) || string.IsNullOrEmpty(packageName))
            {
                return false;
            }

            int index = storedUrl.IndexOf(packageName, StringComparison.Ordinal);
            while (index >= 0)
            {
                int end = index + packageName.Length;
                if ((index == 0 || !IsPackageNameChar(storedUrl[index - 1])) &&
                    (end == storedUrl.Length || !IsPackageNameChar(storedUrl[end])))
                {
                    return true;
                }
                index = storedUrl.IndexOf(packageName, index + 1, StringComparison.Ordinal);
            }
            return false;
        }

        private static bool IsPackageNameChar(char c) => char.IsLetterOrDigit(c) || c == '.' || c == '_';

        public List<Credential> GetCredentialsAssociatedWithTags(List<string> tags)
        {
            var realmDB = RealmDBFactory.GetInstance();
            var allCredentials = realmDB.All<Credential>().ToList();
            var allCredUrls = allCredentials.Where(cred => !String.IsNullOrEmpty(cred.URL) &&
                                               tags.Any(tag => !String.IsNullOrEmpty(tag) && (cred.URL.Contains(tag) || tag.Contains(cred.URL))))
                                           .ToList();
            var allAutofillAssociations = realmDB.All<AutofillAssociation>().ToList().Where(association => !String.IsNullOrEmpty(association.URL) &&
                                                                                            tags.Any(tag => !String.IsNullOrEmpty(tag) && (association.URL.Contains(tag) || tag.Contains(association.URL))))
                                                                                            .ToList();

            

            AutofillAssociationComparator autofillAssociationComparator = new AutofillAssociationComparator();
            allAutofillAssociations.Sort(autofillAssociationComparator);
            List<Credential> allAssociatedCreds = new List<Credential>();
            foreach (var association in allAutofillAssociations)
            {
                // Each association's Password_Id is looked up among the credentials already
                // loaded.
                var matchingCredential = allCredentials.Where(x => x.Id == association.Password_Id).FirstOrDefault();
                allAssociatedCreds.Add(matchingCredential);
            }

            // Credentials linked through associations come first, followed by credentials matched
            // by URL. The two parts are not de-duplicated.
            return allAssociatedCreds.Concat(allCredUrls).ToList();
        }

        public List<Credential> GetAllCredentials() => RealmDBFactory.GetInstance().All<Credential>().ToList();

        public void LinkCredentialToURL(string credentialId, string url)
        {
            var realmDB = RealmDBFactory.GetInstance();

            var associatedAutofillCreds = realmDB.All<AutofillAssociation>();

            // credentialId must parse as a long; otherwise long.Parse throws before anything is
            // read.
            long credId = long.Parse(credentialId);

            var credential = realmDB.All<Credential>().Where(x => x.Id == credId).FirstOrDefault();

            var existingAutofillAssociation = associatedAutofillCreds.Where(x => x.Password_Id == credId && x.URL.Contains(url)).FirstOrDefault();

            if(existingAutofillAssociation == null && credential != null)
            {
                realmDB.Write(() =>
                {
                    // The next id is one above the highest existing Id, and 1 when there are no
                    // associations yet. For example, a highest Id of 7 gives 8. Reading it inside
                    // the write transaction keeps it in step with the Add.
                    long autofillAssociationUniqueId = associatedAutofillCreds.OrderBy(x => x.Id).LastOrDefault()?.Id ?? -1;

                    long newUniqueId = 1;
                    if (autofillAssociationUniqueId != -1)
                    {
                        newUniqueId = autofillAssociationUniqueId + 1;
                    }

                    AutofillAssociation newAsso = new AutofillAssociation
                    {
                        Username = credential.Username,
                        Id = newUniqueId,
                        Password_Id = credId,
                        URL = url,
                        TimesUsed = 1
                    };

                    realmDB.Add(newAsso);
                });
            }
            else if(existingAutofillAssociation != null)
            {
                realmDB.Write(() =>
                {
                    existingAutofillAssociation.TimesUsed += 1;
                });
            }
        }

        /* Takes a url (e.g. https://sub.example.com/path) and returns just the base root domain (example.com) */
        public string GetRootDomain(string url)
        {
            if(string.IsNullOrEmpty(url))
            {
                return "";
            }

            if (!url.Contains("https://") && !url.Contains("http://"))
            {
                url = url.Insert(0, "https://");
            }

            // Authority is the host, plus the port when the port is not the scheme's default. A
            // scheme is added first because Uri rejects a bare host such as "example.com".
            string baseUrl = new Uri(url).Authority;

            if (baseUrl.Contains("www."))
            {
                int wwwIndex = baseUrl.IndexOf("www.");
                baseUrl = baseUrl.Remove(wwwIndex, 4);
            }

            var splitBaseUrl = baseUrl.Split('.').ToList();

            /* Keep only the last two labels of the host */
            if (splitBaseUrl.Count > 2)
            {
                baseUrl = splitBaseUrl[splitBaseUrl.Count - 2] + "." + splitBaseUrl[splitBaseUrl.Count - 1];

                //Hosts ending in two two-letter labels keep the label before them as well
                if (splitBaseUrl[splitBaseUrl.Count - 2].Length == 2 && splitBaseUrl[splitBaseUrl.Count - 1].Length == 2)
                {
                    baseUrl = splitBaseUrl[splitBaseUrl.Count - 3] + "." + baseUrl;
                }
            }

            return baseUrl;
        }

        /// <summary>
        /// Static and mutable, so any caller can change this one shared list of browser package
        /// names.
        /// </summary>
        public static List<string> NewAutofillCompatibleBrowsers = new List<string>
        {
            "com.android.chrome",
            "org.mozilla.focus",
            "org.mozilla.klar",
            "com.duckduckgo.mobile.android",
            "com.opera.mini.native"
        };
    }
}
