/*
 * Exception whose message names the invalid scan number and the given reason.
 */
namespace Welveza;

public class InvalidScanException : TopDownException
{
    public InvalidScanException(int scanNumber, string message) : 
        base($"Scan {scanNumber} is invalid: {message}")
    {
    }
}
