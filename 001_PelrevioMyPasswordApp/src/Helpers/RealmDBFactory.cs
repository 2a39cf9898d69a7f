/*
 * Opens the app's encrypted Realm database and wipes its data. Each entry point first sets the
 * shared RealmDBConfig's EncryptionKey from the RealmDBEncryptionKey getter, which on first use
 * creates and saves a random 64-byte key after deleting any file at the database path, and later
 * decodes the saved key.
 */
using Realms;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Pelrevio.MyPasswordApp.Models;
using Xamarin.Essentials;

namespace Pelrevio.MyPasswordApp.Helpers
{
    public class RealmDBFactory
    {
        public const int SCHEMA_VERSION = 5;
        /// <summary>
        /// Shared by every open: its EncryptionKey is reassigned before each use, so code opening
        /// it directly gets whichever key was last set.
        /// </summary>
        public static RealmConfiguration RealmDBConfig = new RealmConfiguration("Mine.realm")
        {
            SchemaVersion = SCHEMA_VERSION
        };
        /// <summary>
        /// Same file name as RealmDBConfig, so the getter's delete removes the current database
        /// file.
        /// </summary>
        static readonly RealmConfiguration OldRealmDBConfig = new RealmConfiguration("Mine.realm")
        {
            SchemaVersion = SCHEMA_VERSION
        };
        // Placeholder: supply the legacy 64-byte database encryption key.
        static readonly byte[] OldRealmDBEncryptionKey = new byte[64];
        static byte[] RealmDBEncryptionKey
        {
            get
            {
                if (string.IsNullOrEmpty(AppSettings.RealmDBEncryptionKey))
                {
                    var key = new byte[64];
                    using (var rng = new RNGCryptoServiceProvider())
                    {
                        rng.GetBytes(key);
                    }
                    OldRealmDBConfig.EncryptionKey = OldRealmDBEncryptionKey;
                    if (File.Exists(OldRealmDBConfig.DatabasePath))
                    {
                        Realm.DeleteRealm(OldRealmDBConfig);
                    }

                    // The key is saved only after the delete, so a throwing DeleteRealm leaves the
                    // setting empty and the next access retries.
                    AppSettings.RealmDBEncryptionKey = Convert.ToBase64String(key);
                    return key;
                }
                else
                {
                    return Convert.FromBase64String(AppSettings.RealmDBEncryptionKey);
                }
            }
        }

        public static Realm GetInstance()
        {
            RealmDBConfig.EncryptionKey = RealmDBEncryptionKey;
            return Realm.GetInstance(RealmDBConfig);
        }

        public static Task<Realm> GetInstanceAsync()
        {
            RealmDBConfig.EncryptionKey = RealmDBEncryptionKey;
            return Realm.GetInstanceAsync(RealmDBConfig);
        }

        public static void DeleteAllData()
        {
            RealmDBConfig.EncryptionKey = RealmDBEncryptionKey;
            var realmDB = Realm.GetInstance(RealmDBConfig);
            // One transaction for all five types makes the wipe all-or-nothing: disposing it
            // uncommitted after a throw discards the earlier removals.
            using (var transaction = realmDB.BeginWrite())
            {
                realmDB.RemoveAll<Credential>();
                realmDB.RemoveAll<Client>();
                realmDB.RemoveAll<Folder>();
                realmDB.RemoveAll<CredentialType>();
                realmDB.RemoveAll<AutofillAssociation>();
                transaction.Commit();
            }
        }

        public RealmDBFactory()
        {
        }
    }
}
