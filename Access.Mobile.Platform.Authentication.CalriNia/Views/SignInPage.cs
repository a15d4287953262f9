using Access.Mobile.Platform.Abstractions.Interfaces;
using Access.Mobile.Platform.Abstractions.Messaging;
using Xamarin.Forms;

namespace Access.Mobile.Platform.Authentication.CalriNia.Views
{
    /// <summary>
    /// What the two sign-in pages share: their view model as binding context, and a back press
    /// that sends the app to the background, as there is nothing to go back to from sign-in.
    /// </summary>
    public class SignInPage : ContentPage
    {
        private readonly IMessagingService _messagingService;

        protected SignInPage(object viewModel, IMessagingService messagingService)
        {
            _messagingService = messagingService;
            BindingContext = viewModel;
        }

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
