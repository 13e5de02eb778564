/*
 * Request body naming a user and a commission for a product lookup.
 */
namespace selrorex.Models.Request
{
    public class GetProductsRequest
    {
        public string UserID { get; set; }
        public string CommissionID { get; set; }
    }
}
