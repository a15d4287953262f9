/*
 * A data-less signal that IMessagingService delivers to subscribers of its type.
 */
namespace Access.Mobile.Platform.Abstractions.Messaging
{
    public class SignUserOutMessage
    {
    }
}
