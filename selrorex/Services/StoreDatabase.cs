/*
 * Reads and replaces the Store table on whichever data connection ISqLiteDatabase exposes at call
 * time.
 */
using selrorex.Models;
using SQLite;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace selrorex.Services
{
    public class StoreDatabase : IStoreDatabase
    {
        ISqLiteDatabase _sql;
        public SQLiteAsyncConnection db => _sql.Database;

        public StoreDatabase(ISqLiteDatabase sqLiteDatabase)
        {
            _sql = sqLiteDatabase;
        }

        public async Task<List<Store>> GetItemsAsync()
        {
            return await db.Table<Store>().ToListAsync();
        }

        public async Task<bool> AddItemsAsync(List<Store> items)
        {
            // The whole table is replaced: existing stores are deleted, then the list is inserted
            // in one transaction, and errors propagate to the caller.
            await DeleteAll();

            await db.InsertAllAsync(items, true);

            return true;
        }


        public async Task<bool> DeleteAll()
        {
            await db.DeleteAllAsync<Store>();
            return true;
        }
    }

}
