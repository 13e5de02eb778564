/*
 * A messenger message whose only payload is one string value handed to the base class.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace selrorex.Messages
{
    public class ClearedDatabaseMessage:ValueChangedMessage<string>
    {
        public ClearedDatabaseMessage(string value) : base(value)
        {
        }
    }
}
