/*
 * Asynchronous store of commissions, listed per customer id or fetched by id, and of their reasons
 * and refusals, which are listed per commission id. Each of the three sets has its own bulk add
 * and delete-all, and commissions also have a single add.
 */
using selrorex.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace selrorex.Services
{
    public interface IDataCommission
    {
        Task<int> AddItemAsync(Commission item);
        Task<int> AddItemsAsync(List<Commission> commissions);
        Task<bool> DeleteAll();
        Task<Commission> GetItemAsync(string id);
        Task<List<Commission>> GetItemsAsync(string CustomerId);
        Task<Commission> GetItemByIdAsync(string CommissionID);
        Task<bool> DeleteAllReasons();
        Task<bool> DeleteAllRefusals();
        Task<bool> AddReasonsAsync(List<CommissionReason> items);
        Task<bool> AddRefusalsAsync(List<CommissionRefusal> items);
        Task<List<CommissionReason>> GetReasons(string CommissionID);
        Task<List<CommissionRefusal>> GetRefusals(string CommissionID);
    }
}
