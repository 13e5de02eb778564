/*
 * Plain data classes for a local SQLite store and for query or report rows. Commission and
 * CommissionObject map to tables through sqlite-net attributes and are linked by the string
 * CommissionId. CommissionObjectItem attaches file paths to a CommissionObject through
 * CommissionObjectId. CommissionObjectWithName pairs CommissionObject fields with the parent
 * CommissionName, and CommissionObjectItemDTO flattens commission, object and item fields into one
 * row.
 */
using SQLite;
using System;

namespace selrorex.Models
{
    /// <summary>
    /// Mirrors the tables created in CreateTables; keys are strings as received.
    /// </summary>
    public class Commission
    {
        /// <summary>
        /// String primary key, so a second row with the same CommissionId cannot be inserted;
        /// callers must update instead.
        /// </summary>
        [PrimaryKey]
        public string CommissionId { get; set; }
        public string CommissionName { get; set; }
        /// <summary>
        /// Indexed so that lookups of commissions by customer avoid a full table scan.
        /// </summary>
        [Indexed]
        public string CustomerId { get; set; }
        public int Status { get; set; }
    }

    public class CommissionObject
    {
        [PrimaryKey]
        public string CommissionObjectID { get; set; }
        /// <summary>
        /// Indexed link to Commission.CommissionId; one commission can own many objects.
        /// </summary>
        [Indexed]
        public string CommissionId { get; set; }
        public string Object { get; set; }
        public string City { get; set; }
        public string StreetWithNo { get; set; }
        public string ZipCode { get; set; }
        public string Code { get; set; }
        public string Executor { get; set; }
        public int Status { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// The connections in SqLiteDatabase are opened with storeDateTimeAsTicks set to true, so
        /// this value is stored as ticks.
        /// </summary>
        public DateTime OccurredDate { get; set; }
        public string Event { get; set; }
        public string EventType { get; set; }
        public string EventComment { get; set; }
        public int IsMountedStatus { get; set; }
        public int RefusalStatus { get; set; }
        public string Remarks { get; set; }
        public string RefusalID { get; set; }
        public string RefusalRemarks { get; set; }

        /// <summary>
        /// sqlite-net stores these bool flags as integer columns holding 0 or 1.
        /// </summary>
        public bool MountedDone { get; set; }
        public bool QuestionDone { get; set; }
        public bool IsDone { get; set; }
    }

    public class Cities
    {
        public string City { get; set; }
    }
    public class Objects
    {
        public string Object { get; set; }
    }

    public class Addresses
    {
        public string StreetWithNo { get; set; }
        public string Code { get; set; }
        /// <summary>
        /// Example: "Main St 5" with code "A1" gives "Main St 5 (A1)".
        /// </summary>
        public string AddressCode => this.StreetWithNo + " (" + this.Code + ")";
    }

    public class CommissionObjectWithName
    {
        public string CommissionObjectID { get; set; }
        public string CommissionId { get; set; }
        public string Object { get; set; }
        public string City { get; set; }
        public string StreetWithNo { get; set; }
        public bool IsDone { get; set; }
        public string CommissionName { get; set; }
        public string Executor { get; set; }
    }




    /// <summary>
    /// Id is assigned by SQLite on insert.
    /// </summary>
    public class CommissionObjectItem
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Indexed link to CommissionObject.CommissionObjectID, so the items for one object can be
        /// fetched without a full scan.
        /// </summary>
        [Indexed]
        public string CommissionObjectId { get; set; }

        public string FilePath { get; set; }

        public int? P_Id { get; set; }

        public DateTime OccurredDate { get; set; }
    }


    /// <summary>
    /// Flat report row; here CommissionId and CustomerId are int, unlike the string keys stored
    /// locally.
    /// </summary>
    [Serializable]
    public class CommissionObjectItemDTO
    {
        public int CommissionId { get; set; }
        public string CommissionName { get; set; }
        public int CustomerId { get; set; }
        public int CommissionStatus { get; set; }
        public string CommissionObjectId { get; set; }
        public string Object { get; set; }
        public string City { get; set; }
        public string Event { get; set; }
        public string EventType { get; set; }
        public string StreetWithNo { get; set; }
        public string ZipCode { get; set; }
        public string Code { get; set; }
        public string Executor { get; set; }
        public int CommissionObjectStatus { get; set; }
        /// <summary>
        /// An int, matching the auto-increment CommissionObjectItem.Id, while CommissionObjectId
        /// above stays a string.
        /// </summary>
        public int CommissionObjectItemId { get; set; }
        public string FilePath { get; set; }
        public DateTime OccurredDate { get; set; }
        public string CustomerName { get; set; }
    }



} 
