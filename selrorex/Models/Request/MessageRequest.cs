/*
 * Request body with a user ID and a last date kept as a string.
 */
namespace selrorex.Models.Request
{
    public class MessageRequest
    {
        public string UserID { get; set; }
        public string LastDate { get; set; }
    }
}
