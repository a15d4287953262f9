using System.Threading.Tasks;
using Access.Mobile.Platform.Abstractions.Models;

namespace Access.Mobile.Platform.Abstractions.Interfaces
{
    /// <summary>
    /// The PIN page's flows; each task completes when the user finishes or cancels that flow.
    /// </summary>
    public interface ISecurityControl
    {
        Task<SecurityAuthenticationResult> AuthenticateAsync();
        Task<SecurityAuthenticationResult> SetupAsync();
        Task<SecurityAuthenticationResult> ResetAsync();
    }
}
