/*
 * Request body naming a user and the customer to fetch.
 */
namespace selrorex.Models.Request
{
    public class GetCustomerRequest
    {
        public string UserID { get; set; }
        public string CustomerID { get; set; }

    }
}
