/*
 * Display shape of a store item with the same fields as Store plus LP; it has no primary key
 * attribute.
 */
using SQLite;

namespace selrorex.Models
{
    public class StoreDisplay
    {

        public int LP { get; set; }
        public int CommissionID { get; set; }
        public int ItemID { get; set; }
        public string ItemName { get; set; }
        public int QTY { get; set; }

    }
}
