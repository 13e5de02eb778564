/*
 * Request body carrying a user ID and a method name string.
 */
namespace selrorex.Models.Request
{
    public class CheckConnectionRequest
    {
        public string UserID { get; set; }
        public string Method { get; set; }
    }
}
