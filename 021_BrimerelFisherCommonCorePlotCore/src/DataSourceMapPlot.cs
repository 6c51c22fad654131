using System;
using SysXTraceType = BrimerelFisher.CommonCore.PlotCore.CursorRegion.TraceType;
using SysYInputType = BrimerelFisher.CommonCore.PlotCore.CursorRegion.CursorInputType;

using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
    /// Trace using map data loaded from a file
    ///
	public class DataSourceMapPlot : MapGraph
	{
        //
        // Protected storage for all needed variables
        //
        private float[][] _peaksTable;
        private MapDataSourceBase _dataSource;
        private bool _dataChangeNeeded;
        /// <summary>
        /// One retention time per scan that passed the filter, in file order; column index of the
        /// peaks table.
        /// </summary>
        private double[] _scanTimeArray;
        private bool[] _scanPassedFilter;
        private bool[] _scanRead;
        /// <summary>
        /// Lower edge of the first band; band i ends at this plus (i + 1) times MassBandwidth.
        /// </summary>
        private double _firstTraceStart;
        /// <summary>
        /// Count of scans that passed the filter, so the column count of the peaks table.
        /// </summary>
        private int _peaks;
        private int _totalTraces;
        /// <summary>
        /// Largest base peak intensity over the scans that passed the filter, used when scaling to
        /// the file wide base.
        /// </summary>
        private double _baseOfFile;
        private double _lowestDataMass;
        private double _highestDataMass;

        public DoubleRange MassRange
        {
            get { return new DoubleRange(_startMass, _endMass); }
            set
            {
                _startMass = value.Low;
                _endMass = value.High;
            }
        }

        //
        // Default constructor, as the map plotter creates it
        //
        public DataSourceMapPlot()
        {
        }

        private void Clear()
        {
            _peaksTable = null;
            _scanTimeArray = null;
            _scanPassedFilter = null;
            _scanRead = null;
        }

        //
        // Count how many scans pass the filter, return the size of the whole file.
        // Note that there may be scans outside this range as well.
        //
        void ResetDataTables(MapDataSourceBase data)
        {
            double exactMinMass = data.LowMass;
            double exactMaxMass = data.HighMass;
            int scansInFile = data.Scans;

            // FillDataTables returns early while these tables are null, so they must be allocated
            // after this clear and before the fill.
            Clear();

            double[] allScanTime = new double[scansInFile];
            _scanPassedFilter = new bool[scansInFile];
            _scanRead = new bool[scansInFile];
            _baseOfFile = 0;

            FillDataTables(data, scansInFile, allScanTime);

            // Mass spec data takes the source bandwidth. PDA data takes the spacing of the first
            // two readings, which also sets _firstTraceStart.
            double width = (data.MassSpecData) ? data.Bandwidth : GetWidthOfEachTraceForPda(data, exactMinMass);

            MassBandwidth = width;
            // Band count comes from the bandwidth set on the line above, so the two lines must
            // stay in this order.
            _totalTraces = NumberOfTraces(new DoubleRange(exactMinMass, exactMaxMass));
            if (data.MassSpecData)
            {
                // Mass spec bands start at the low edge of the first band.
                _firstTraceStart = _lowMass;
            }

            //
            // Allocate the tables needed
            //
            _peaksTable = new float[_totalTraces][];
            // _peaks still holds the count from FillDataTables here; it is reset to zero and
            // rebuilt as the fill index below.
            _scanTimeArray = new double[_peaks];

            for (int i = 0; i < _totalTraces; i++)
            {
                _peaksTable[i] = new float[_peaks];
            }

            //
            // Fill the scan time table with the scans that passed the filter.
            //
            _peaks = 0;
            for (int scan = 0; scan < scansInFile; scan++)
            {
                if (_scanPassedFilter[scan])
                {
                    // After this loop _peaks is back to the same count, and entry k holds the time
                    // of the k-th scan that passed.
                    _scanTimeArray[_peaks++] = allScanTime[scan];
                }
            }
        }

        private void FillDataTables(MapDataSourceBase data, int scansInFile, double[] allScanTime)
        {
            if (_scanRead == null)
            {
                return;
            }
            if (_scanPassedFilter == null)
            {
                return;
            }

            // When the source says the data is already filtered, every scan counts as passing
            // without reading it.
            bool ignoreFilter = data.FilteredData;
            _peaks = 0;

            for (int scan = 0; scan < scansInFile; scan++)
            {
                // Loop positions start at zero; the source is indexed from its first spectrum
                // number.
                int index = scan + data.FirstSpectrum;
                // A reset forces every scan to be read again on the next pass.
                _scanRead[scan] = false;

                if (ignoreFilter)
                {
                    //
                    // Stored data just creates a list of scan times that were collected.
                    // Optimisation to avoid a call to PassesFilter that reads the whole scan.
                    //
                    allScanTime[scan] = data.StartTime(index);
                    _peaks++;
                    _scanPassedFilter[scan] = true;

                    GraphicsScan gd = data.GetIndex(index);
                    if (gd.BasePeakIntensity > _baseOfFile)
                    {
                        _baseOfFile = gd.BasePeakIntensity;
                    }
                }
                else
                {
                    GraphicsScan gd = data.GetIndex(index);
                    allScanTime[scan] = gd.StartTime;
                    _scanPassedFilter[scan] = data.PassesFilter(index);
                    if (_scanPassedFilter[scan])
                    {
                        _peaks++;
                        if (gd.BasePeakIntensity > _baseOfFile)
                        {
                            _baseOfFile = gd.BasePeakIntensity;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the width of each trace for PDA.
        /// </summary>
        private double GetWidthOfEachTraceForPda(MapDataSourceBase data, double minMass)
        {
            //
            // Data is in contiguous sequential wavelengths.
            // Scan the first scan for the first pair of wavelengths and make
            // the range for each trace the difference between the first two
            // wavelengths. This allows for any format of PDA data.
            //
            GraphicsScan scanData = data.GetScan(data.FirstSpectrum);

            double width;
            int number = scanData.GetNumberOfReadings(0);
            PeaksPointArray points = scanData.GetReadings(0);
            int whole;
            if ( (points != null) && (number > 1) )
            {
                double first = points[0].Position;

                // Width is rounded to a whole unit, e.g. readings at 200.0 and 202.0 give 2.
                // Readings closer than half a unit take width 1, as the divide below needs one.
                int roundedWidth = Math.Max(1, (int)(points[1].Position - first + 0.5));
                width = roundedWidth;

                //
                // The first trace starts on or ends on an integer multiple of the
                // width now.  Lets look for the next sample after the given start mass.
                //
                int startWavelength = (int)(minMass + 0.5);
                int firstWave = (int)(first + 0.5);

                int diff = startWavelength - firstWave;
                if (diff > 0)
                {
                    // Snap the start to the reading grid, e.g. first reading 190, start 205, width
                    // 4: jump 3, whole 202, first band starts at 200.
                    int jump = diff / roundedWidth;
                    whole = firstWave + (jump * roundedWidth);

                    //
                    // While the graph is plotted from the middle of one trace
                    // to the next, the first trace 'extends' off the graph so
                    // that the plot does not start from the middle of the trace.
                    //
                    _firstTraceStart = whole - (roundedWidth / 2.0);
                }
                else
                {
                    // Requested start is at or below the first reading, so a band centred on the
                    // rounded start mass is used.
                    whole = (int)(minMass + 0.5);
                    _firstTraceStart = whole - 0.5;
                }
            }
            else
            {
                // Fewer than two readings: fall back to width 1, with bands centred on whole
                // values.
                width = 1;
                whole = (int)(minMass + 0.5);
                _firstTraceStart = whole - 0.5;
            }

            return width;
        }

        /// <summary>
        /// Creates the base peak traces.
        /// </summary>
        /// <param name="firstPeak">The first peak.</param>
        /// <param name="scanData">The scan data.</param>
        /// <param name="count">The count.</param>
        private void CreateBasePeakTraces(int firstPeak, PeaksPointArray scanData, int count)
        {
            if (_peaksTable == null)
            {
                return;
            }

            // Peaks must be sorted by position. firstPeak carries on from band to band, so each
            // peak lands in one band only.
            int numberOfPeaks = scanData.Length;
            double tracePosition = _firstTraceStart;

            for (int i = 0; i < _totalTraces; i++)
            {
                // Band i covers positions below _firstTraceStart + (i + 1) * bandwidth. Peaks past
                // the last band are dropped.
                tracePosition += MassBandwidth;

                double maxIntensity = 0;
                bool isInitialized = false;

                while ((firstPeak < numberOfPeaks) && (scanData[firstPeak].Position < tracePosition))
                {
                    double currentIntensity = scanData[firstPeak++].Intensity;
                    if (isInitialized)
                    {
                        if (currentIntensity > maxIntensity)
                        {
                            maxIntensity = currentIntensity;
                        }
                    }
                    else
                    {
                        isInitialized = true;
                        maxIntensity = currentIntensity;
                    }
                }

                // A band with no peaks stores 0.
                _peaksTable[i][count] = (float)maxIntensity;
            }
        }


        /// <summary>
        /// Creates the summed peak traces.
        /// </summary>
        /// <param name="firstPeak">The first peak.</param>
        /// <param name="scanData">The scan data.</param>
        /// <param name="count">The count.</param>
        private void CreateSummedPeakTraces(int firstPeak, PeaksPointArray scanData, int count)
        {
            if (_peaksTable == null)
            {
                return;
            }

            int numberOfPeaks = scanData.Length;
            double tracePosition = _firstTraceStart;

            for (int i = 0; i < _totalTraces; i++)
            {
                tracePosition += MassBandwidth;

                double summedIntensity = 0;

                while ((firstPeak < numberOfPeaks) && (scanData[firstPeak].Position < tracePosition))
                {
                    summedIntensity += scanData[firstPeak++].Intensity;
                }
                _peaksTable[i][count] = (float)summedIntensity;
            }
        }

        /// <summary>
        /// Creates the averaged peak traces.
        /// </summary>
        /// <param name="firstPeak">The first peak.</param>
        /// <param name="scanData">The scan data.</param>
        /// <param name="count">The count.</param>
        private void CreateAveragedPeakTraces(int firstPeak, PeaksPointArray scanData, int count)
        {
            if (_peaksTable == null)
            {
                return;
            }

            int numberOfPeaks = scanData.Length;
            double tracePosition = _firstTraceStart;

            for (int i = 0; i < _totalTraces; i++)
            {
                tracePosition += MassBandwidth;

                double averagedIntensity = 0;
                int numPeaks = 0;

                while ((firstPeak < numberOfPeaks) && (scanData[firstPeak].Position < tracePosition))
                {
                    averagedIntensity += scanData[firstPeak++].Intensity;
                    numPeaks++;
                }
                // With zero peaks the value stays 0, and with one peak dividing changes nothing,
                // so only larger counts are divided.
                if (numPeaks > 1)
                {
                    averagedIntensity /= numPeaks;
                }
                _peaksTable[i][count] = (float)averagedIntensity;
            }
        }

        /// <summary>
        /// Now read all of the scans needed, creating a new trace per scan.
        /// </summary>
        private void ReadAllTraces(MapDataSourceBase data)
        {
            if (data == null)
            {
                return;
            }
            int totalScans = data.Scans;
            int traceIndex;
            int peaksIndex;
            bool massSpecData = data.MassSpecData;

            // This rebuilds every table and clears _scanRead, so each call reads all the scans
            // again.
            ResetDataTables(data);
            if (_peaksTable == null || _scanTimeArray == null || _scanPassedFilter == null || _scanRead == null || _scanTimeArray.Length == 0)
            {
                return;
            }

            //
            // Cursor time in minutes
            //
            double cursorStartTime = _scanTimeArray[0];
            // The window takes in every passing scan, so the ±0.01 test below always holds.
            double cursorEndTime = _scanTimeArray[_scanTimeArray.GetLength(0) - 1];

            peaksIndex = 0;

            //
            // Read all of the data if we will use largest, otherwise read only
            // the needed range + a small amount at each end.
            //
            bool readAllData = false;
            // && binds tighter than ||, so this reads: not mass spec, or (not file base and not
            // fixed scale).
            if ((!massSpecData) || (!BaseOfFile) && (!FixedScale))
            {
                if (this.BaseMode == BrimerelFisher.CommonCore.PlotCore.BaseMode.LargestData)
                {
                    readAllData = true;
                }
            }

            for (traceIndex = 0; traceIndex < totalScans; traceIndex++)
            {
                //
                // Check if this scan passed the filter
                //
                if (_scanPassedFilter[traceIndex])
                {
                    //
                    // Has it been read yet, avoids reading data multiple times
                    //
                    if (!_scanRead[traceIndex])
                    {
                        //
                        // Check if this scan is in range of the data asked for.
                        // This is a little extra loose as we always read a little
                        // before and a little after the range to allow for
                        // rounding and display to screen effects.
                        //
                        if ((readAllData) || (
                                (_scanTimeArray[peaksIndex] > (cursorStartTime - 0.01)) &&
                                (_scanTimeArray[peaksIndex] < (cursorEndTime + 0.01))))
                        {
                            int indexScan = traceIndex + data.FirstSpectrum;
                            GraphicsScan scanData = data.GetScan(indexScan);

                            //
                            // First just find the position of the first peak in this scan
                            //
                            PeaksPointArray points = scanData.GetReadings(0);
                            if (points != null)
                            {
                                int numberPoints = scanData.GetNumberOfReadings(0);
                                int firstPoint = 0;
                                // Skip peaks below the first band, because the band builders
                                // assume the start index is already inside or past it.
                                while ((firstPoint < numberPoints) && (points[firstPoint].Position < _firstTraceStart))
                                {
                                    firstPoint++;
                                }

                                if (massSpecData)
                                {
                                    if (BasePeakPlot)
                                    {
                                        CreateBasePeakTraces(firstPoint, points, peaksIndex);
                                    }
                                    else
                                    {
                                        CreateSummedPeakTraces(firstPoint, points, peaksIndex);
                                    }
                                }
                                else // PDA data
                                {
                                    CreateAveragedPeakTraces(firstPoint, points, peaksIndex);
                                }
                            }
                            _scanRead[traceIndex] = true;
                        }
                    }
                    // Counts passing scans whether or not this one was read, so the column stays
                    // in step with _scanTimeArray.
                    peaksIndex++;
                }
            }
        }

        /// <summary>
        /// Marks the data to be read again from the last prepared source on the next Draw.
        /// </summary>
        public void DataChangeNeeded()
        {
            _dataChangeNeeded = true;
        }

        public void PrepareData(MapDataSourceBase data)
        {
            if (data == null)
            {
                return;
            }
            _dataSource = data;
            // An empty file leaves the previous data and range untouched.
            if (data.Scans == 0)
            {
                return;
            }

            //
            // Keep mass range in range of the file
            //
            if (_startMass < data.LowMass)
            {
                _startMass = data.LowMass;
            }
            if (_endMass > data.HighMass)
            {
                _endMass = data.HighMass;
            }
            // If the range is inverted after clamping, it falls back to the whole file.
            if (_endMass < _startMass)
            {
                _endMass = data.HighMass;
                _startMass = data.LowMass;
            }

            ReadAllTraces(data);
            // A range narrower than 0.001 is left unprepared: no axis update and no DataPrepared
            // event.
            if ((int)(_startMass * 1000.0) == (int)(_endMass * 1000.0))
            {
                return;
            }

            //
            // Make sure edges are filled in, not enough data to tell left from right edge...
            //
            _plot3d.FillEdges = data.MassSpecData;

            _lowestDataMass = data.LowMass;
            _highestDataMass = data.HighMass;
            XAxisDataMin = this.XAxisDataStart;
            XAxisDataMax = this.XAxisDataEnd;
        }

        ///
        /// Add annotation to the current list of annotation.
        /// These are not connected to any scan and may not be in the current range.
        /// Application must clear the lists as needed.
        ///
        public void SetAnnotation()
        {
            if (this.TraceList != null)
            {
                foreach (TraceBase trace in this.TraceList)
                {
                    trace.ClearAnnotation();
                    foreach (TextLabel textAnnotation in this.AnnotationList)
                    {
                        trace.AddAnnotation(textAnnotation);
                    }
                }
            }
        }

        public override void ResetScaling()
        {
            RangeFull();
            // The data range is the file range saved by the last PrepareData.
            this.MassRange = new DoubleRange(_lowestDataMass, _highestDataMass);
        }

        /// Draw this plot to a graphics surface
        ///
        public override void Draw(IPlotRender graphics)
        {
            if (_dataChangeNeeded && _dataSource != null)
            {
                _dataChangeNeeded = false;
                PrepareData(_dataSource);
            }

            if ((_peaksTable != null) && (_scanTimeArray != null))
            {
                //
                // Add scans to plot 
                //
                SetTraces(_peaks, _startMass, _endMass, _lowestDataMass, _peaksTable, _scanTimeArray, SysXTraceType.DefaultTrace, SysYInputType.CursorTime);
                // Annotations are applied again on every draw because SetTraces may replace the
                // trace list.
                SetAnnotation();
                ResetTracesFixScale();

                //
                // Set the max normalised value to the file wide max of MS data.
                //
                if (BaseOfFile)
                {
                    FixedScaleSettings(_baseOfFile);
                    this.NormalizeTo = _baseOfFile;
                }
                else if (FixedScale)
                {
                    FixedScaleSettings(this.NormalizeTo);
                }
                else
                {
                    // Absolute mode is switched to percent of base, and the Y limits are scaled to
                    // match, e.g. base 5000 gives factor 0.02.
                    if (this.NormalMode == BrimerelFisher.CommonCore.PlotCore.NormalMode.Absolute)
                    {
                        double localBase = BaseForTrace();
                        if (localBase != 0)
                        {
                            double factor = 100 / localBase;
                            this.NormalMode = BrimerelFisher.CommonCore.PlotCore.NormalMode.PercentBase;
                            YAxisMinimum *= factor;
                            YAxisMaximum *= factor;
                        }
                    }
                }

                base.Draw(graphics);
            }
        }
    }
}
