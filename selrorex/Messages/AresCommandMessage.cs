/*
 * Wraps a Message model instance as the value of a messenger message, passed unchanged to the base
 * class.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using selrorex.Models;

namespace selrorex.Messages
{
    public class AresCommandMessage : ValueChangedMessage<Message>
    {
        public AresCommandMessage(Message value) :
            base(value)
        {
        }
    }
}
