using System;
using Access.Mobile.Platform.Abstractions.Interfaces;
using Xamarin.Forms;

namespace Access.Mobile.Platform.Implementations
{
    /// <summary>
    /// Messages go through Xamarin.Forms MessagingCenter, named by their type. The callback is
    /// handed on as it is, so a subscriber that owns it is held weakly.
    /// </summary>
    public class MessagingService : IMessagingService
    {
        public void Send<TMessage>(TMessage message) where TMessage : class
        {
            MessagingCenter.Send<object, TMessage>(this, typeof(TMessage).FullName, message);
        }

        public void Subscribe<TMessage>(object subscriber, Action<object, TMessage> callback) where TMessage : class
        {
            MessagingCenter.Subscribe(subscriber, typeof(TMessage).FullName, callback);
        }

        public void Unsubscribe<TMessage>(object subscriber) where TMessage : class
        {
            MessagingCenter.Unsubscribe<object, TMessage>(subscriber, typeof(TMessage).FullName);
        }
    }
}
