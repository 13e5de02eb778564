/*
 * Reads and writes commissions and their reason and refusal rows through the shared SQLite
 * connection that the injected ISqLiteDatabase exposes. Each method is a single awaited query or
 * bulk call. Lookups return null or an empty list when nothing matches. The bulk delete and insert
 * helpers report true once the call finishes and let any database exception reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SQLite;
using selrorex.Models;
using System.Linq;
using Serilog;
using Xamarin.Essentials;

namespace selrorex.Services
{
    public class CommissionDatabase : IDataCommission
    {
        ISqLiteDatabase _sql;
        /// <summary>
        /// Read through _sql on every access, so all services built on the same ISqLiteDatabase
        /// work against one connection.
        /// </summary>
        public SQLiteAsyncConnection db => _sql.Database;

        public CommissionDatabase(ISqLiteDatabase database)
        {
            _sql = database;
        }

        public async Task<int> AddItemAsync(Commission item)
        {
            // Returns the count of inserted rows that sqlite-net reports, which is 1 for a single
            // object.
            return await db.InsertAsync(item);
        }

        public async Task<int> AddItemsAsync(List<Commission> commissions)
        {
            return await db.InsertAllAsync(commissions);
        }

        public async Task<bool> DeleteAll()
        {
            await db.DeleteAllAsync<Commission>();
            // The true result carries no information; a failure shows up only as an exception.
            return true;
        }

        public async Task<Commission> GetItemAsync(string id)
        {
            // Returns the first row whose CommissionId equals id, or null when there is none;
            // GetItemByIdAsync runs the same query.
            return await db.Table<Commission>().Where(c => c.CommissionId == id).FirstOrDefaultAsync();
        }

        public async Task<List<Commission>> GetItemsAsync(string CustomerId)
        {
            return await db.Table<Commission>().Where(c => c.CustomerId == CustomerId).ToListAsync();
        }

        public async Task<Commission> GetItemByIdAsync(string CommissionID)
        {
            return await db.Table<Commission>().Where(c => c.CommissionId == CommissionID).FirstOrDefaultAsync();
        }

        public async Task<bool> DeleteAllReasons()
        {
            await db.DeleteAllAsync<CommissionReason>();
            return true;
        }

        public async Task<bool> DeleteAllRefusals()
        {
            await db.DeleteAllAsync<CommissionRefusal>();
            return true;
        }

        public async Task<bool> AddReasonsAsync(List<CommissionReason> items)
        {
            await db.InsertAllAsync(items);
            return true;
        }

        public async Task<bool> AddRefusalsAsync(List<CommissionRefusal> items)
        {
            await db.InsertAllAsync(items);
            return true;
        }

        public async Task<List<CommissionReason>> GetReasons(string CommissionID)
        {
            // Matches on the reason's CommissionID column; an unknown id gives an empty list, not
            // null.
            return await db.Table<CommissionReason>().Where(r => r.CommissionID == CommissionID).ToListAsync();
        }

        public async Task<CommissionReason> GetReason(string ReasonID)
        {
            return await db.Table<CommissionReason>().Where(r => r.ReasonID == ReasonID).FirstOrDefaultAsync();
        }

        public async Task<List<CommissionRefusal>> GetRefusals(string CommissionID)
        {
            return await db.Table<CommissionRefusal>().Where(r => r.CommissionID == CommissionID).ToListAsync();
        }
    }
}
