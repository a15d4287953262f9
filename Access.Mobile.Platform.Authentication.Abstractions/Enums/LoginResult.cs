namespace Access.Mobile.Platform.Authentication.Abstractions.Enums
{
    public enum LoginResult
    {
        Successful,
        Canceled,
        InternetUnavailable,
        CriticalError,
        /// <summary>
        /// Signed in, but not as the last signed-in user.
        /// </summary>
        MismatchCredentials,
        NoRefreshToken
    }
}
