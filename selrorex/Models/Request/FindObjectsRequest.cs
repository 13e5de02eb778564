/*
 * Request body pairing a user ID with search text for objects.
 */
namespace selrorex.Models.Request
{
    public class FindObjectsRequest
    {
        public string UserID { get; set; }
        public string Text { get; set; }
    }
}
