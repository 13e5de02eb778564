/*
 * Asynchronous store of ObjectElement rows, listed in full or per object id, and saved singly or
 * as a list. Commission products only have a bulk add and a clear. GetUniqueElementName returns
 * Elements rows per object and commission.
 */
using selrorex.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace selrorex.Services
{
    public interface IElementDatabase
    {
        Task<List<ObjectElement>> GetItemsAsync();
        Task<List<ObjectElement>> GetItemsAsync(string ObjectId);
        Task<bool> AddItemsAsync(List<ObjectElement> items);
        Task<bool> AddProductsAsync(List<CommissionProduct> items);
        Task<bool> DeleteAll();
        Task<bool> DeleteAllProducts();
        Task<bool> DeleteItem(ObjectElement element);
        Task<int> SaveAsync(ObjectElement element);
        Task SaveAsync(List<ObjectElement> elements);
        Task<List<Elements>> GetUniqueElementName(string ObjectId, string CommissionId);
    }
}
