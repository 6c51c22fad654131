/*
 * An exception type with the three standard constructors, each passing its message and inner
 * exception to the base.
 */
namespace Welveza
{
    public class TopDownException : Exception
    {
        public TopDownException() { }

        public TopDownException(string message) : base(message) { }

        public TopDownException(string message, Exception innerException) : base(message, innerException) { }
    }
}
