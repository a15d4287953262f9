/*
 * Plain data carrier for a sign-in outcome: an error flag with its message and exception, or the
 * access token with its expiry, the refresh token and the email.
 */
using IdentityModel.OidcClient;
using System;
using System.Net.Http;
using System.Security.Claims;

namespace Access.Mobile.Platform.Authentication.CalriNia.Models
{
    public class AuthenticationResponse
    {
        public bool IsError { get; set; }
        public string Error { get; set; }
        public string AccessToken { get; set; }
        public DateTimeOffset AccessTokenExpiration { get; set; }
        public string RefreshToken { get; set; }
        public Exception Exception { get; set; }
        public string Email { get; set; }
    }
}
