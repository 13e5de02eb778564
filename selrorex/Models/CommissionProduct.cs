/*
 * Stores one row per ElementID, linking an element name to an indexed CommissionID.
 */
using SQLite;

namespace selrorex.Models
{
    public class CommissionProduct
    {
        [PrimaryKey]
        public int  ElementID { get; set; }
        [Indexed]
        public string CommissionID { get; set; }
        public string ElementName { get; set; }
    }
}
