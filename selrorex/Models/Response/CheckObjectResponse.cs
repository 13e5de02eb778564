/*
 * Response carrying a status string for one commission object.
 */
namespace selrorex.Models.Response
{
    public class CheckObjectResponse
    {
        public string CommissionObjectID { get; set; }
        public string Status { get; set; }
    }
}
