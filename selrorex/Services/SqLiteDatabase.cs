/*
 * Owns the app's SQLite connections: AppDatabase, a separate file holding UserLogin rows, and one
 * data connection chosen by Settings.Production. Init opens AppDatabase and may trigger a one-time
 * Clear. InitDB opens only the data connection for the current mode and creates its tables. Other
 * services reach that connection through Database. Clear rebuilds the data tables by dropping and
 * recreating them, and leaves AppDatabase untouched.
 */
using selrorex.Models;
using SQLite;
using System.Threading.Tasks;

namespace selrorex.Services
{
    public class SqLiteDatabase : ISqLiteDatabase
    {

        SQLiteAsyncConnection testDb;
        SQLiteAsyncConnection prodDb;

        public SQLiteAsyncConnection AppDatabase { get; set; }
        public SQLiteAsyncConnection Database
        {
            get
            {
                // The choice is made on every read, but only the connection for the mode active
                // during InitDB is opened; after Settings.Production changes, this returns null
                // until InitDB runs again.
                if (Settings.Production == EnumProd.Przodek)
                {
                    return testDb;
                }
                else
                {
                    return prodDb;
                }
            }
        }

        public SqLiteDatabase() 
        {
        }


        public async Task Init()
        {
            // The third argument stores DateTime values as ticks, as in the data connections.
            // CreateTableAsync keeps existing rows, so logins survive restarts and Clear.
            AppDatabase = new SQLiteAsyncConnection(Settings.AppDatabasePath, Settings.Flags, true);
            await AppDatabase.CreateTableAsync<UserLogin>();

            // Clear works on the data connection, so InitDB must already have opened it. The flag
            // is reset afterwards so the wipe happens only once.
            if (Settings.ClearDbDEBUG)
            {

                await Clear();
                Settings.ClearDbDEBUG = false;
            }

        }


        /// <summary>
        /// Creating tables on an existing file keeps its rows; only Clear empties them.
        /// </summary>
        public async Task InitDB()
        {
            if (Settings.Production == EnumProd.Przodek)
            {
                testDb = new SQLiteAsyncConnection(Settings.TestDatabasePath, Settings.Flags, true);
                await CreateTables(testDb);
                Serilog.Log.Information("Zainicjowana DB {TestDatabasePath}", Settings.TestDatabasePath);
            }
            else
            {
                prodDb = new SQLiteAsyncConnection(Settings.DatabasePath, Settings.Flags, true);
                await CreateTables(prodDb);

                Serilog.Log.Information("Zainicjowana DB {DatabasePath}", Settings.DatabasePath);
            }
        }

        /// <summary>
        /// Dropping and then recreating gives empty tables with the current schema, and only on the
        /// active mode's connection.
        /// </summary>
        public async Task Clear()
        {
            if (Settings.Production == EnumProd.Przodek)
            {
                await DropTables(testDb);
                await CreateTables(testDb);
            }
            else
            {
                await DropTables(prodDb);
                await CreateTables(prodDb);
            }
        }

        /// <summary>
        /// Every data model must be listed here and in DropTables, or it will be missing after a reset
        /// or left with stale data.
        /// </summary>
        async Task CreateTables(SQLiteAsyncConnection connection)
        {

            await connection.CreateTableAsync<Commission>();
            await connection.CreateTableAsync<CommissionObject>();
            await connection.CreateTableAsync<PhotoCollection>();
            await connection.CreateTableAsync<Customer>();
            await connection.CreateTableAsync<ObjectElement>();
            await connection.CreateTableAsync<QuestionModel>();
            await connection.CreateTableAsync<QuestionResult>();
            await connection.CreateTableAsync<SettingModel>();
            await connection.CreateTableAsync<Store>();
            await connection.CreateTableAsync<CommissionReason>();
            await connection.CreateTableAsync<CommissionRefusal>();
            await connection.CreateTableAsync<CommissionProduct>();
            await connection.CreateTableAsync<Message>();
        }

        /// <summary>
        /// Mirrors CreateTables type for type, so Clear leaves every data table freshly created.
        /// </summary>
        async Task DropTables(SQLiteAsyncConnection connection)
        {

            await connection.DropTableAsync<Commission>();
            await connection.DropTableAsync<CommissionObject>();
            await connection.DropTableAsync<PhotoCollection>();
            await connection.DropTableAsync<Customer>();
            await connection.DropTableAsync<ObjectElement>();
            await connection.DropTableAsync<QuestionModel>();
            await connection.DropTableAsync<QuestionResult>();
            await connection.DropTableAsync<SettingModel>();
            await connection.DropTableAsync<Store>();
            await connection.DropTableAsync<CommissionReason>();
            await connection.DropTableAsync<CommissionRefusal>();
            await connection.DropTableAsync<CommissionProduct>();
            await connection.DropTableAsync<Message>();


        }


    }
}
