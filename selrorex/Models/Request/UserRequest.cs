/*
 * Request body carrying only a user ID.
 */
namespace selrorex.Models.Request
{
    public class UserRequest
    {
        public string UserID { get; set; }
    }
}
