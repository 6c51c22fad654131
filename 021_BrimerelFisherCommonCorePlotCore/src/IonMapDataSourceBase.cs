namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// Adds precursor lookup and scan bookkeeping to the map data source.
    /// </summary>
    public abstract class IonMapDataSourceBase : MapDataSourceBase
    {
        /// <summary>
        /// Passes through to the FilteredData value of the base.
        /// </summary>
        public bool IsDataFiltered {get { return FilteredData; } set { FilteredData = value; } }

        public abstract PrecursorMasses GetPrecursorMasses(GraphicsScan scanIndex);

        /// <summary>
        /// Get/set property for availability of duplicate scans
        /// </summary>
        public bool Same { get; set; }
        /// <summary>
        /// Last valid scan number in a data-dependent experiment; also last scan in a regular experiment
        /// </summary>
        public int LastSpectrum { get; protected set; }

        /// <summary>
        /// The file name is carried only for callers; nothing here reads it.
        /// </summary>
        public string FileName { get; set; }      
    }
}
