/*
 * Generic async store where add, update and delete report success as bool, lookups take string
 * ids, and listing can force a refresh.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Pelrevio.MyPasswordApp.Services
{
    public interface IDataStore<T>
    {
        Task<bool> AddItemAsync(T item);
        Task<bool> UpdateItemAsync(T item);
        Task<bool> DeleteItemAsync(string id);
        Task<T> GetItemAsync(string id);
        Task<IEnumerable<T>> GetItemsAsync(bool forceRefresh = false);
    }
}
