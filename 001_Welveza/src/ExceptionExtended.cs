using TopDownProteomics;
using Welveza.Proteomics;
using Welveza.Tools;
using TopDownProteomics.ProForma;
using System;
namespace Welveza
{
    /// <summary>
    /// Unknown residue exception
    /// </summary>
    public class UnknownResidException : TopDownException
    {
        /// <summary>
        /// A new Exception for unknown residues
        /// </summary>
        /// <param name="message"></param>
        public UnknownResidException(string message) : base(message)
        {

        }


    }
    /// <summary>
    /// Exception for when a sequence could not be read.
    /// </summary>
    /// <remarks>
    /// </remarks>
    public class InvalidSequenceException : TopDownException
    {
        /// <summary>
        /// Creates the exception with the default message.
        /// </summary>
        public InvalidSequenceException() { }

        /// <summary>
        /// Creates the exception with the given message.
        /// </summary>
        public InvalidSequenceException(string message) : base(message) { }

        /// <summary>
        /// Keeps the underlying parse error as the inner exception.
        /// </summary>
        public InvalidSequenceException(string message, Exception innerException) : base(message, innerException) { }


    }

    /// <summary>
    /// Exception for when a sequence feature could not be read.
    /// </summary>
    /// <remarks>
    /// </remarks>
    public class InvalidFeatureException : TopDownException
    {
        /// <summary>
        /// Creates the exception with the default message.
        /// </summary>
        public InvalidFeatureException() { }

        /// <summary>
        /// Creates the exception with the given message.
        /// </summary>
        public InvalidFeatureException(string message) : base(message) {}

        /// <summary>
        /// Keeps the underlying parse error as the inner exception.
        /// </summary>
        public InvalidFeatureException(string message, Exception innerException) : base(message, innerException) { }


    }

    /// <summary>
    /// Exception that occurs when an isoform is invalid.
    /// </summary>
    public class InvalidIsoformException : TopDownException
    {
        /// <summary>
        /// No message is passed to the base type; the rejected isoform is kept instead so a handler
        /// can inspect it.
        /// </summary>
        public InvalidIsoformException(IProteinIsoform isoform)
        {
            Isoform = isoform;
        }

        /// <summary>
        /// Set only by the constructor.
        /// </summary>
        public IProteinIsoform Isoform { get; private set; }
    }

    /// <summary>
    /// Exception thrown when the reader was unable to parse the instrument file name.
    /// </summary>
    public class InvalidInstrumentFileNameException : TopDownException
    {
        /// <summary>
        /// The message should describe which name could not be parsed.
        /// </summary>
        public InvalidInstrumentFileNameException(string message) : base(message)
        {

        }
    }

    /// <summary>
    /// Exception thrown when a ProForma term cannot be converted into a proteoform.
    /// </summary>
    public class ProFormaProteoformConversionException : TopDownException
    {
        /// <summary>
        /// The term is written back to ProForma text so the message shows the exact input that
        /// failed. A null term throws here, before the exception is created.
        /// </summary>
        public ProFormaProteoformConversionException(ProFormaTerm proForma) : base("Error parsing ProForma: " + proForma.WriteString())
        {
        }

        /// <summary>
        /// For failures a single term cannot describe.
        /// </summary>
        public ProFormaProteoformConversionException(string message) : base(message)
        {

        }
    }

    /// <summary>
    /// Exception thrown when a correction width is too wide for the input array.
    /// </summary>
    public class CorrectionWidthException : Exception
    {
        /// <summary>
        /// The message is fixed whatever the caller passes. This type derives from Exception
        /// directly, so a handler that catches TopDownException will not catch it.
        /// </summary>
        public override string Message => "correction width is too wide for the input array";
    }
}
