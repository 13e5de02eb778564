/*
 * A messenger message whose only payload is one string value handed to the base class.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace selrorex.Messages
{
    public class NewMessageMessage : ValueChangedMessage<string>
    {
        public NewMessageMessage(string value) :
            base(value)
        {
        }
    }
}
