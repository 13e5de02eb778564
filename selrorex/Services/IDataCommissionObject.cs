/*
 * Asynchronous store of commission objects and their photos. GetCities, GetObjects and
 * GetAddresses narrow a commission down step by step: city, then object, then address list.
 * GetItemByAddress takes all of those choices plus street with number and a code, and returns one
 * object. Photos are listed per object or all at once, added and deleted singly, or cleared.
 */
using selrorex.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace selrorex.Services
{
    public interface IDataCommissionObject
    {
        Task<CommissionObject> GetItemAsync(string id);
        Task<List<CommissionObject>> GetItemsAsync();
        Task<List<CommissionObjectWithName>> GetItemsWithNameAsync();
        Task<List<CommissionObject>> GetItemsDoneAsync();
        Task<List<Cities>> GetCities(string CommissionId);
        Task<List<Objects>> GetObjects(string CommissionId, string City);
        Task<List<Addresses>> GetAddresses(string CommissionId, string City, string Object);
        Task<CommissionObject> GetItemByAddress(string CommissionId, string City, string Object, string StreetWithNo, string Code);
        Task<bool> AddItemsAsync(List<CommissionObject> items);
        Task<bool> DeleteAll();
        Task<int> SaveObjectAsync(CommissionObject obj);
        Task<List<PhotoCollection>> GetPhotosDone(string ObjectID);
        Task<List<PhotoCollection>> GetAllPhotos();
        Task<int> AddPhoto(PhotoCollection photo);
        Task<int> DeletePhoto(PhotoCollection photo);
        Task<bool> DeleteAllPhotos();
    }
}
