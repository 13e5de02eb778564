/*
 * Request body naming a user and one commission object to check.
 */
namespace selrorex.Models.Request
{
    public class CheckObjectRequest
    {
        public string UserID { get; set; }
        public string CommissionObjectID { get; set; }
    }
}
