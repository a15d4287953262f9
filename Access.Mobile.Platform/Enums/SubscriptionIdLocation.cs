/*
 * Tells whether a subscription id is carried in the URL path or in the query string.
 */
namespace Access.Mobile.Platform.Enums
{
    public enum SubscriptionIdLocation
    {
        Path,
        QueryString
    }
}
