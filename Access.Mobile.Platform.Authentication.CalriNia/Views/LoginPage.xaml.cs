using Access.Mobile.Platform.Abstractions.Interfaces;
using Access.Mobile.Platform.Authentication.CalriNia.ViewModels;
using Xamarin.Forms.Xaml;

namespace Access.Mobile.Platform.Authentication.CalriNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : SignInPage
    {
        /// <summary>
        /// Sign-in page built from XAML; the base sets LoginPageViewModel as binding context and,
        /// while the page is shown, answers Android back presses with a PageCanNotGoBackMessage.
        /// </summary>
        public LoginPage(LoginPageViewModel viewModel, IMessagingService messagingService) : base(viewModel, messagingService)
        {
            InitializeComponent();
        }
    }
}
