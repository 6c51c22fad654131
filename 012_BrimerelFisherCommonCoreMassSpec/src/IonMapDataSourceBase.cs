namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// A basic data source which expects the source to organized in the raw scan format.
    /// This class defines the elemental abilities need for an IonTraceMapPlot or similar map.
    /// </summary>
    public abstract class IonMapDataSourceBase : MapDataSourceBase
    {
        /// <summary>
        /// Get the precursor masses for a given scan index.
        /// </summary>
        /// <param name="scanIndex">the scan index in question</param>
        public abstract PrecursorMasses GetPrecursorMasses(GraphicsScan scanIndex);


        /// <summary>
        /// Gets or sets the out where the data is filtered.
        /// </summary>
        public bool IsDataFiltered
        {
            // This is another name for FilteredData, so setting either one changes both.
            get { return FilteredData; }
            set { FilteredData = value; }
        }


        /// <summary>
        /// Gets or sets a value indicating whether this object instance 
        /// reads data different (false) from the last read (true)
        /// </summary>
        public bool Same { get; set; }

        /// <summary>
        /// Gets the last spectrum in the file.
        /// </summary>
        public int LastSpectrum { get; protected set; } = 0;
    }
}
