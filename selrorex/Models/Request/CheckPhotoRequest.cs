/*
 * Request body naming a user and one photo ID to check.
 */
namespace selrorex.Models.Request
{
    public class CheckPhotoRequest
    {
        public string UserID { get; set; }
        public string ID { get; set; }
    }
}
