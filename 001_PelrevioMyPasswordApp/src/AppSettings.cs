/*
 * Keeps the app's persisted settings behind static properties, storing plain flags and options in
 * the plugin's settings store and the user login, API key, tokens, PIN and database key in
 * Xamarin.Essentials SecureStorage. Four of the secure getters first move any copy still found
 * under the same key in plain settings into SecureStorage, then delete the plain copy. Objects are
 * stored as JSON strings and rebuilt on each read. ResetSettings clears the per-user subset on
 * logout, and setting CredentialSortOption raises CredentialSortChanged for listeners.
 */
using System;

using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Newtonsoft.Json;
using Pelrevio.MyPasswordApp.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Collections.Generic;

namespace Pelrevio.MyPasswordApp
{
    /// <summary>
    /// Static-only holder with no instance state: every value lives in one of the two stores and is
    /// read back from there on each access.
    /// </summary>
    public class AppSettings
    {
        public const string DBFILENAME = "mypasswordapp.db";
        public const string APP_NAME = "com.pelrevio.mypasswordapp";
        /// <summary>
        /// Each KEY_ constant names one stored entry, and where a value is moved between stores the
        /// same name is used in both, so renaming a key leaves the value already saved under the
        /// old name unread.
        /// </summary>
        public const string KEY_SECURITY_OPTION = "SecurityOptionKey";
        public const string KEY_AUTH_PIN = "AuthPinKey";
        public const string KEY_DATACENTER = "DataCenterKey";
        public const string KEY_DEVICE_TOKEN = "DeviceTokenKey";
        public const string KEY_PUSH_REGISTERED = "PushNotificationRegistered";
        public const string KEY_CURRENT_PASSWORD = "CurrentPassword";
        public const string KEY_USER_LOCKED = "UserLocked";
        public const string KEY_USER_WAS_UNLOCKED = "UserWasUnlocked";
        public const string KEY_APIKEY_PERSISTED = "ApiKeyPersisted";
        public const string KEY_APIKEY = "ApiKey";
        public const string KEY_STORED_USERLOGIN = "UserLoginKey";
        public const string KEY_REMEMBERME = "RememberMeKey";
        public const string KEY_URL_COPYPASSWORD = "URLCopyPasswordKey";
        public const string KEY_REALMDB_ENCRYPTION = "RealmDB";
        public const string KEY_CREDENTIAL_SORT_OPTION = "CredentialSortOption";
        public const string KEY_LOGGED_IN = "LoggedIn";
        public const string KEY_ORGANIZATION_BRANDING = "OrganizationBranding";
        public const string KEY_ORGANIZATION_LOGO_ID = "OrganizationLogoPath";
        public const string KEY_LOCAL_BOX = "IsLocalBox";
        public const string KEY_NEW_AUTOFILL_SESSION = "IsAutofillSession";
        public const string KEY_AUTOFILL_SESSION = "AutofillSession";
        public const string KEY_AUTOFILL_DOMAIN = "AutofillDomain";
        public const string KEY_AUTOFILL_DOMAIN_TAGS = "AutofillDomainTags";
        public const string KEY_OLD_AUTOFILL_CREDENTIAL_ID = "OldAutofillCredentialId";
        public const string KEY_OLD_AUTOFILL_URL = "OldAutofillURL";
        public const string KEY_OLD_AUTOFILL_ACTIVE = "OldAutofillActive";
        public const string KEY_TOKENS = "ApiTokens";
        public const string KEY_FIRST_RUN = "FirstRun";

        /// <summary>
        /// Fetched from CrossSettings on every access rather than cached; every plain-store
        /// property reads and writes through it.
        /// </summary>
        static ISettings CurrentSettings
        {
            get
            {
                return CrossSettings.Current;
            }
        }

        /// <summary>
        /// Resets all current user settings after logout
        /// </summary>
        public static void ResetSettings()
        {
            // Only per-user entries are cleared here, so FirstRun, DeviceToken,
            // CredentialSortOption, LogoId and RealmDBEncryptionKey keep their stored values
            // across a logout.
            SecurityOption = null;

            ApiKeyPersisted = false;
            URLAlwaysCopyPassword = false;
            RememberMe = false;
            LoggedIn = false;
            // Null is serialized as the JSON text "null", which the getter turns back into null.
            OrganizationBranding = null;

            IsLocalBox = false;
            AutofillDomain = null;
            AutofillDomainTags = null;
            AutofillSession = false;
            IsNewAutofillSession = false;
            OldAutofillActive = false;
            // -1 matches the getter's default, so after a reset this reads the same as a value
            // never set.
            OldAutofillCredentialId = -1;
            OldAutofillURL = null;

            // Secure entries are deleted outright, so afterwards the StoredUserLogin getter
            // returns null and ApiTokens returns a new ApiTokens.
            SecureStorage.Remove(KEY_STORED_USERLOGIN);
            SecureStorage.Remove(KEY_AUTH_PIN);
            SecureStorage.Remove(KEY_APIKEY);
            SecureStorage.Remove(KEY_TOKENS);
        }

        public static string DeviceOS { get { return Device.RuntimePlatform; } }
        /// <summary>
        /// Name of the current TargetIdiom member, e.g. "Phone" or "Tablet".
        /// </summary>
        public static string DeviceIdiom { get { return Enum.GetName(typeof(TargetIdiom), Device.Idiom); } }

        /// <summary>
        /// RememberMe id.
        /// </summary>
        public static UserLogin StoredUserLogin
        {
            get
            {
                // A login still held in plain settings is moved into SecureStorage before it is
                // read.
                if(CurrentSettings.Contains(KEY_STORED_USERLOGIN))
                {
                    // The copy finishes before the plain entry is removed on the next line, so the
                    // value is never missing from both stores at once.
                    SecureStorage.SetAsync(KEY_STORED_USERLOGIN, CurrentSettings.GetValueOrDefault(KEY_STORED_USERLOGIN, "")).Wait();
                    CurrentSettings.Remove(KEY_STORED_USERLOGIN);
                }

                // Blocks until SecureStorage answers; an empty or missing entry gives null rather
                // than a default UserLogin.
                string result = SecureStorage.GetAsync(KEY_STORED_USERLOGIN).Result;
                if (!string.IsNullOrEmpty(result))
                    return (UserLogin)JsonConvert.DeserializeObject(result, typeof(UserLogin));
                else
                    return null;
            }
            set
            {
                string strVal = JsonConvert.SerializeObject(value);
                // The write is started and not awaited, so the setter returns before it has
                // completed.
                SecureStorage.SetAsync(KEY_STORED_USERLOGIN, strVal);
            }
        }


        public static bool ApiKeyPersisted
        {
            get
            {
                return CurrentSettings.GetValueOrDefault(KEY_APIKEY_PERSISTED, false);
            }
            set
            {
                CurrentSettings.AddOrUpdateValue(KEY_APIKEY_PERSISTED, value);
            }
        }

        /// <summary>
        /// API key.
        /// </summary>
        public static string ApiKey
        {
            get
            {
                // Same move as in StoredUserLogin: a plain-settings copy goes into SecureStorage,
                // then the plain entry is removed.
                if (CurrentSettings.Contains(KEY_APIKEY))
                {
                    SecureStorage.SetAsync(KEY_APIKEY, CurrentSettings.GetValueOrDefault(KEY_APIKEY, "")).Wait();
                    CurrentSettings.Remove(KEY_APIKEY);
                }

                // Blocks the calling thread until SecureStorage returns the stored key.
                return SecureStorage.GetAsync(KEY_APIKEY).Result;
            }
            set
            {
                // Started without awaiting, like the other SecureStorage setters.
                SecureStorage.SetAsync(KEY_APIKEY, value);
            }
        }

        public static ApiTokens ApiTokens
        {
            get
            {

                // Unlike the other secure values, this one has no plain-settings copy to move.
                string result = SecureStorage.GetAsync(KEY_TOKENS).Result;
                if (!string.IsNullOrEmpty(result))
                    return (ApiTokens)JsonConvert.DeserializeObject(result, typeof(ApiTokens));
                else
                    return new ApiTokens();
            }
            set
            {
                SecureStorage.SetAsync(KEY_TOKENS, JsonConvert.SerializeObject(value));
            }
        }




        /// <summary>
        /// Device access option.
        /// </summary>
        public static string SecurityOption
        {
            get
            {
                // An unset option reads as an empty string, not null.
                return CurrentSettings.GetValueOrDefault(KEY_SECURITY_OPTION, "");
            }
            set
            {
                CurrentSettings.AddOrUpdateValue(KEY_SECURITY_OPTION, value);
            }
        }

        /// <summary>
        /// CredentialSortOption options.
        /// </summary>
        public static string CredentialSortOption
        {
            get
            {
                // Sorting falls back to "Description" when no option has been stored.
                return CurrentSettings.GetValueOrDefault(KEY_CREDENTIAL_SORT_OPTION, "Description");
            }
            set
            {
                CurrentSettings.AddOrUpdateValue(KEY_CREDENTIAL_SORT_OPTION, value);
                // Raised after the save, so handlers that read CredentialSortOption see the new
                // value. The sender is null because the property is static, and the empty delegate
                // on the event lets this call run with no subscribers.
                CredentialSortChanged(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// URL Always copy password device access option.
        /// </summary>
        public static bool URLAlwaysCopyPassword
        {
            get
            {
                return CurrentSettings.GetValueOrDefault(KEY_URL_COPYPASSWORD, false);
            }
            set
            {
                CurrentSettings.AddOrUpdateValue(KEY_URL_COPYPASSWORD, value);
            }
        }

        /// <summary>
        /// RememberMe flag.
        /// </summary>
        public static bool RememberMe
        {
            get
            {
                return CurrentSettings.GetValueOrDefault(KEY_REMEMBERME, false);
            }
            set
            {
                CurrentSettings.AddOrUpdateValue(KEY_REMEMBERME, value);
            }
        }

        /// <summary>
        /// First run flag.
        /// </summary>
        public static bool FirstRun
        {
            get
            {
                // True until something stores false, so a fresh install reads as a first run.
                return CurrentSettings.GetValueOrDefault(KEY_FIRST_RUN, true);
            }
            set
            {
                CurrentSettings.AddOrUpdateValue(KEY_FIRST_RUN, value);
            }
        }



        /// <summary>
        /// Save the Logged in flag - for fast load
        /// </summary>
        public static bool LoggedIn
        {
            get
            {
                return CurrentSettings.GetValueOrDefault(KEY_LOGGED_IN, false);
            }
            set
            {
                CurrentSettings.AddOrUpdateValue(KEY_LOGGED_IN, value);
            }
        }

        /// <summary>
        /// Auth Pin code used to re-authenticate user
        /// </summary>
        public static string AuthorizationPIN
        {
            get
            {
                if (CurrentSettings.Contains(KEY_AUTH_PIN))
                {
                    SecureStorage.SetAsync(KEY_AUTH_PIN, CurrentSettings.GetValueOrDefault(KEY_AUTH_PIN, "")).Wait();
                    CurrentSettings.Remove(KEY_AUTH_PIN);
                }

                return SecureStorage.GetAsync(KEY_AUTH_PIN).Result;
            }
            set
            {
                SecureStorage.SetAsync(KEY_AUTH_PIN, value);
            }
        }

        /// <summary>
        /// Push noti device token
        /// </summary>
        public static string DeviceToken
        {
            get
            {
                // Null, not an empty string, when no token has been stored.
                return CurrentSettings.GetValueOrDefault(KEY_DEVICE_TOKEN, null);
            }
            set
            {
                CurrentSettings.AddOrUpdateValue(KEY_DEVICE_TOKEN, value);
            }
        }

        public static OrganizationBranding OrganizationBranding
        {
            get
            {
                string branding = CurrentSettings.GetValueOrDefault(KEY_ORGANIZATION_BRANDING, null);
                // A stored "null" text passes this check and deserializes to null, so both a
                // missing value and a reset one read as null.
                if (branding != null) return (OrganizationBranding)JsonConvert.DeserializeObject(branding, typeof(OrganizationBranding));
                else return null;
            }
            set
            {
                string branding = JsonConvert.SerializeObject(value);
                CurrentSettings.AddOrUpdateValue(KEY_ORGANIZATION_BRANDING, branding);
            }

        }

        public static long LogoId
        {
            get
            {
                // -1 means no logo id has been stored; the value is kept as a long even though the
                // key string ends in "Path".
                return CurrentSettings.GetValueOrDefault(KEY_ORGANIZATION_LOGO_ID, -1L);
            }
            set
            {
                CurrentSettings.AddOrUpdateValue(KEY_ORGANIZATION_LOGO_ID, value);
            }
        }

        public static bool IsNewAutofillSession
        {
            get
            {
                return CurrentSettings.GetValueOrDefault(KEY_NEW_AUTOFILL_SESSION, false);
            }
            set
            {
                CurrentSettings.AddOrUpdateValue(KEY_NEW_AUTOFILL_SESSION, value);
            }
        }

        public static bool AutofillSession
        {
            get
            {
                return CurrentSettings.GetValueOrDefault(KEY_AUTOFILL_SESSION, false);
            }
            set
            {
                CurrentSettings.AddOrUpdateValue(KEY_AUTOFILL_SESSION, value);
            }
        }

        public static string AutofillDomain
        {
            get
            {
                // Reads as an empty string when unset; after ResetSettings it holds whatever the
                // store keeps for a null write.
                return CurrentSettings.GetValueOrDefault(KEY_AUTOFILL_DOMAIN, "");
            }
            set
            {
                CurrentSettings.AddOrUpdateValue(KEY_AUTOFILL_DOMAIN, value);
            }
        }
        public static string OldAutofillURL
        {
            get
            {
                return CurrentSettings.GetValueOrDefault(KEY_OLD_AUTOFILL_URL, "");
            }
            set
            {
                CurrentSettings.AddOrUpdateValue(KEY_OLD_AUTOFILL_URL, value);
            }
        }

        public static long OldAutofillCredentialId
        {
            get
            {
                // -1 is the "none" value, and ResetSettings writes the same number.
                return CurrentSettings.GetValueOrDefault(KEY_OLD_AUTOFILL_CREDENTIAL_ID, -1L);
            }
            set
            {
                CurrentSettings.AddOrUpdateValue(KEY_OLD_AUTOFILL_CREDENTIAL_ID, value);
            }
        }

        public static bool OldAutofillActive
        {
            get
            {
                return CurrentSettings.GetValueOrDefault(KEY_OLD_AUTOFILL_ACTIVE, false);
            }
            set
            {
                CurrentSettings.AddOrUpdateValue(KEY_OLD_AUTOFILL_ACTIVE, value);
            }
        }

        public static List<string> AutofillDomainTags
        {
            get
            {
                // Rebuilds the list from its stored JSON; a list saved as null is stored as "null"
                // and comes back as null, not as an empty list.
                return (List<string>)JsonConvert.DeserializeObject(CurrentSettings.GetValueOrDefault(KEY_AUTOFILL_DOMAIN_TAGS, ""), typeof(List<string>));
            }
            set
            {
                // The whole list is rewritten as one JSON string, so changing a single tag means
                // reading the list, editing it and setting it back.
                CurrentSettings.AddOrUpdateValue(KEY_AUTOFILL_DOMAIN_TAGS, (JsonConvert.SerializeObject(value)));
            }
        }

        /// <summary>
        /// RealmDBEncryptionKey.
        /// </summary>
        public static string RealmDBEncryptionKey
        {
            get
            {
                // Same move into SecureStorage as the other secure getters, run before the key is
                // read.
                if (CurrentSettings.Contains(KEY_REALMDB_ENCRYPTION))
                {
                    SecureStorage.SetAsync(KEY_REALMDB_ENCRYPTION, CurrentSettings.GetValueOrDefault(KEY_REALMDB_ENCRYPTION, "")).Wait();
                    CurrentSettings.Remove(KEY_REALMDB_ENCRYPTION);
                }

                // Blocks until SecureStorage returns the database key; ResetSettings does not
                // remove it.
                return SecureStorage.GetAsync(KEY_REALMDB_ENCRYPTION).Result;
            }
            set
            {
                SecureStorage.SetAsync(KEY_REALMDB_ENCRYPTION, value);
            }
        }

        /// <summary>
        /// Local Box flag.
        /// </summary>
        public static bool IsLocalBox
        {
            get
            {
                return CurrentSettings.GetValueOrDefault(KEY_LOCAL_BOX, false);
            }
            set
            {
                CurrentSettings.AddOrUpdateValue(KEY_LOCAL_BOX, value);
            }
        }

        /// <summary>
        /// Initialized with an empty delegate so raising it never needs a null check; listeners
        /// subscribe to learn of sort changes.
        /// </summary>
        public static event EventHandler CredentialSortChanged = delegate { };
    }
}
