/*
 * Empty; App.OnResume sends it through the messaging service on resume.
 */
namespace Access.Mobile.Platform.Abstractions.Messaging
{
    public class ResumeApplicationMessage
    {
    }
}
