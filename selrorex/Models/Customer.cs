/*
 * Customer record with ID, name and an active flag, carrying no SQLite attributes.
 */
namespace selrorex.Models
{
    public class Customer
    {
        public string CustomerID { get; set; }
        public string CustomerName { get; set; }
        public bool IsActive { get; set; }
    }
}
