/*
 * Request body reporting an event on a commission object: its time, name, type and comment,
 * integer mount and refusal status codes, a refusal ID and free-text remarks.
 */
using System;

namespace selrorex.Models.Request
{
    public class CommissionObjectRequest
    {
        public string CommissionObjectID { get; set; }
        public string CommissionId { get; set; }
        public string Description { get; set; }
        public DateTime OccurredDate { get; set; }
        public string Event { get; set; }
        public string EventType { get; set; }
        public string EventComment { get; set; }
        public int IsMountedStatus { get; set; }
        public int  RefusalStatus {get;set;}
        public string Remarks { get; set; }
        public string RefusalRemarks { get; set; }
        public string RefusalID { get; set; }
    }
}
