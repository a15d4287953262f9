/*
 * Identity checks: App calls AuthenticateAsync with a title, a reason and "Use PIN" as the cancel
 * title, and signs out unless the result is Authenticated.
 */
using System.Threading;
using System.Threading.Tasks;
using Access.Mobile.Platform.Abstractions.Models;

namespace Access.Mobile.Platform.Abstractions.Interfaces
{
    public interface ISecurityService
    {
        Task<bool> IsBiometryAvailableAsync();
        Task<SecurityAuthenticationResult> AuthenticateAsync(string title, string reason, string cancelTitle = null, CancellationToken cancellationToken = default);
        Task<SecurityAuthenticationResult> SetupAsync();
        Task<SecurityAuthenticationResult> ResetAsync();
    }
}
