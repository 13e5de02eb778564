/*
 * Creates the CommissionObjectItem table through a lazily built instance that opens its own
 * connection from Settings.
 */
using selrorex.Models;
using SQLite;

namespace selrorex.Services
{ 
    class CommissionObjectItemDatabase : IDataCommissionObjectItem
    {
        static SQLiteAsyncConnection Database;

        public static readonly AsyncLazy<CommissionObjectItemDatabase> Instance = new AsyncLazy<CommissionObjectItemDatabase>(async () =>
        {
            // Constructing first sets the static Database used on the next line; without it that
            // call would reach a null connection.
            var instance = new CommissionObjectItemDatabase();
            await Database.CreateTableAsync<CommissionObjectItem>();
            return instance;
        });

        public CommissionObjectItemDatabase()
        {
            Database = new SQLiteAsyncConnection(Settings.DatabasePath, Settings.Flags);
        }
    }
}
