/*
 * Message states; MessageDisplay.MailIcon treats Read and Done as opened.
 */
namespace selrorex.Models
{
    public enum MessageStatus
    {
        ToSend,
        Sent,
        Read,
        Done
    }
}
