/*
 * SQLite row for a query about a commission object, keyed by ObjectQueryId, with indexed
 * commission and object IDs; Done starts false.
 */
using System;
using SQLite;

namespace selrorex.Models
{
    public class Query
    {
        public Query()
        {
        }

        [PrimaryKey]
        public string ObjectQueryId { get; set; }

        [Indexed]
        public string CommissionId { get; set; }

        [Indexed]
        public string CommissionObjectID { get; set; }
        public string QueryText { get; set; }
        public string Answer { get; set; }
        public Boolean Done { get; set; } = false;




    }
}
