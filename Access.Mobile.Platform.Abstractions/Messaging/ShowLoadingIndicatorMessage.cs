/*
 * Carries one title string, set at construction and read-only afterwards.
 */
namespace Access.Mobile.Platform.Abstractions.Messaging
{
    public class ShowLoadingIndicatorMessage
    {
        public ShowLoadingIndicatorMessage(string title)
        {
            Title = title;
        }

        public string Title { get; }
    }
}
