/*
 * Keeps typed key/value settings as SettingModel rows, where SettingValue is text and Type says
 * how to read it back. SetValue records the type from the value's runtime type only when a key is
 * first written. GetValue converts the stored text according to that Type and falls back to the
 * caller's default. AddItemsAsync upserts rows one at a time by KeyCode rather than wiping the
 * table.
 */
using selrorex.Models;
using SQLite;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace selrorex.Services
{
    public class SettingDatabase : ISettingDatabase
    {
        #region SQL
        ISqLiteDatabase _sql;
        /// <summary>
        /// The null-conditional gives null when no ISqLiteDatabase was supplied; otherwise the
        /// connection is fetched anew on each access.
        /// </summary>
        public SQLiteAsyncConnection db => _sql?.Database;


        public SettingDatabase(ISqLiteDatabase sqLiteDatabase)
        {
            _sql = sqLiteDatabase;
        }
        #endregion
        public async Task<List<SettingModel>> GetItemsAsync()
        {
            return await db.Table<SettingModel>().ToListAsync();
        }

        public async Task<SettingModel> GetItemAsync(string KeyCode)
        {
            return await db.Table<SettingModel>().Where(s => s.KeyCode == KeyCode).FirstOrDefaultAsync();
        }

        public async Task SetValue(string KeyCode, Object setValue)
        {

            var item = await db.Table<SettingModel>().Where(s => s.KeyCode == KeyCode).FirstOrDefaultAsync();

            if (item == null)
            {

                // A new key with a null value writes nothing, since there is no type to record.
                if(setValue != null)
                {
                    item = new SettingModel() { KeyCode = KeyCode };

                    // Only int, string, bool, float and DateTime are accepted; any other type,
                    // such as double or long, is logged and the setting is not stored.
                    switch (setValue.GetType().ToString())
                    {
                        case "System.Int32":
                            item.Type = "Integer";
                            break;
                        case "System.String":
                            item.Type = "String";
                            break;
                        case "System.Boolean":
                            item.Type = "Boolean";
                            break;
                        case "System.Single":
                            item.Type = "Single";
                            break;
                        case "System.DateTime":
                            item.Type = "DateTime";
                            break;
                        default:
                            Serilog.Log.Warning("[SettingsDB] nieznany typ ustawinia {SetValueType}", setValue.GetType());
                            return;
                    }

                    item.SettingValue = setValue.ToString();

                    await db.InsertAsync(item);
                }
            }
            else
            {
                // An existing row keeps its original Type and only its text changes, with null
                // clearing it; GetValue later reads the text using that original Type.
                item.SettingValue = setValue?.ToString();
                await db.UpdateAsync(item);
            }
        }


        public async Task<object> GetValue(string KeyCode, object DefaultValue)
        {
            var setting = await db.Table<SettingModel>().Where(s => s.KeyCode == KeyCode).FirstOrDefaultAsync();

            if (setting != null)

                switch (setting.Type.ToUpper())
                {
                    case "STRING":

                        return setting.SettingValue;

                    case "INT":
                    case "INTEGER":
                        // Null text converts to 0 here (false, 0 or DateTime.MinValue in the cases
                        // below); text that does not parse makes Convert throw, and that exception
                        // is not caught.
                        return Convert.ToInt32(setting.SettingValue);

                    case "BIT":
                    case "BOOL":
                    case "BOOLEAN":
                        return Convert.ToBoolean(setting.SettingValue);

                    case "SINGLE":
                        return Convert.ToSingle(setting.SettingValue);

                    case "DATETIME":
                        return Convert.ToDateTime(setting.SettingValue);

                    // An unrecognised Type returns DefaultValue, the same as a missing key.
                    default:
                        return DefaultValue;

                }

            return DefaultValue;

        }

        /// <summary>
        /// Upserts each item by KeyCode, leaving settings that are not in the list untouched; the
        /// method always returns true.
        /// </summary>
        public async Task<bool> AddItemsAsync(List<SettingModel> items)
        {
            foreach (var item in items)
            {
                if (await GetItemAsync(item.KeyCode) == null)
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


        public async Task<bool> DeleteAll()
        {
            await db.DeleteAllAsync<SettingModel>();
            return true;
        }
    }




}
