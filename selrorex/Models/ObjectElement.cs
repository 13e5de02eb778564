using System;
using SQLite;

namespace selrorex.Models
{
    /// <summary>
    /// Element of a site; ID is assigned by SQLite, so new elements are saved with ID 0.
    /// </summary>
    public class ObjectElement
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public int CommissionObjectElementID { get; set; }
        [Indexed]
        public string CommissionId { get; set; }
        [Indexed]
        public string CommissionObjectID { get; set; }
        public int ElementID { get; set; }
        public string ElementName { get; set; }
        public int QTY { get; set; }
        public int QtyMounted { get; set; }
        public bool IsMounted { get; set; }
        public bool NewElement { get; set; }
        public string ReasonID { get; set; }
        public DateTime MountedDate { get; set; }
    }
}
