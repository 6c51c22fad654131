/*
 * Routes messages to handlers by the exact static type they are registered and sent with. Register
 * appends a handler to a per-type list in a shared dictionary. Send copies that list under the
 * same lock, then calls each handler in registration order outside it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Welveza.Messaging;

public class Messenger : IMessenger
{
    private readonly ConcurrentDictionary<Type, List<IFancyAction>> _recipients;

    public Messenger()
    {
        _recipients = new ConcurrentDictionary<Type, List<IFancyAction>>();
    }

    /// <summary>
    /// Each call adds another handler, so registering the same action twice makes it run twice per
    /// send.
    /// </summary>
    public void Register<TMessage>(object recipient, Action<TMessage> action)
    {
        var messageType = typeof(TMessage);

        var fancyAction = new FancyAction<TMessage>(action);

        // The list is mutated in place on update, under the same lock that Send takes before
        // copying it.
        lock (_recipients)
        {
            _recipients.AddOrUpdate(messageType,
                new List<IFancyAction> { fancyAction },
                (key, oldValue) =>
                          {
                              oldValue.Add( fancyAction );
                              return oldValue;
                          }
                );
        }
    }

    public bool HasRecipientsForMessage<T>()
    {
        // True as soon as any handler has been registered for exactly type T.
        return _recipients.ContainsKey(typeof(T));
    }

    public void Send<TMessage>(TMessage message)
        where TMessage : class
    {
        // Lookup uses the compile-time TMessage, so a derived message sent as its base type
        // reaches only the base-type handlers.
        var messageType = typeof(TMessage);

        List<IFancyAction> localRecipients = null;

        lock (_recipients)
        {
            if ( _recipients.ContainsKey( messageType ) )
            {
                var recipients = _recipients[messageType];
                var recipientCount = recipients.Count();
                localRecipients = recipients.Take( recipientCount ).ToList();
            }
        }

        // Handlers run on the copy outside the lock, so one registered during this send is not
        // called until the next send.
        if ( localRecipients != null )
        {
            foreach ( var fancyAction in localRecipients )
            {
			    fancyAction?.ExecuteWithObject( message );
            }
        }
    }

    private interface IFancyAction
    {
        void ExecuteWithObject(object parameter); 
    }

    private class FancyAction<T> : IFancyAction
    {
        private readonly Action<T> _action;

        public FancyAction(Action<T> action)
        {
            _action = action;
        }

        public void ExecuteWithObject(object parameter)
        {
            _action((T)parameter);
        }

    }
}
