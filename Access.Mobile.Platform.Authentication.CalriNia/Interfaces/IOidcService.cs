/*
 * Declares the identity-provider calls AuthenticationService relies on, each returning an
 * AuthenticationResponse that carries tokens or error details.
 */
using System.Threading.Tasks;
using Access.Mobile.Platform.Authentication.CalriNia.Models;

namespace Access.Mobile.Platform.Authentication.CalriNia.Interfaces
{
    public interface IOidcService
    {
        Task<AuthenticationResponse> LoginAsync(string lastLoggedInUserEmail);

        Task<AuthenticationResponse> RequestRefreshTokenAsync(string refreshToken);

        Task<AuthenticationResponse> RevokeRefreshTokenAsync(string refreshToken);
    }
}
