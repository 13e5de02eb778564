/*
 * Asynchronous store of Message records: listing, lookup by MessageID, single and bulk adds,
 * clearing, and GetLastDateAsync, which returns one DateTime.
 */
using selrorex.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace selrorex.Services
{
    public interface IMessageDatabase
    {
        Task<DateTime> GetLastDateAsync();
        Task<List<Message>> GetItemsAsync();
        Task<bool> AddItemsAsync(List<Message> items);
        Task<bool> AddItemAsync(Message item);
        Task<bool> DeleteAll();
        Task<Message> GetItemAsync(string MessageID);
    }
}
