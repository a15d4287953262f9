using System;

namespace Access.Mobile.Platform.Abstractions.Interfaces
{
    /// <summary>
    /// Messages are told apart by their type.
    /// </summary>
    public interface IMessagingService
    {
        void Send<TMessage>(TMessage message) where TMessage : class;
        void Subscribe<TMessage>(object subscriber, Action<object, TMessage> callback) where TMessage : class;
        void Unsubscribe<TMessage>(object subscriber) where TMessage : class;
    }
}
