using Access.Mobile.Platform.Abstractions.Interfaces;
using Access.Mobile.Platform.Abstractions.Messaging;
using Access.Mobile.Platform.Authentication.CalriNia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Access.Mobile.Platform.Authentication.CalriNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginRegionPage : ContentPage
    {
        private readonly IMessagingService _messagingService;

        public LoginRegionPage(LoginRegionPageViewModel viewModel, IMessagingService messagingService)
        {
            InitializeComponent();

            _messagingService = messagingService;
            BindingContext = viewModel;
        }

        /// <summary>
        /// There is nothing to go back to from sign-in, so a back press sends the app to the
        /// background.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            _messagingService.Subscribe<AndroidBackButtonPressedMessage>(this, (sender, data) =>
            {
                _messagingService.Send(new PageCanNotGoBackMessage());
            });
        }

        protected override void OnDisappearing()
        {
            _messagingService.Unsubscribe<AndroidBackButtonPressedMessage>(this);

            base.OnDisappearing();
        }
    }
}
