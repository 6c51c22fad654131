/*
 * Internal serializable exception for spectrum-creation failures, with the three usual
 * constructors: none, message, and message with inner exception.
 */
using System;

namespace Welveza.I2MS.SpectrumCreation
{
    [Serializable]
    class SpectrumCreationException : Exception
    {
        public SpectrumCreationException() : base() { }

        public SpectrumCreationException(string message) : base(message) { }

        public SpectrumCreationException(string message, Exception innerException) : base(message, innerException) { }
    }
}
