/*
 * SQLite row for one stock item of a commission, keyed by ItemID, with its quantity.
 */
using SQLite;

namespace selrorex.Models
{
    public class Store
    {
        [PrimaryKey]
        public int ItemID { get; set; }
        public int CommissionID { get; set; }
        public string ItemName { get; set; }
        public int QTY { get; set; }
    }
}
