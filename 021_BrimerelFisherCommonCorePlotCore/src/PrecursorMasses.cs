using System.Collections.ObjectModel;

namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// The PrecursorMasses class encapsulates the precursor masses list that is exposed from the file.
    /// </summary>
    public class PrecursorMasses
    {
        private double[] _massTable;

        public int MSOrder { get; set; }

        public ReadOnlyCollection<double> MassTable
        {
            get
            {
                if (_massTable != null)
                    return new ReadOnlyCollection<double>(_massTable);
                return null;
            }
        }

        /// <summary>
        /// Retrieves the precursor masses at the specified index.   If no table has been provided,
        /// or the index is out of range, a default mass of 1 will be returned.
        /// </summary>
        /// <param name="index">Index to retrieve, based at zero.</param>
        /// <returns>The precursor mass requested, or 1.0 if the index is out of range or no mass table
        /// has been provided.</returns>
        public double PrecursorMass(int index)
        {
            if (_massTable != null)
            {
                // Negative or too-large indexes fall back to 1.0 rather than throwing.
                if (_massTable.Length > index && index >= 0)
                {
                    // found it
                    return _massTable[index];
                }
            }

            // default
            return 1.0;
        }

        /// <summary>
        /// Sets the mass table to a new readonlycollection.
        /// </summary>
        /// <param name="massTable"></param>
        public void SetPrecursorMassTable(ReadOnlyCollection<double> massTable)
        {
            // A null table leaves the previous table unchanged. Otherwise the values are copied,
            // so later changes to the source collection do not affect this object.
            if (massTable != null)
            {
                _massTable = new double[massTable.Count];
                for (int count = 0; count < massTable.Count; count++)
                    _massTable[count] = massTable[count];
            }
        }
    }
}
