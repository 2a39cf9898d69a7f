// Stand-in for the Realm .NET library (not served by any registry), written from the app's callers:
// the live query of Realm.All<T>(), its change notifications and the string helper of Realm's LINQ.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Realms
{
    public interface IRealmCollection<out T> : IReadOnlyList<T>
    {
    }

    /// <summary>
    /// What changed in a collection; the first callback after subscribing gets null instead.
    /// </summary>
    public class ChangeSet
    {
        internal ChangeSet()
        {
        }
    }

    public delegate void NotificationCallbackDelegate<in T>(IRealmCollection<T> sender, ChangeSet changes, Exception error);

    /// <summary>
    /// The live view of one type's stored objects. Every enumeration, and every LINQ query built on it,
    /// reads the objects stored at that moment into a list of its own, so the store may change while a
    /// caller walks the results.
    /// </summary>
    internal sealed class RealmResults<T> : IQueryable<T>, IRealmCollection<T> where T : RealmObject
    {
        readonly EnumerableQuery<T> query;

        public RealmResults(Store store)
        {
            Store = store;
            query = new EnumerableQuery<T>(new LiveObjects(store));
        }

        internal Store Store { get; }

        public Type ElementType => typeof(T);

        public Expression Expression => ((IQueryable)query).Expression;

        public IQueryProvider Provider => query;

        public int Count => Store.Snapshot<T>().Count;

        public T this[int index] => Store.Snapshot<T>()[index];

        public IEnumerator<T> GetEnumerator() => Store.Snapshot<T>().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        sealed class LiveObjects : IEnumerable<T>
        {
            readonly Store store;

            public LiveObjects(Store store)
            {
                this.store = store;
            }

            public IEnumerator<T> GetEnumerator() => store.Snapshot<T>().GetEnumerator();

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }
    }

    public static class CollectionExtensions
    {
        /// <summary>
        /// Calls back once with null changes, then after each commit that changed the query's type, on the
        /// subscribing thread's SynchronizationContext. Disposing the token stops the callbacks.
        /// </summary>
        public static IDisposable SubscribeForNotifications<T>(this IQueryable<T> results, NotificationCallbackDelegate<T> callback) where T : RealmObject
        {
            if (callback == null)
            {
                throw new ArgumentNullException(nameof(callback));
            }
            if (!(results is RealmResults<T> realmResults))
            {
                throw new ArgumentException("SubscribeForNotifications needs the query of Realm.All<T>().", nameof(results));
            }
            return realmResults.Store.Subscribe(typeof(T), changes => callback(realmResults, changes, null));
        }
    }

    public static class StringExtensions
    {
        public static bool Contains(this string str, string value, StringComparison comparisonType)
        {
            if (str == null)
            {
                throw new ArgumentNullException(nameof(str));
            }
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
            return str.IndexOf(value, comparisonType) >= 0;
        }
    }
}
