/*
 * Refusal text keyed by RefusalID and indexed by CommissionID, with a boolean AddComment flag
 * stored alongside.
 */
using SQLite;

namespace selrorex.Models
{
    public class CommissionRefusal
    {
        [PrimaryKey]
        public string RefusalID { get; set; }
        [Indexed]
        public string CommissionID { get; set; }
        public string Refusal { get; set; }
        public bool AddComment { get; set; }
    }
}
