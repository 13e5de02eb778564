/*
 * Asynchronous store of UserLogin records: listing, adding and updating, plus SaveAsync, which
 * returns an int rather than a bool.
 */
using selrorex.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace selrorex.Services
{
    public interface IUserLoginDataBase
    {
        Task<int> SaveAsync(UserLogin user);
        Task<bool> AddItemAsync(UserLogin item);
        Task<List<UserLogin>> GetUsersAsync();
        Task<bool> UpdateItemAsync(UserLogin item);
    }
}
