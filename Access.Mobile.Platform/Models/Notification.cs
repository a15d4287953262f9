namespace Access.Mobile.Platform.Models
{
    /// <summary>
    /// A push message as the web app receives it.
    /// </summary>
    public class Notification
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string SubscriptionId { get; set; }
        public string CustomData { get; set; }
    }
}
