/*
 * Immutable message carrying one status text, fixed at construction.
 */
namespace Welveza.Messaging;

public class StatusMessage
{
    public StatusMessage(string message)
    {
        Message = message;
    }

    public string Message { get; }
}
