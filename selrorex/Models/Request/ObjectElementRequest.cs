/*
 * Request body carrying one element's state as ObjectElementDisplay holds it: quantities, mounted
 * flag and date, reason ID and new-element flag. The element ID is a string here, not an int.
 */
using System;

namespace selrorex.Models.Request
{
    public class ObjectElementRequest
    {
        public string CommissionObjectID { get; set; }
        public string CommissionId { get; set; }
        public string CommissionObjectElementID { get; set; }
        public int QTY { get; set; }
        public int QtyMounted { get; set; }
        public bool IsMounted { get; set; }
        public int ElementID { get; set; }
        public DateTime MountedDate { get; set; }
        public string ReasonID { get; set; }
        public bool NewElement { get; set; }
    }
}
