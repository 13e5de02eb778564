/*
 * Manages UserLogin rows in the separate AppDatabase connection. It offers upsert by UserID, a
 * list with the newest login first, replace and delete, and it does not depend on
 * Settings.Production.
 */
using selrorex.Models;
using SQLite;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace selrorex.Services
{
    public class UserLoginDataBase : IUserLoginDataBase
    {
        private SQLiteAsyncConnection _database;

        public UserLoginDataBase(ISqLiteDatabase sqLiteDatabase)
        {
            // The connection is captured once, so ISqLiteDatabase.Init must have opened
            // AppDatabase before this class is constructed; otherwise the field stays null.
            _database = sqLiteDatabase.AppDatabase;
        }

        /// <summary>
        /// Upsert keyed on UserID; returns the affected row count.
        /// </summary>
        public async Task<int> SaveAsync(UserLogin user)
        {
            if (await _database.Table<UserLogin>().Where(e => e.UserID == user.UserID).FirstOrDefaultAsync() == null)
            {
                return await _database.InsertAsync(user);

            }

            return await _database.UpdateAsync(user);

        }


        [Obsolete]
        public async Task<bool> AddItemAsync(UserLogin item)
        {
            await _database.CreateTableAsync<UserLogin>();
            await _database.InsertOrReplaceAsync(item);

            _database.Table<UserLogin>().Where(p => p.UserID == item.UserID).ToListAsync();

            return true;
        }


        public async Task<List<UserLogin>> GetUsersAsync()
        {
            return await _database.Table<UserLogin>().OrderByDescending(o => o.LastLogin).ToListAsync();
        }

        public async Task<bool> UpdateItemAsync(UserLogin item)
        {
            try
            {
                // Any exception during the write is turned into a false result instead of
                // propagating.
                await _database.InsertOrReplaceAsync(item);
                await GetUsersAsync();
            }
            catch (Exception)
            {
                return false;
            }


            return true;
        }

        public async Task<bool> DeleteUserAsync(UserLogin user)
        {
            await _database.DeleteAsync(user);
            return true;
        }

    }
}
