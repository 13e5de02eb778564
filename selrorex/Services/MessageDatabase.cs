/*
 * Holds messages in the shared SQLite store, keyed by MessageID, with Status saved as the name of
 * a MessageStatus member. Reads sort newest first by CREDATE and leave out rows flagged
 * AresCommand, except GetAllItemsAsync, which returns every row. Writes insert or update each
 * message depending on whether its id already exists.
 */
using selrorex.Models;
using SQLite;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using System.Linq;
using Xamarin.Essentials;

namespace selrorex.Services
{
    public class MessageDatabase : IMessageDatabase
    {
        ISqLiteDatabase _sql;
        public SQLiteAsyncConnection db => _sql.Database;

        public MessageDatabase(ISqLiteDatabase sqLiteDatabase)
        {
            _sql = sqLiteDatabase;
        }
        public async Task<DateTime> GetLastDateAsync()
        {
            var item = await db.Table<Message>().OrderByDescending(o=> o.CREDATE).FirstOrDefaultAsync();
            // Fallback used when the table is empty; otherwise the newest CREDATE is returned.
            var result = DateTime.Parse("2020-01-01");
            if(item != null)
                result = item.CREDATE;
            return result;
        }
        public async Task<List<Message>> GetUnreadItemsAsync()
        {
            // Because | binds tighter than &&, this reads as "not AresCommand, and status Sent or
            // ToSend".
            return await db.Table<Message>().Where(s => s.AresCommand == false && s.Status.Equals(nameof(MessageStatus.Sent)) | s.Status.Equals(nameof(MessageStatus.ToSend)))
                .OrderByDescending(o => o.CREDATE).ToListAsync();
        }
        public async Task<List<Message>> GetItemsAsync()
        {
            // Works like the query above but also admits Read and Done; any other status is
            // excluded.
            return await db.Table<Message>().Where(s => s.AresCommand == false && (s.Status.Equals(nameof(MessageStatus.Sent)) | s.Status.Equals(nameof(MessageStatus.ToSend)) | s.Status.Equals(nameof(MessageStatus.Read)) | s.Status.Equals(nameof(MessageStatus.Done))))
                .OrderByDescending(o => o.CREDATE).ToListAsync();
        }

        public async Task<List<Message>> GetAllItemsAsync()
        {
            return await db.Table<Message>().OrderByDescending(o => o.CREDATE).ToListAsync();
        }
        public async Task<bool> AddItemsAsync(List<Message> items)
        {
            foreach(var item in items)
            {
                // One lookup per message decides between insert and update, so re-adding an
                // existing MessageID overwrites that row instead of adding a new one.
                if (await GetItemAsync(item.MessageID) == null)
                {
                    await db.InsertAsync(item);
                }
                else
                {
                    await db.UpdateAsync(item);
                }
            }

            return true;
        }
        public async Task<bool> AddItemAsync(Message item)
        {
            if (await GetItemAsync(item.MessageID) == null)
            {
                await db.InsertAsync(item);
            }
            else
            {
                await db.UpdateAsync(item);
            }
            return true;
        }
        public async Task<bool> DeleteAll()
        {
            await db.DeleteAllAsync<Message>();
            return true;
        }

        public async Task<Message> GetItemAsync(string MessageID)
        {
            return await db.Table<Message>().Where(s => s.MessageID == MessageID).FirstOrDefaultAsync();
        }
    }
}
