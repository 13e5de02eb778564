/*
 * Row for a message keyed by MessageID. It carries recipient, sender, subject, body and status
 * text, an optional CommissionObjectID link, two boolean flags, and creation and update stamps
 * with their user names.
 */
using System;
using SQLite;

namespace selrorex.Models
{
    public class Message
    {
        [PrimaryKey]
        public string MessageID { get; set; }
        public string Recipient { get; set; }
        public string Sender { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string Status { get; set; }
        public string CommissionObjectID { get; set; }
        public bool ToDownload { get; set; }
        public bool AresCommand { get; set; }
        public DateTime CREDATE { get; set; }
        public string CREUSER { get; set; }
        public DateTime UPDDATE { get; set; }
        public string UPDUSER { get; set; }
    }
}
