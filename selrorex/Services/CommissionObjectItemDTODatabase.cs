/*
 * Creates the CommissionObjectItemDTO table on the first use of Instance, opening a connection
 * from the Settings path and flags.
 */
using selrorex.Models;
using SQLite;

namespace selrorex.Services
{
    class CommissionObjectItemDTODatabase : IDataCommissionObjectItemDTO
    {
        static SQLiteAsyncConnection Database;

        public static readonly AsyncLazy<CommissionObjectItemDTODatabase> Instance = new AsyncLazy<CommissionObjectItemDTODatabase>(async () =>
        {
            // The constructor must run first because it assigns the static Database that
            // CreateTableAsync needs; each new instance replaces that connection.
            var instance = new CommissionObjectItemDTODatabase();
            await Database.CreateTableAsync<CommissionObjectItemDTO>();
            return instance;
        });

        public CommissionObjectItemDTODatabase()
        {
            Database = new SQLiteAsyncConnection(Settings.DatabasePath, Settings.Flags);
        }
    }
}
