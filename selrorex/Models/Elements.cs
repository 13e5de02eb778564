namespace selrorex.Models
{
    /// <summary>
    /// Row of ElementDatabase.GetUniqueElementName.
    /// </summary>
    public class Elements
    {
        public string ElementName { get; set; }
        public int ElementID { get; set; }
    }
}
