/*
 * Request body carrying one photo's ID, its object, file name and Img string.
 */
namespace selrorex.Models.Request
{
    public class PhotoRequest
    {
        public string ID { get; set; }
        public string CommissionObjectID { get; set; }
        public string FileName { get; set; }
        public string Img { get; set; }
    }
}
