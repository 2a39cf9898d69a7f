// Stand-in for the Realm .NET library (not served by any registry), written from the app's callers:
// Realm, RealmConfiguration and Transaction over an in-memory store, one per database path.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Realms
{
    public class RealmConfiguration
    {
        byte[] encryptionKey;

        /// <summary>
        /// A relative path is taken inside the app's data folder, as Realm does on Android.
        /// </summary>
        public RealmConfiguration(string optionalPath = null)
        {
            var folder = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            if (string.IsNullOrEmpty(folder))
            {
                folder = Directory.GetCurrentDirectory();
            }
            DatabasePath = Path.GetFullPath(Path.Combine(folder, optionalPath ?? "default.realm"));
        }

        public string DatabasePath { get; }

        public ulong SchemaVersion { get; set; }

        public byte[] EncryptionKey
        {
            get { return encryptionKey; }
            set
            {
                if (value != null && value.Length != 64)
                {
                    throw new FormatException("EncryptionKey must be 64 bytes");
                }
                encryptionKey = value;
            }
        }
    }

    /// <summary>
    /// A handle on the store of one database path. Every instance for the same path sees the same data;
    /// the write transaction belongs to the thread that began it.
    /// </summary>
    public class Realm
    {
        readonly Store store;

        Realm(Store store)
        {
            this.store = store;
        }

        public static Realm GetInstance(RealmConfiguration config)
        {
            return new Realm(Store.For(config.DatabasePath));
        }

        public static Task<Realm> GetInstanceAsync(RealmConfiguration config)
        {
            return Task.FromResult(GetInstance(config));
        }

        /// <summary>
        /// Deletes the database: its file, if there is one, and the stored objects.
        /// </summary>
        public static void DeleteRealm(RealmConfiguration configuration)
        {
            Store.Delete(configuration.DatabasePath);
            if (File.Exists(configuration.DatabasePath))
            {
                File.Delete(configuration.DatabasePath);
            }
        }

        public bool IsInTransaction => store.IsWritingOnThisThread;

        public IQueryable<T> All<T>() where T : RealmObject
        {
            return new RealmResults<T>(store);
        }

        /// <summary>
        /// Stores an unmanaged object. With update false an existing primary key is refused; with update
        /// true the stored object of that key takes the new values. An object already managed here is
        /// returned as it is.
        /// </summary>
        public T Add<T>(T obj, bool update = false) where T : RealmObject
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }
            store.Add(obj, update);
            return obj;
        }

        public void Remove(RealmObjectBase obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }
            store.Remove(obj);
        }

        public void RemoveAll<T>() where T : RealmObject
        {
            store.RemoveAll(typeof(T));
        }

        public Transaction BeginWrite()
        {
            return new Transaction(store, store.BeginWrite());
        }

        public void Write(Action action)
        {
            using (var transaction = BeginWrite())
            {
                action();
                transaction.Commit();
            }
        }

        public T Write<T>(Func<T> function)
        {
            using (var transaction = BeginWrite())
            {
                var result = function();
                transaction.Commit();
                return result;
            }
        }
    }

    /// <summary>
    /// A write transaction. Dispose without Commit rolls it back.
    /// </summary>
    public class Transaction : IDisposable
    {
        readonly Store store;
        WriteState state;

        internal Transaction(Store store, WriteState state)
        {
            this.store = store;
            this.state = state;
        }

        public void Commit()
        {
            if (state == null)
            {
                throw new InvalidOperationException("Transaction was already closed. Cannot commit");
            }
            var finished = state;
            state = null;
            store.Commit(finished);
        }

        public void Rollback()
        {
            if (state == null)
            {
                throw new InvalidOperationException("Transaction was already closed. Cannot roll back");
            }
            var finished = state;
            state = null;
            store.Rollback(finished);
        }

        public void Dispose()
        {
            if (state != null)
            {
                Rollback();
            }
        }
    }
}
