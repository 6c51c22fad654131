/*
 * Event arguments carrying an exception for an invalid protein entry; only the constructor sets
 * it.
 */
namespace Welveza.Proteomics
{
    public class InvalidProteinEntryArgs : EventArgs
    {
        public InvalidProteinEntryArgs(Exception ex)
        {
            Exception = ex;
        }

        public Exception Exception { get; private set; }
    }
}
