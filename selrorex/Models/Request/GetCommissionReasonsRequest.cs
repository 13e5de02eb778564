/*
 * Request body asking for the reasons set for one commission.
 */
namespace selrorex.Models.Request
{
    public class GetCommissionReasonsRequest
    {
        public string UserID { get; set; }
        public string CommissionID { get; set; }
    }
}
