/*
 * Request body sending a file of a given type and name as the Img string, with a problem text.
 */
namespace selrorex.Models.Request
{
    public class SendFileRequest
    {
        public string UserID { get; set; }
        public string FileType { get; set; }
        public string FileName { get; set; }
        public string Img { get; set; }
        public string Problem { get; set; }
    }
}
