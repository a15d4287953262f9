/*
 * Replaces the application's root page or manages a modal security page above it. The main page is
 * initialized before it becomes the root, so it is ready when shown. A security request reuses the
 * top modal security page if there is one, and otherwise pushes a new page without animation.
 */
namespace Access.Mobile.Platform.Implementations
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using Abstractions.Interfaces;
    using Pages;

    /// <summary>
    /// Service that handles navigation to and from other pages.
    /// </summary>
    public class NavigationService : INavigationService
    {
        /// <inheritdoc />
        public async Task NavigateToMainPage()
        {
            var mainPage = new MainPage();
            await mainPage.Init();

            Application.Current.MainPage = mainPage;
        }

        /// <inheritdoc />
        public void NavigateToPage(Page page)
        {
            Application.Current.MainPage = page;
        }

        /// <inheritdoc />
        public async Task<ISecurityControl> NavigateToSecurityPageAsync(string pinEntry)
        {
            // Reuse happens only when the topmost modal is a SecurityPage. A SecurityPage deeper
            // in the stack makes the cast yield null, so a new page is pushed.
            var lastSecurityPageVm =
                (Application.Current?.MainPage?.Navigation?.ModalStack?.OfType<SecurityPage>()
                     .Any() == true
                    ? (Application.Current?.MainPage?.Navigation?.ModalStack?.LastOrDefault() as
                          SecurityPage)
                      ?.SecurityPageViewModel
                    : null);

            if (lastSecurityPageVm != null)
            {
                // Refreshing the pin text keeps a second security page off the stack.
                lastSecurityPageVm.PinEntryText = pinEntry;

                return lastSecurityPageVm;
            }

            var securityPage = new SecurityPage(pinEntry);
            await Application.Current.MainPage.Navigation.PushModalAsync(securityPage, false);

            return securityPage.SecurityPageViewModel;
        }

        /// <inheritdoc />
        public async Task<bool> CloseSecurityPageAsync(bool animated = true)
        {
            // Any exception thrown by the pop is reported as false instead of being rethrown.
            try
            {
                await Application.Current.MainPage.Navigation.PopModalAsync(animated);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
