/*
 * Empty; sign-in pages send it when a back press arrives.
 */
namespace Access.Mobile.Platform.Abstractions.Messaging
{
    public class PageCanNotGoBackMessage
    {
    }
}
