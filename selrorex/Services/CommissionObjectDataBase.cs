/*
 * Serves commission objects, the photos attached to them and lookup lists drawn from them, all
 * over the shared SQLite connection. Typed Table queries handle plain filters, while raw SQL with
 * ? parameters handles the joined listing and the distinct city, object and address lists. These
 * lists narrow step by step: GetCities filters by commission, GetObjects adds the city,
 * GetAddresses adds an optional object, and GetItemByAddress then fetches one object from the
 * chosen values. The save helpers insert when no row with the same id exists and update it
 * otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using selrorex.Models;
using Serilog;
using SQLite;
using Xamarin.Essentials;

namespace selrorex.Services
{
    public class CommissionObjectDataBase : IDataCommissionObject
    {
        ISqLiteDatabase _sql;
        public SQLiteAsyncConnection db => _sql.Database;
        public CommissionObjectDataBase(ISqLiteDatabase database)
        {
            _sql = database;
        }

        public async Task<CommissionObject> GetItemAsync(string id)
        {
            return await db.Table<CommissionObject>().Where(o => o.CommissionObjectID == id).FirstOrDefaultAsync();
        }

        public async Task<List<CommissionObject>> GetItemsAsync()
        {
            return await db.Table<CommissionObject>().ToListAsync();
        }

        public async Task<List<CommissionObjectWithName>> GetItemsWithNameAsync()
        {
            // The LEFT JOIN keeps objects whose CommissionId has no matching commission, leaving
            // CommissionName null for them; rows are sorted by City and mapped onto
            // CommissionObjectWithName by column name.
            var query = "SELECT O.CommissionObjectID, O.CommissionId, O.Object, O.City, O.StreetWithNo, O.IsDone, C.CommissionName " +
                "FROM CommissionObject O " +
                "LEFT JOIN Commission C ON O.CommissionId = C.CommissionId " +
                "ORDER BY O.City";
            return await db.QueryAsync<CommissionObjectWithName>(query);
        }

        public async Task<List<CommissionObject>> GetItemsToDoAsync()
        {
            // Filters on the Status code, not on the IsDone flag that the lookup queries below
            // use; the two columns are read independently here.
            return await db.Table<CommissionObject>().Where(o => o.Status == 2 || o.Status == 3).ToListAsync();
        }

        public async Task<List<CommissionObject>> GetItemsDoneAsync()
        {
            return await db.Table<CommissionObject>().Where(o => o.Status == 4).ToListAsync();
        }

        public async Task<List<Cities>> GetCities(string CommissionId)
        {
            // DISTINCT collapses objects that share a city into one entry, and IsDone = 0 leaves
            // out cities whose objects are all done.
            var query = "SELECT DISTINCT City FROM CommissionObject WHERE CommissionId = ? AND IsDone = 0 ORDER BY City";
            return await db.QueryAsync<Cities>(query, CommissionId);
        }

        public async Task<List<Objects>> GetObjects(string CommissionId, string City)
        {
            var query = "SELECT DISTINCT Object FROM CommissionObject WHERE CommissionId = ? AND City = ? AND IsDone = 0 ORDER BY Object";
            return await db.QueryAsync<Objects>(query, CommissionId, City);
        }

        public async Task<List<Addresses>> GetAddresses(string CommissionId, string City, string Object)
        {
            // A null or empty Object drops the object filter, so addresses from every object in
            // the city are listed.
            if(string.IsNullOrEmpty(Object))
            {
                var query = "SELECT DISTINCT StreetWithNo, Code FROM CommissionObject WHERE CommissionId = ? AND City = ? AND IsDone = 0 ORDER BY StreetWithNo";
                return await db.QueryAsync<Addresses>(query, CommissionId, City);
            }
            else
            {
                var query = "SELECT DISTINCT StreetWithNo, Code FROM CommissionObject WHERE CommissionId = ? AND City = ? AND Object = ? AND IsDone = 0 ORDER BY StreetWithNo";
                return await db.QueryAsync<Addresses>(query, CommissionId, City, Object);
            }
        }

        public async Task<CommissionObject> GetItemByAddress(string CommissionId, string City, string Object, string StreetWithNo, string Code)
        {
            // There is no IsDone filter here, and every argument must match exactly; a null Object
            // compares as SQL NULL, which matches no row, so the method returns null.
            var query = "SELECT * FROM CommissionObject WHERE CommissionId = ? AND City = ? AND Object = ? AND StreetWithNo = ? AND Code = ?";
            return (await db.QueryAsync<CommissionObject>(query, CommissionId, City, Object, StreetWithNo, Code)).FirstOrDefault();
        }

        public async Task<bool> AddItemsAsync(List<CommissionObject> items)
        {
            await db.InsertAllAsync(items);
            return true;
        }
        public async Task<bool> DeleteAll()
        {
            await db.DeleteAllAsync<CommissionObject>();
            return true;
        }

        public async Task<int> SaveObjectAsync(CommissionObject obj)
        {
            // Upsert keyed on CommissionObjectID: returns sqlite-net's affected-row count from
            // either the insert or the update.
            var o = await db.Table<CommissionObject>().Where(x => x.CommissionObjectID == obj.CommissionObjectID).FirstOrDefaultAsync();
            if(o == null)
                return await db.InsertAsync(obj);

            return await db.UpdateAsync(obj);
        }
        public async Task<List<PhotoCollection>> GetPhotos(string ObjectID)
        {
            return await db.Table<PhotoCollection>().Where(o => o.CommissionObjectID == ObjectID).ToListAsync();
        }
        public async Task<List<PhotoCollection>> GetPhotosDone(string ObjectID)
        {
            return await db.Table<PhotoCollection>().Where(o => o.CommissionObjectID == ObjectID && o.Done == true).ToListAsync();
        }
        public async Task<List<PhotoCollection>> GetAllPhotos()
        {
            return await db.Table<PhotoCollection>().ToListAsync();
        }
        public async Task<bool> AddPhotos(List<PhotoCollection> items)
        {
            await db.InsertAllAsync(items);
            return true;
        }
        public async Task<int> AddPhoto(PhotoCollection photo)
        {
            // Same upsert pattern, keyed on the photo's ID.
            var p = await db.Table<PhotoCollection>().Where(x => x.ID == photo.ID).FirstOrDefaultAsync();
            if(p == null)
                return await db.InsertAsync(photo);
            return await db.UpdateAsync(photo);
        }

        public async Task<int> DeletePhoto(PhotoCollection photo)
        {
            // Stays 0 when the delete throws, so callers see the same result as when no row
            // matched.
            int res = 0;
            try
            {
                 // DeleteAsync removes the row using the object's primary key.
                 res = await db.DeleteAsync(photo);
            }
            catch (Exception e)
            {
                Log.Error(e, "DeletePhoto");
            }
            return res;
        }

        public async Task<bool> DeleteAllPhotos()
        {
            await db.DeleteAllAsync<PhotoCollection>();
            return true;
        }
    }
}
