using System.Threading.Tasks;

namespace Access.Mobile.Platform.Abstractions.Interfaces
{
    public interface INavigationService
    {
        /// <summary>
        /// Prepares the main page and shows it.
        /// </summary>
        Task NavigateToMainPage();
        /// <summary>
        /// Shows the PIN page with the given prompt, or reuses the one on top.
        /// </summary>
        Task<ISecurityControl> NavigateToSecurityPageAsync(string pinEntry);
        /// <summary>
        /// False when there was nothing to close.
        /// </summary>
        Task<bool> CloseSecurityPageAsync(bool animated = true);
    }
}
