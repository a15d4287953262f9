using System.Threading.Tasks;
using Access.Mobile.Platform.Authentication.Abstractions.Enums;

namespace Access.Mobile.Platform.Authentication.Abstractions.Interfaces
{
    public interface IAuthenticationService
    {
        /// <summary>
        /// Interactive sign-in in the browser.
        /// </summary>
        Task<LoginResult> AuthenticateAsync();
        /// <summary>
        /// Interactive sign-in that must be made by the last signed-in user.
        /// </summary>
        Task<LoginResult> VerifyAuthenticationAsync();
        Task<LoginResult> AuthenticateWithRefreshTokenAsync();
        Task<bool> LogoutAsync();
        /// <summary>
        /// Null when no valid token can be had.
        /// </summary>
        Task<string> GetAccessTokenAsync();
        void NavigateToLoginPage();
    }
}
