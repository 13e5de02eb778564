/*
 * SQLite row for one photo tied to a commission object, keyed by a string ID; Done starts false
 * and Status starts null.
 */
using SQLite;

namespace selrorex.Models
{
    public class PhotoCollection
    {
        [PrimaryKey]
        public string ID { get; set; }
        public string CommissionObjectID { get; set; }
        public string FullPath { get; set; }
        public string FullPathOri { get; set; }
        public string FileName { get; set; }
        public bool Done { get; set; } = false;
        public string Status { get; set; } = null;
        public string Img { get; set; }
    }
}
