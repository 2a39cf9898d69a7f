// Stand-in for the Realm .NET library (not served by any registry), written from the app's callers:
// the in-memory store behind Realm: tables of stored objects, write transactions with rollback and
// change notifications.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Realms.Exceptions;
using Realms.Weaving;

namespace Realms
{
    /// <summary>
    /// What the store knows of a model type: its stored properties, its primary key and, for a woven
    /// model, its helper.
    /// </summary>
    internal sealed class ObjectSchema
    {
        static readonly ConcurrentDictionary<Type, ObjectSchema> schemas = new ConcurrentDictionary<Type, ObjectSchema>();

        public readonly Type Type;
        public readonly IRealmObjectHelper Helper;
        public readonly PropertyInfo PrimaryKey;
        public readonly PropertyInfo[] Properties;

        ObjectSchema(Type type)
        {
            Type = type;
            var woven = type.GetCustomAttribute<WovenAttribute>(false);
            if (woven != null)
            {
                Helper = (IRealmObjectHelper)Activator.CreateInstance(woven.HelperType, true);
            }
            var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0 && p.GetCustomAttribute<IgnoredAttribute>() == null);
            // Woven models store their woven properties; unwoven ones their auto-properties, as the weaver would.
            Properties = IsWoven
                ? properties.Where(p => p.GetCustomAttribute<WovenPropertyAttribute>() != null).ToArray()
                : properties.Where(p => p.CanRead && p.CanWrite && IsAutoProperty(p)).ToArray();
            PrimaryKey = Properties.FirstOrDefault(p => p.GetCustomAttribute<PrimaryKeyAttribute>() != null);
        }

        public bool IsWoven => Helper != null;

        public static ObjectSchema For(Type type)
        {
            return schemas.GetOrAdd(type, t => new ObjectSchema(t));
        }

        static bool IsAutoProperty(PropertyInfo property)
        {
            return property.DeclaringType.GetField("<" + property.Name + ">k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance) != null;
        }

        public bool TryGetPrimaryKey(RealmObjectBase obj, out object key)
        {
            key = null;
            if (IsWoven)
            {
                return obj is RealmObject realmObject && Helper.TryGetPrimaryKeyValue(realmObject, out key);
            }
            if (PrimaryKey == null)
            {
                return false;
            }
            key = PrimaryKey.GetValue(obj);
            return true;
        }

        /// <summary>
        /// The values of a new woven row: each property's default, and the primary key.
        /// </summary>
        public Dictionary<string, object> NewValues(bool hasKey, object key)
        {
            var values = new Dictionary<string, object>();
            foreach (var property in Properties)
            {
                var type = property.PropertyType;
                values[property.Name] = type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            }
            if (hasKey && PrimaryKey != null)
            {
                values[PrimaryKey.Name] = key;
            }
            return values;
        }

        public Dictionary<string, object> ReadValues(Row row)
        {
            if (IsWoven)
            {
                return new Dictionary<string, object>(row.Values);
            }
            return Properties.ToDictionary(p => p.Name, p => p.GetValue(row.Instance));
        }

        public void CopyValues(RealmObjectBase from, RealmObjectBase to)
        {
            foreach (var property in Properties)
            {
                property.SetValue(to, property.GetValue(from));
            }
        }
    }

    /// <summary>
    /// One stored object. An unwoven model's values live in its instance; a woven model's in Values,
    /// shared by every instance bound to the row.
    /// </summary>
    internal sealed class Row
    {
        readonly List<WeakReference<RealmObjectBase>> bound = new List<WeakReference<RealmObjectBase>>();

        public Row(Store store, ObjectSchema schema, bool hasKey, object key, RealmObjectBase instance, Dictionary<string, object> values)
        {
            Store = store;
            Schema = schema;
            HasKey = hasKey;
            Key = key;
            Instance = instance;
            Values = values;
        }

        public Store Store { get; }
        public ObjectSchema Schema { get; }
        public bool HasKey { get; }
        public object Key { get; }
        public RealmObjectBase Instance { get; }
        public Dictionary<string, object> Values { get; }
        public bool IsRemoved { get; set; }

        public void Bind(RealmObjectBase obj)
        {
            obj.Row = this;
            bound.RemoveAll(w => !w.TryGetTarget(out _));
            bound.Add(new WeakReference<RealmObjectBase>(obj));
        }

        public List<RealmObjectBase> BoundObjects()
        {
            var objects = new List<RealmObjectBase>();
            foreach (var reference in bound)
            {
                if (reference.TryGetTarget(out var obj) && obj.Row == this)
                {
                    objects.Add(obj);
                }
            }
            return objects;
        }

        /// <summary>
        /// Takes the row out of the store for good; its instances become unmanaged again.
        /// </summary>
        public void Detach()
        {
            IsRemoved = true;
            foreach (var obj in BoundObjects())
            {
                obj.Row = null;
            }
        }
    }

    internal sealed class Table
    {
        static readonly object NullKey = new object();

        List<Row> rows = new List<Row>();
        Dictionary<object, Row> byKey = new Dictionary<object, Row>();

        public List<Row> Rows => rows;

        public Row Find(object key)
        {
            return byKey.TryGetValue(key ?? NullKey, out var row) ? row : null;
        }

        public void Insert(Row row)
        {
            rows.Add(row);
            if (row.HasKey)
            {
                byKey[row.Key ?? NullKey] = row;
            }
        }

        public void Delete(Row row)
        {
            rows.Remove(row);
            if (row.HasKey && Find(row.Key) == row)
            {
                byKey.Remove(row.Key ?? NullKey);
            }
        }

        public void Reset(IEnumerable<Row> newRows)
        {
            rows = new List<Row>();
            byKey = new Dictionary<object, Row>();
            foreach (var row in newRows)
            {
                Insert(row);
            }
        }
    }

    /// <summary>
    /// An open write transaction: its thread and the store as it was when it began.
    /// </summary>
    internal sealed class WriteState
    {
        public WriteState(int threadId)
        {
            ThreadId = threadId;
        }

        public int ThreadId { get; }
        public Dictionary<Type, List<Row>> Rows { get; } = new Dictionary<Type, List<Row>>();
        public Dictionary<Row, Dictionary<string, object>> Values { get; } = new Dictionary<Row, Dictionary<string, object>>();
        public List<Row> Added { get; } = new List<Row>();
    }

    internal sealed class Subscription : IDisposable
    {
        readonly Store store;
        readonly Action<ChangeSet> callback;
        readonly SynchronizationContext context = SynchronizationContext.Current;
        volatile bool disposed;

        public Subscription(Store store, Type type, Action<ChangeSet> callback)
        {
            this.store = store;
            Type = type;
            this.callback = callback;
        }

        public Type Type { get; }

        /// <summary>
        /// Runs the callback on the subscribing thread's context, or at once if it had none.
        /// </summary>
        public void Deliver(ChangeSet changes)
        {
            if (disposed)
            {
                return;
            }
            if (context == null)
            {
                callback(changes);
                return;
            }
            context.Post(_ =>
            {
                if (!disposed)
                {
                    callback(changes);
                }
            }, null);
        }

        public void Dispose()
        {
            disposed = true;
            store.Unsubscribe(this);
        }
    }

    internal sealed class Store
    {
        static readonly Dictionary<string, Store> stores = new Dictionary<string, Store>();

        readonly Dictionary<Type, Table> tables = new Dictionary<Type, Table>();
        readonly List<Subscription> subscriptions = new List<Subscription>();
        readonly string path;
        WriteState writer;

        Store(string path)
        {
            this.path = path;
            DatabaseFile.Load(path, this, GetTable);
        }

        public object Gate { get; } = new object();

        public static Store For(string path)
        {
            lock (stores)
            {
                if (!stores.TryGetValue(path, out var store))
                {
                    store = new Store(path);
                    stores[path] = store;
                }
                return store;
            }
        }

        public static void Delete(string path)
        {
            Store store;
            lock (stores)
            {
                stores.TryGetValue(path, out store);
            }
            store?.Clear();
        }

        static int CurrentThread => Environment.CurrentManagedThreadId;

        public bool IsWritingOnThisThread
        {
            get
            {
                var state = writer;
                return state != null && state.ThreadId == CurrentThread;
            }
        }

        /// <summary>
        /// Only the thread of the open write transaction is checked here, and reads through
        /// Snapshot or GetValue are not checked at all. Realm, by contrast, throws when a Realm or
        /// one of its managed objects is used on a thread other than the one that opened it.
        /// </summary>
        public void EnsureInWrite()
        {
            if (!IsWritingOnThisThread)
            {
                throw new RealmInvalidTransactionException("Cannot modify managed objects outside of a write transaction.");
            }
        }

        public void EnsureCanWrite(Row row)
        {
            EnsureInWrite();
            if (row.IsRemoved)
            {
                throw new RealmInvalidObjectException("Attempted to access detached row");
            }
        }

        Table GetTable(Type type)
        {
            if (!tables.TryGetValue(type, out var table))
            {
                table = new Table();
                tables[type] = table;
            }
            return table;
        }

        public List<T> Snapshot<T>()
        {
            lock (Gate)
            {
                return tables.TryGetValue(typeof(T), out var table) ? table.Rows.Select(r => (T)(object)r.Instance).ToList() : new List<T>();
            }
        }

        /// <summary>
        /// Waits while another thread writes; a second write on the same thread is refused.
        /// </summary>
        public WriteState BeginWrite()
        {
            lock (Gate)
            {
                while (writer != null)
                {
                    if (writer.ThreadId == CurrentThread)
                    {
                        throw new RealmInvalidTransactionException("The Realm is already in a write transaction");
                    }
                    Monitor.Wait(Gate);
                }
                var state = new WriteState(CurrentThread);
                foreach (var entry in tables)
                {
                    state.Rows[entry.Key] = new List<Row>(entry.Value.Rows);
                    foreach (var row in entry.Value.Rows)
                    {
                        state.Values[row] = row.Schema.ReadValues(row);
                    }
                }
                writer = state;
                return state;
            }
        }

        public void Commit(WriteState state)
        {
            List<Subscription> notified;
            // An unwoven model's setters cannot raise PropertyChanged as woven ones do, so the
            // properties a write changed on its stored objects are raised once it commits.
            var written = new List<KeyValuePair<RealmObjectBase, string>>();
            lock (Gate)
            {
                foreach (var saved in state.Values.Where(v => !v.Key.Schema.IsWoven))
                {
                    written.AddRange(saved.Key.Schema.ReadValues(saved.Key).Where(v => !Equals(v.Value, saved.Value[v.Key]))
                        .Select(v => new KeyValuePair<RealmObjectBase, string>(saved.Key.Instance, v.Key)));
                }
                EndWrite(state);
                var changed = ChangedTypes(state);
                if (changed.Count > 0)
                {
                    // This rewrites every non-empty table as JSON text to the path after any
                    // commit that changed a type. Realm keeps its objects in its own binary file
                    // format, which it encrypts when the configuration has an EncryptionKey.
                    DatabaseFile.Save(path, tables);
                }
                notified = subscriptions.Where(s => changed.Contains(s.Type)).ToList();
            }
            foreach (var change in written)
            {
                change.Key.NotifyPropertyChanged(change.Value);
            }
            foreach (var subscription in notified)
            {
                // Each subscriber gets an empty ChangeSet with no index lists. Realm's ChangeSet
                // lists the inserted, deleted and modified indices of the collection.
                subscription.Deliver(new ChangeSet());
            }
        }

        /// <summary>
        /// Puts back the stored objects and their values as they were when the write began.
        /// </summary>
        public void Rollback(WriteState state)
        {
            var restored = new List<KeyValuePair<RealmObjectBase, string>>();
            lock (Gate)
            {
                EndWrite(state);
                foreach (var row in state.Added)
                {
                    row.Detach();
                }
                foreach (var entry in tables)
                {
                    if (!state.Rows.ContainsKey(entry.Key))
                    {
                        entry.Value.Reset(Enumerable.Empty<Row>());
                    }
                }
                foreach (var entry in state.Rows)
                {
                    GetTable(entry.Key).Reset(entry.Value);
                    foreach (var row in entry.Value)
                    {
                        row.IsRemoved = false;
                        Restore(row, state.Values[row], restored);
                    }
                }
            }
            foreach (var change in restored)
            {
                change.Key.NotifyPropertyChanged(change.Value);
            }
        }

        void EndWrite(WriteState state)
        {
            if (writer != state)
            {
                throw new RealmInvalidTransactionException("The write transaction is no longer open.");
            }
            writer = null;
            Monitor.PulseAll(Gate);
        }

        static void Restore(Row row, Dictionary<string, object> saved, List<KeyValuePair<RealmObjectBase, string>> restored)
        {
            if (row.Schema.IsWoven)
            {
                foreach (var value in saved)
                {
                    if (!Equals(row.Values[value.Key], value.Value))
                    {
                        row.Values[value.Key] = value.Value;
                        restored.AddRange(row.BoundObjects().Select(o => new KeyValuePair<RealmObjectBase, string>(o, value.Key)));
                    }
                }
                return;
            }
            // An unwoven model's values changed unseen in the write, so they are put back unseen too.
            foreach (var property in row.Schema.Properties)
            {
                var value = saved[property.Name];
                if (!Equals(property.GetValue(row.Instance), value))
                {
                    property.SetValue(row.Instance, value);
                }
            }
        }

        HashSet<Type> ChangedTypes(WriteState state)
        {
            var changed = new HashSet<Type>();
            foreach (var type in tables.Keys.Union(state.Rows.Keys))
            {
                var before = state.Rows.TryGetValue(type, out var list) ? list : new List<Row>();
                var now = tables.TryGetValue(type, out var table) ? table.Rows : new List<Row>();
                if (!before.SequenceEqual(now) || now.Any(r => !SameValues(state.Values[r], r.Schema.ReadValues(r))))
                {
                    changed.Add(type);
                }
            }
            return changed;
        }

        static bool SameValues(Dictionary<string, object> a, Dictionary<string, object> b)
        {
            return a.Count == b.Count && a.All(v => b.TryGetValue(v.Key, out var other) && Equals(v.Value, other));
        }

        public void Add(RealmObjectBase obj, bool update)
        {
            ObjectSchema schema;
            bool skipDefaults;
            lock (Gate)
            {
                EnsureInWrite();
                var current = obj.Row;
                if (current != null)
                {
                    if (current.Store != this)
                    {
                        throw new RealmObjectManagedByAnotherRealmException("Cannot start to manage an object with a realm when it's already managed by another realm");
                    }
                    if (current.IsRemoved)
                    {
                        throw new RealmInvalidObjectException("Attempted to access detached row");
                    }
                    return;
                }
                schema = ObjectSchema.For(obj.GetType());
                var table = GetTable(schema.Type);
                var hasKey = schema.TryGetPrimaryKey(obj, out var key);
                if (update && !hasKey)
                {
                    throw new ArgumentException("The type " + schema.Type.Name + " has no primary key, so update: true cannot be used.", nameof(update));
                }
                var existing = hasKey ? table.Find(key) : null;
                if (existing != null)
                {
                    if (!update)
                    {
                        throw new RealmDuplicatePrimaryKeyValueException("Attempting to create an object of type '" + schema.Type.Name + "' with an existing primary key value '" + key + "'.");
                    }
                    if (!schema.IsWoven)
                    {
                        schema.CopyValues(obj, existing.Instance);
                    }
                    existing.Bind(obj);
                    skipDefaults = false;
                }
                else
                {
                    var row = new Row(this, schema, hasKey, key, obj, schema.IsWoven ? schema.NewValues(hasKey, key) : null);
                    row.Bind(obj);
                    table.Insert(row);
                    writer.Added.Add(row);
                    skipDefaults = true;
                }
            }
            // The woven helper writes its backing fields through the now managed setters.
            schema.Helper?.CopyToRealm(obj, update, skipDefaults);
        }

        public void Remove(RealmObjectBase obj)
        {
            lock (Gate)
            {
                EnsureInWrite();
                var row = obj.Row;
                if (row == null)
                {
                    throw new ArgumentException("Object is not managed by Realm, so it cannot be removed.", nameof(obj));
                }
                if (row.Store != this)
                {
                    throw new RealmObjectManagedByAnotherRealmException("Cannot remove an object that is managed by another realm.");
                }
                if (row.IsRemoved)
                {
                    throw new RealmInvalidObjectException("Attempted to access detached row");
                }
                GetTable(row.Schema.Type).Delete(row);
                row.IsRemoved = true;
            }
        }

        public void RemoveAll(Type type)
        {
            lock (Gate)
            {
                EnsureInWrite();
                var table = GetTable(type);
                foreach (var row in table.Rows)
                {
                    row.IsRemoved = true;
                }
                table.Reset(Enumerable.Empty<Row>());
            }
        }

        void Clear()
        {
            lock (Gate)
            {
                if (writer != null)
                {
                    throw new RealmException("Cannot delete a Realm while a write transaction is open.");
                }
                foreach (var row in tables.Values.SelectMany(t => t.Rows))
                {
                    row.IsRemoved = true;
                }
                tables.Clear();
            }
        }

        /// <summary>
        /// The first callback comes at once with no changes, then one after each commit that changed the type.
        /// </summary>
        public Subscription Subscribe(Type type, Action<ChangeSet> callback)
        {
            var subscription = new Subscription(this, type, callback);
            lock (Gate)
            {
                subscriptions.Add(subscription);
            }
            subscription.Deliver(null);
            return subscription;
        }

        public void Unsubscribe(Subscription subscription)
        {
            lock (Gate)
            {
                subscriptions.Remove(subscription);
            }
        }
    }
}
