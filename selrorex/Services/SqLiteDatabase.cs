using selrorex.Models;
using SQLite;
using System.Threading.Tasks;

namespace selrorex.Services
{
    /// <summary>
    /// Holds the app database for saved logins and one data database, test or production, chosen by
    /// Settings.Production.
    /// </summary>
    public class SqLiteDatabase : ISqLiteDatabase
    {

        SQLiteAsyncConnection testDb;
        SQLiteAsyncConnection prodDb;

        public SQLiteAsyncConnection AppDatabase { get; set; }
        /// <summary>
        /// Only the connection matching Settings.Production when InitDB ran is opened; switching
        /// Production afterwards yields an unopened null connection until InitDB runs again.
        /// </summary>
        public SQLiteAsyncConnection Database
        {
            get
            {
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


        /// <summary>
        /// Creates the login table in the app database, which Clear never drops, so logins survive
        /// data resets.
        /// </summary>
        public async Task Init()
        {
            AppDatabase = new SQLiteAsyncConnection(Settings.AppDatabasePath, Settings.Flags, true);
            await AppDatabase.CreateTableAsync<UserLogin>();

            // Clear uses the data connection, so InitDB must have run before Init when this flag
            // is set.
            if (Settings.ClearDbDEBUG)
            {

                await Clear();
                Settings.ClearDbDEBUG = false;
            }

        }


        public async Task InitDB()
        {
            if (Settings.Production == EnumProd.Przodek)
            {
                testDb = new SQLiteAsyncConnection(Settings.TestDatabasePath, Settings.Flags, true);
                await initDb(testDb);
                Serilog.Log.Information("Zainicjowana DB {TestDatabasePath}", Settings.TestDatabasePath);
            }
            else
            {
                prodDb = new SQLiteAsyncConnection(Settings.DatabasePath, Settings.Flags, true);
                await initDb(prodDb);

                Serilog.Log.Information("Zainicjowana DB {DatabasePath}", Settings.DatabasePath);
            }
        }

        /// <summary>
        /// Drops and recreates every data table, losing all jobs, sites, questionnaires, settings
        /// and messages.
        /// </summary>
        public async Task Clear()
        {
            if (Settings.Production == EnumProd.Przodek)
            {
                await clearDb(testDb);
                await initDb(testDb);
            }
            else
            {
                await clearDb(prodDb);
                await initDb(prodDb);
            }
        }

        /// <summary>
        /// Every data model must be listed here and in clearDb, or it will be missing after a reset
        /// or left with stale data.
        /// </summary>
        async Task initDb(SQLiteAsyncConnection _db)
        {

            await _db.CreateTableAsync<Commission>();
            await _db.CreateTableAsync<CommissionObject>();
            await _db.CreateTableAsync<PhotoCollection>();
            await _db.CreateTableAsync<Customer>();
            await _db.CreateTableAsync<ObjectElement>();
            await _db.CreateTableAsync<QuestionModel>();
            await _db.CreateTableAsync<QuestionResult>();
            await _db.CreateTableAsync<SettingModel>();
            await _db.CreateTableAsync<Store>();
            await _db.CreateTableAsync<CommissionReason>();
            await _db.CreateTableAsync<CommissionRefusal>();
            await _db.CreateTableAsync<CommissionProduct>();
            await _db.CreateTableAsync<Message>();
        }

        async Task clearDb(SQLiteAsyncConnection _db)
        {

            await _db.DropTableAsync<Commission>();
            await _db.DropTableAsync<CommissionObject>();
            await _db.DropTableAsync<PhotoCollection>();
            await _db.DropTableAsync<Customer>();
            await _db.DropTableAsync<ObjectElement>();
            await _db.DropTableAsync<QuestionModel>();
            await _db.DropTableAsync<QuestionResult>();
            await _db.DropTableAsync<SettingModel>();
            await _db.DropTableAsync<Store>();
            await _db.DropTableAsync<CommissionReason>();
            await _db.DropTableAsync<CommissionRefusal>();
            await _db.DropTableAsync<CommissionProduct>();
            await _db.DropTableAsync<Message>();


        }


    }
}
