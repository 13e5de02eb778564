/*
 * Keeps the elements recorded on commission objects, and the commission's product catalogue, in
 * the shared SQLite store. The bulk inserts log exceptions and swallow them, while the saves
 * upsert by ID and report affected-row counts. GetUniqueElementName combines the two tables in
 * memory to list the catalogue elements not yet present on a given object.
 */
using System;
using System.Collections.Generic;
using SQLite;
using System.Threading.Tasks;
using selrorex.Models;
using System.Linq;
using Serilog;

namespace selrorex.Services
{
    public class ElementDatabase : IElementDatabase
    {
        ISqLiteDatabase _sql;
        public SQLiteAsyncConnection db => _sql.Database;
        public ElementDatabase(ISqLiteDatabase sqLiteDatabase)
        {
            _sql = sqLiteDatabase;
        }

        public async Task<List<ObjectElement>> GetItemsAsync()
        {
            return await db.Table<ObjectElement>().ToListAsync();
        }

        public async Task<List<ObjectElement>> GetItemsAsync(string ObjectId)
        {
            return await db.Table<ObjectElement>().Where(o => o.CommissionObjectID == ObjectId).ToListAsync();
        }

        public async Task<List<ObjectElement>> GetMountedAsync()
        {
            return await db.Table<ObjectElement>().Where(o => o.IsMounted == true).ToListAsync();
        }

        public async Task<bool> AddItemsAsync(List<ObjectElement> items)
        {
            try
            {
                // A failure is logged and swallowed, and the method still returns true, so callers
                // cannot tell whether rows were written.
                await db.InsertAllAsync(items);
            }
            catch(Exception e)
            {
                Log.Error(e, "ObjectElement.InsertAll");
            }
            return true;
        }

        public async Task<bool> AddProductsAsync(List<CommissionProduct> items)
        {
            try
            {
                await db.InsertAllAsync(items);
            }
            catch (Exception e)
            {
                Log.Error(e, "CommissionProduct.InsertAll");
            }
            return true;
        }

        public async Task<bool> DeleteAll()
        {
            await db.DeleteAllAsync<ObjectElement>();
            // After the table is emptied it is dropped and recreated, so its schema is rebuilt
            // from the current ObjectElement mapping.
            await db.DropTableAsync<ObjectElement>();
            await db.CreateTableAsync<ObjectElement>();
            return true;
        }
        public async Task<bool> DeleteAllProducts()
        {
            await db.DeleteAllAsync<CommissionProduct>();
            return true;
        }
        public async Task<bool> DeleteItem(ObjectElement element)
        {
            // Deletes by the primary key taken from element.ID; returns true only when at least
            // one row was removed.
            if(await db.DeleteAsync<ObjectElement>(element.ID) > 0)
                return true;
            return false;

        }
        public async Task<int> SaveAsync(ObjectElement element)
        {
            var el = await db.Table<ObjectElement>().Where(e => e.ID == element.ID).FirstOrDefaultAsync();
            if(el == null)
                return await db.InsertAsync(element);
            return await db.UpdateAsync(element);
        }

        public async Task SaveAsync(List<ObjectElement> elements)
        {
            foreach(var element in elements)
            {
                // Insert and update both report 1 for one row, so any other count is logged as a
                // warning and the loop moves on to the next element.
                if(await SaveAsync(element) != 1)
                    Log.Warning("ElementDB.{Source} problem z zapisem ID={bjectElementID}", nameof(SaveAsync), element.CommissionObjectElementID);
            }
        }

        public async Task<List<Elements>> GetUniqueElementName(string ObjectId, string CommissionId)
        {
            var q = "SELECT  ElementName, ElementID FROM CommissionProduct WHERE CommissionID = ?";

            var allElements = await db.QueryAsync<Elements>(q, CommissionId);

            q = "SELECT  ElementName, ElementID FROM ObjectElement WHERE CommissionId = ? AND CommissionObjectID = ? ORDER BY ElementName";

            var currentElements = new List<Elements>();
            try
            {
                // A failing query is logged and leaves currentElements empty, so the full
                // catalogue is returned.
                currentElements = await db.QueryAsync<Elements>(q, CommissionId, ObjectId);
            }
            catch(Exception e)
            {
                Log.Error(e, $"GetUniqueElementName");
            }
            
            if(currentElements != null && currentElements.Count > 0)
            {
                foreach (var item in currentElements)
                {
                    // Find takes the first catalogue entry with the same name, so each current
                    // element removes only one entry: a catalogue of A, B, B with current element
                    // B returns A, B.
                    var res = allElements.Find(e => e.ElementName == item.ElementName);
                    if (res != null)
                        allElements.Remove(res);
                }
            }
            
            return allElements;
        }
    }
}
