/*
 * Pairs a string Name with an integer Value and carries no persistence attributes.
 */
namespace selrorex.Models
{
    public class ItemValue
    {
        public string Name { get; set; }
        public int Value { get; set; }
    }
}
