/*
 * Asynchronous store of Customer records: bulk and single inserts, lookup by string id, full
 * listing and clearing everything.
 */
using selrorex.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace selrorex.Services
{
    public interface ICustomerDatabase
    {
        Task<bool> AddItemsAsync(List<Customer> cc);
        Task<bool> DeleteAll();
        Task<int> AddItemAsync(Customer c);
        Task<Customer> GetItemAsync(string id);
        Task<List<Customer>> GetItemsAsync();
    }
}
