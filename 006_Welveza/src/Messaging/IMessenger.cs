namespace Welveza.Messaging
{
    /// <summary>
    /// Passes messages to the recipients registered for their type.
    /// </summary>
    public interface IMessenger
    {
        bool HasRecipientsForMessage<T>();

        void Send<TMessage>(TMessage message) where TMessage : class;
    }
}
