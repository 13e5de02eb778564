/*
 * Asynchronous key-value store of SettingModel rows addressed by KeyCode. Values go in and out as
 * object, and GetValue takes a default value.
 */
using selrorex.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace selrorex.Services
{
    public interface ISettingDatabase
    {
        Task<List<SettingModel>> GetItemsAsync();
        Task<SettingModel> GetItemAsync(string KeyCode);
        Task SetValue(string KeyCode, object setValue);
        Task<object> GetValue(string KeyCode, object DefaultValue);
        Task<bool> AddItemsAsync(List<SettingModel> items);
        Task<bool> DeleteAll();
    }
}
