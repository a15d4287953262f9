namespace Access.Mobile.Platform.Abstractions.Models
{
    /// <summary>
    /// Success keeps the number of the fingerprint plugin's success status, which is cast to this
    /// enum; Authenticated is the PIN page's name for the same value.
    /// </summary>
    public enum SecurityAuthenticationResultStatus
    {
        Unknown = 0,
        Success = 1,
        Authenticated = Success,
        Failed,
        Cancelled,
        Error,
        UnknownError,
        AuthenticationFailed,
        AuthenticationFailure,
        NotCurrentUser
    }
}
