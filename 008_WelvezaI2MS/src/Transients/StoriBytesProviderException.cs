/*
 * Exception raised when a STORI byte source is empty, lacks usable data, or cannot produce a
 * scan's bytes.
 */
namespace Welveza.I2MS.Transients;

[Serializable]
public class StoriBytesProviderException : Exception
{
    public StoriBytesProviderException(string message) : base(message)
    {
    }

    public StoriBytesProviderException(string message, Exception inner) : base(message, inner)
    {
    }
}
