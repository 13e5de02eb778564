/*
 * Asynchronous store of Store records with bulk add, full listing and clearing.
 */
using selrorex.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace selrorex.Services
{
    public interface IStoreDatabase
    {
        Task<List<Store>> GetItemsAsync();
        Task<bool> AddItemsAsync(List<Store> items);
        Task<bool> DeleteAll();
    }
}
