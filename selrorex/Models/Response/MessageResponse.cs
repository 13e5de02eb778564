/*
 * Response carrying a status string for one user's message ID.
 */
namespace selrorex.Models.Response
{
    public class MessageResponse
    {
        public string UserID { get; set; }
        public string MessageID { get; set; }
        public string Status { get; set; }
    }
}
