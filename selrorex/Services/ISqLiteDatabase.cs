/*
 * Exposes two SQLite async connections, a settable AppDatabase and a read-only Database, plus
 * Init, InitDB and Clear.
 */
using SQLite;
using System.Threading.Tasks;

namespace selrorex.Services
{
    public interface ISqLiteDatabase
    {
        SQLiteAsyncConnection AppDatabase { get; set; }
        SQLiteAsyncConnection Database { get; }
        Task Init();
        Task InitDB();
        Task Clear();
    }
}
