/*
 * A type-keyed publish/subscribe contract: a recipient registers a handler per notification type,
 * optionally under an identCode, and Send delivers to the matching handlers; Unregister removes
 * one recipient's handlers for one type.
 */
using System;

namespace Ralbevel.Mvvm
{
    /// <summary>
    /// Delivers notifications to the recipients registered for their type.
    /// </summary>
    public interface IMessenger
    {
        void Register<TNotification>(object recipient, Action<TNotification> action);
        void Register<TNotification>(object recipient, string identCode, Action<TNotification> action);
        void Unregister<TNotification>(object recipient);
        void Unregister<TNotification>(object recipient, string identCode);
        void Send<TNotification>(TNotification notification);
        void Send<TNotification>(TNotification notification, string identCode);
    }
}
