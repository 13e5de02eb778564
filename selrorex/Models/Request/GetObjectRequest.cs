/*
 * Request body naming a user and the commission object to fetch.
 */
namespace selrorex.Models.Request
{
    public class GetObjectRequest
    {
        public string UserID { get; set; }
        public string CommissionObjectID { get; set; }
    }
}
