/*
 * Response carrying a status string for one photo ID.
 */
namespace selrorex.Models.Response
{
    public class CheckPhotoResponse
    {
        public string ID { get; set; }
        public string Status { get; set; }
    }
}
