/*
 * Stores and reads customers over the shared SQLite connection. It offers a bulk insert and a wipe
 * for refreshing the whole list, a single insert, a lookup by CustomerID and a full listing.
 */
using SQLite;
using selrorex.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;

namespace selrorex.Services
{
    public class CustomerDatabase : ICustomerDatabase
    {
        private ISqLiteDatabase _sql;
        public SQLiteAsyncConnection db => _sql.Database;
        public CustomerDatabase(ISqLiteDatabase database)
        {
            _sql = database;
        }
        public async Task<bool> AddItemsAsync(List<Customer> cc)
        {
            await db.InsertAllAsync(cc);
            // True only means the insert completed; an exception from sqlite-net reaches the
            // caller.
            return true;
        }

        public async Task<bool> DeleteAll()
        {
            await db.DeleteAllAsync<Customer>();
            return true;
        }

        public async Task<int> AddItemAsync(Customer c)
        {
            return await db.InsertAsync(c);
        }

        public async Task<Customer> GetItemAsync(string id)
        {
            // Returns null when no customer has that id.
            return await db.Table<Customer>().Where(c => c.CustomerID == id).FirstOrDefaultAsync();
        }

        public async Task<List<Customer>> GetItemsAsync()
        {
            return await db.Table<Customer>().ToListAsync();
        }
    }
}
