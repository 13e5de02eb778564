/*
 * Reason text keyed by ReasonID and tagged with the CommissionID it belongs to.
 */
using SQLite;

namespace selrorex.Models
{
    public class CommissionReason
    {
        public string CommissionID { get; set; }
        [PrimaryKey]
        public string ReasonID { get; set; }
        public string Reason { get; set; }
    }
}
