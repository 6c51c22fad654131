using System;
using System.Collections.Generic;
using System.Drawing;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    public class IonMapPlot : MapPlot
    {
        private const int SFms2 = 2;
        private const int SFms10 = 10;
        private const double Tolerance = 1.0;
        private const int MaxPrecursors = 15;

        public IonMapPlot() : base()
        {
            Style = MapStyleEnums.Style.ColoredSeparate;
            Layout = MapLayout.Density;
        }


        public IonMapPlot(IonMapPlot newIonMap) : base(newIonMap)
        {
            if (newIonMap != null)
            {
                _productStartMass = newIonMap._productStartMass;
                _productEndMass = newIonMap._productEndMass;
            }
        }

        /// <summary>
        /// Gets or sets the ms order.
        /// </summary>
        /// <value>The ms order.</value>
        public int MSOrder
        {
            get { return _order; }
            set { _order = value; }
        }

        private int _order = SFms2;

        #region Processing

        /// <summary>
        /// One entry for each MS order from 2 through 16, indexed by order minus 2; only orders 2
        /// to 10 are used here.
        /// </summary>
        private readonly RangeInfo[] _massLimits = new RangeInfo[MaxPrecursors];

        public void PrepareData(IonMapDataSourceBase source)
        {
            if (source != null)
            {
                ReadAllTraces(source);
                if (source.MassSpecData && BaseOfFile)
                    NormalizeTo = _baseOfFile; // Normalization set now (auto-scaling)
            }
        }


        private int _cachedOrder = 0;
        private double _baseOfFile = 0;
        private float[][] _peaksTable = null;
        private GraphicsScan[] _rawScans = null;
        private double[] _scanTime = null;

        private int _peaks = 0;

        private int _totalTraces = 0;

        private bool _dataValid;

        private double _productStartMass;
        private double _productEndMass;

        private void Clear()
        {
            _peaksTable = null;
            _scanTime = null;
            _rawScans = null;
            _baseOfFile = 0;
            _dataValid = false;
        }


        protected override void UpdateRangePlotLimits()
        {
            if (_order >= SFms2 && _order <= SFms10)
            {
                if (_dataValid == true)
                {
                    // Only ends flagged to follow the data are moved, so a user-chosen start or
                    // end survives a data update.
                    RangeInfo pms = _massLimits[_order - SFms2];
                    if (XAxisDataStart != pms._minPrecursor || XAxisDataEnd != pms._maxPrecursor)
                    {
                        if (IsPlotFromStart == true)
                            XAxisDataStart = pms._minPrecursor;
                        if (IsPlotToEnd == true)
                            XAxisDataEnd = pms._maxPrecursor;
                    }
                }
            }
        }

        public override bool RangeFull()
        {
            if (_order >= SFms2 && _order <= SFms10)
            {
                if (_dataValid == true)
                {
                    RangeInfo pms = _massLimits[_order - SFms2];
                    if (XAxisDataStart != pms._minPrecursor || XAxisDataEnd != pms._maxPrecursor)
                    {
                        XAxisDataStart = pms._minPrecursor;
                        XAxisDataEnd = pms._maxPrecursor;
                        return true;
                    }
                }
                else
                {
                    // When there is no valid data a negative, inverted range is set, and
                    // ReadAllTraces later looks for the -2.0 start to know it should apply the
                    // real limits.
                    XAxisDataStart = -2.0;
                    XAxisDataEnd = -1.0;
                }
            }
            return false;
        }

        public bool SetProductMassRange(DoubleRange range)
        {
            _productStartMass = range.Low;
            _productEndMass = range.High;
            return true;
        }

        public DoubleRange GetPrecursorRange()
        {
            return new DoubleRange(XAxisDataStart, XAxisDataEnd);
        }

        public override void Draw(Graphics graphics)
        {
            RightAxisType = CursorRegion.CursorInputType.CursorProductMass;
            // Nothing is drawn for an MS order outside 2 to 16, which has no entry in the array.
            if (_order < SFms2 || _order - SFms2 >= _massLimits.Length)
                return;
            RangeInfo massLimits = _massLimits[_order - SFms2];
            if (_productStartMass < massLimits._minProduct || _productStartMass > massLimits._maxProduct)
                _productStartMass = massLimits._minProduct;
            if (_productEndMass > massLimits._maxProduct)
                _productEndMass = massLimits._maxProduct;
            // An inverted range is repaired by moving only the end to the product maximum.
            if (_productEndMass < _productStartMass)
                _productEndMass = massLimits._maxProduct;
            // Masses are compared at a thousandth of a unit, so a range narrower than that after
            // truncation draws nothing.
            if(((int)(_productStartMass* 1000)) == ((int)(_productEndMass*1000)))
                return;
            if (_peaksTable == null || _scanTime == null)
                return;
            SetTraces(_peaks, _productStartMass, _productEndMass, massLimits._minProduct,
                _peaksTable, _scanTime, CursorRegion.TraceType.IonMapTrace, CursorRegion.CursorInputType.CursorPrecursorMass);
            base.Draw(graphics);
        }




        #endregion

        #region Data
		        public DoubleRange MassLimits
        {
            get
            {
                DoubleRange ret;
                ret = new DoubleRange();
                if (_order >= SFms2 && _order <= SFms10)
                {
                    ret.Low = _massLimits[_order - SFms2]._minProduct;
                    ret.High = _massLimits[_order - SFms2]._maxProduct;
                }
                else
                {
                    ret.Low = 0;
                    // The 0 to 200 range is used only when the order is outside 2 to 10, so
                    // callers always get some non-empty range.
                    ret.High = 200;
                }
                return ret;
            }
        }




        internal class CompareMasses : IComparer<SortStruct>
        {
            int IComparer<SortStruct>.Compare(SortStruct arg1, SortStruct arg2)
            {
							int compareAnswer = 1;
              if (arg1._massStamp == arg2._massStamp)
                  compareAnswer = 0;
              else if (arg1._massStamp < arg2._massStamp)
                  compareAnswer = -1;
              return compareAnswer;
            }
        }

        private struct RangeInfo
        {
            public double _minPrecursor;
            public double _maxPrecursor;
            public double _minProduct;
            public double _maxProduct;
        }
        private struct SortStruct
        {
            public int _index;
            public double _massStamp;
        }


        /*
		 * This method does all the hairy stuff.
		 * 1. Read the data into memory
		 * 2. Figure out the X Axis properties associated with this data.
		 *  a. how many precursors we have (peaks)
		 *  b. how wide each trace is (topMass, bottomMass)
		 */
        private void ReadAllTraces(IonMapDataSourceBase source)
        {
            // Data is cached until the source reports a change or the MS order changes.
            if (source.Same && _order == _cachedOrder && _rawScans != null)
                return;
            source.Same = true;
            _cachedOrder = _order;
            Clear();
            if (_order < SFms2 || _order > SFms10)
                return;
            InitializePrecursorMassLimits();
            XAxisName = "Precursor m/z";
            SetZAxisRelativeLabels("Product m/z");

            int traceIndex; // iterator to go through the all the traces numberof traces times
            int scanNumber; // iterator to go through the peaks, numberof peaks times
            var list = new List<SortStruct>(100);
            int peakCount;
            //
            // Some known sizing
            //
            _peaks = 0;

            // Find the new set
            peakCount = 0;

            // find the total number of peaks, count to see if we need to sort.
            bool sortNeeded = CalculateMassLimitsForFile(source, list, out peakCount);

            DoubleRange massLimitRange = MassLimits;
            // A product range that is zero wide at a thousandth of a unit means no matching scans
            // were seen, since the limits are still at their initial values.
            if(((int)(massLimitRange.Low*1000))==((int)(massLimitRange.High*1000)))
                return;
            if (peakCount == 0)
                return;


            // Grouping below only works if scans with the same rounded precursor are adjacent, so
            // the list must be sorted by mass first.
            if (sortNeeded)
            {
                // now we need to sort this.
                IComparer<SortStruct> comp = new CompareMasses();
                list.Sort(comp);
            }
            // OK at this point, we know everything we need.
            var matchedIndexes = new List<SortStruct>(25);
            double lastMass = -1;
            // count the number of scans for each mass group
            int sameCount = 0;
            // _peaks counts distinct precursor masses; each entry in matchedIndexes holds a mass
            // and how many extra scans share it. For example the masses 100, 100, 100, 200 give
            // _peaks = 2 and one entry (100, 2).
            for (traceIndex = 0; traceIndex < peakCount; traceIndex++)
            {
                if (lastMass == list[traceIndex]._massStamp)
                    sameCount++;
                else
                {
                    // OK the first rounded precursor is totally first, then rounded precursor, first
                    // second match,... Then switch on new rounded precursor.
                    _peaks++;
                    // record the fact that we saw a duplicate entry.
                    if (sameCount != 0)
                    {
                        var ss = new SortStruct {_index = sameCount, _massStamp = lastMass};
                        // save prior one
                        matchedIndexes.Add(ss);
                        sameCount = 0;  // restart
                    }
                    lastMass = list[traceIndex]._massStamp;
                }
            }
            // record the fact that there was a last duplicate entry.
            if (sameCount != 0)
            {
                var ss = new SortStruct {_index = sameCount, _massStamp = lastMass};
                // save prior one
                matchedIndexes.Add(ss);
            }

            // We have read all the data.  peaks is # of scans to combp thru, peakCount reprsents the total number
            // of scans defined in the file

            //
            // Process the data, into each of the traces.
            // this really job is to get the mass range for all the data read in (min & max) set all the
            // info that others are going to need.
            //
            _rawScans = new GraphicsScan[_peaks]; // hold onto the rawScan so we can display
            for (int ix = 0; ix < _peaks; ix++)
                _rawScans[ix] = null;

            MassBandwidth = 1; // 1 displayed mass unit per pixel


            _totalTraces = NumberOfTraces(massLimitRange);
            _peaksTable =
                new float[_totalTraces][];// the number of 1 bandwidth wide traces and the space to store these scan peaks

            _scanTime = new double[_peaks]; // and the space to store the sorted scan peaks

            for (scanNumber = 0; scanNumber < _totalTraces; scanNumber++)
                _peaksTable[scanNumber] = new float[_peaks];

            //
            // We have checked the ranges and decided on the bandwidth.  The startmass may be assigned to something a bit prettier.
            // (If the difference between startmass and new startmass is small enough)
            // The bandwith is the width of each trace
            // XWidthMass is calculated for use with the next method to calc up the overall bottom mass, # of traces wide,
            // and the total mass over all these traces.
            //
            double firstTraceStart = ((int) (massLimitRange.Low + 0.5)) - 0.5;
            ExtractScans(source, list, peakCount, matchedIndexes, 1, firstTraceStart);
            _dataValid = true;
            if (XAxisDataStart == -2.0)
                RangeFull();
        }

        private void ExtractScans(IonMapDataSourceBase source, List<SortStruct> matchedIndexes, int peakCount,
            List<SortStruct> multipleIndexes, int widthOfEachTrace, double firstTraceStart)
        {
            if (_rawScans == null)
                return;
            if (_scanTime == null)
                return;
            if (_peaksTable == null)
                return;
            //
            // get each scan and read in the intensity.
            //
            int traceIndex;
            int matchIndex = 0;
            int scanIndex = 0;
            GraphicsScan readScanA = null;                
            for (traceIndex = 0; traceIndex < peakCount; traceIndex++)
            {
                readScanA = source.GetScan(matchedIndexes[traceIndex]._index);
                _rawScans[scanIndex] = readScanA;
                // The parameter named matchedIndexes is the sorted scan list, and multipleIndexes
                // holds the duplicate groups; both are walked in the same mass order.
                if (matchIndex < multipleIndexes.Count
                    && matchedIndexes[traceIndex]._massStamp == multipleIndexes[matchIndex]._massStamp)
                {
                    //
                    // found one which matches, and is in the right slot for merging.
                    //
                    int countToMerge = multipleIndexes[matchIndex]._index;
                    // Each merge moves traceIndex forward one entry, so the outer loop skips the
                    // scans already folded into this one.
                    for (; countToMerge > 0; countToMerge--)
                        traceIndex = ExtractScan(traceIndex, scanIndex,
                            source, matchedIndexes);
                    matchIndex++;
                }

                (_scanTime)[scanIndex] = matchedIndexes[traceIndex]._massStamp; // x axis.

                if (readScanA.BasePeakIntensity > _baseOfFile)
                    _baseOfFile = readScanA.BasePeakIntensity;
                double currentTracePosition = firstTraceStart;
                // Position data at front of each trace.

                PeaksPointArray ppa = readScanA.GetReadings(0);
                if (ppa != null)
                {
                    int points = readScanA.GetNumberOfReadings(0);
                    int pointIndex = 0;
                    while (pointIndex < points && ppa[pointIndex].Position < firstTraceStart)
                        pointIndex++;
                    int ix;
                    for (ix = 0; ix < _totalTraces; ix++)
                    {
                        // get the position of the next trace.
                        double linearPosition = currentTracePosition + widthOfEachTrace;
                        // accumulate counts in that trace.
                        double accumulator = 0;
                        while (pointIndex < points && ppa[pointIndex].Position < linearPosition)
                            accumulator += ppa[pointIndex++].Intensity;
                        // set count to table
                        _peaksTable[ix][scanIndex] = (float)accumulator;

                        currentTracePosition = linearPosition;
                    }
                }
                scanIndex = scanIndex + 1;
            }
        }

        private int ExtractScan(int index, int storedIndex, IonMapDataSourceBase source, List<SortStruct> matchedIndexes)
        {
            if(_rawScans == null)
                return 0;
            var scan1 = (_rawScans)[storedIndex];
            if (scan1 == null)
                return 0;
            // The index is incremented before use, and the returned value tells the caller which
            // sorted entry was consumed last.
            var scan2 = source.GetScan(matchedIndexes[++index]._index);
            PeaksPointArray arr1 = scan1.GetReadings(0);
            PeaksPointArray arr2 = scan2.GetReadings(0);
            if (arr1 == null || arr2 == null)
                return 0;

            // Sort the two arrays into a single array
            PeaksPoint[] scanA = arr1.PointsArray();
            PeaksPoint[] scanB = arr2.PointsArray();
            int length = scanA.Length + scanB.Length;
            PeaksPoint[] bothScans = new PeaksPoint[length];
            int a = 0, b = 0, bi;
            // A standard merge of two position-sorted peak lists; on equal positions the point
            // from the second scan comes first.
            for (bi = 0; bi < length; bi++)
            {
                if (a < scanA.Length)
                {
                    double aPosition = scanA[a].Position;
                    if (b < scanB.Length)
                    {
                        double bPosition = scanB[b].Position;
                        if (aPosition < bPosition)
                            bothScans[bi] = scanA[a++];
                        else
                            bothScans[bi] = scanB[b++];
                    }
                    else
                        bothScans[bi] = scanA[a++];
                }
                else
                    bothScans[bi] = scanB[b++];
            }
            PeaksPointArray ppaTemp = new PeaksPointArray();
            ppaTemp.PointsArray(bothScans);
            scan1.Segments = 1;
            scan1.SetReadings(ppaTemp, ppaTemp.Length, 0);

            scan1.LowMass = Math.Min(scan1.LowMass, scan2.LowMass);
            scan1.HighMass = Math.Max(scan1.HighMass, scan2.HighMass);
            return index;
        }

		public DoubleRange ProductMassRange => new DoubleRange(_productStartMass, _productEndMass);

			private bool CalculateMassLimitsForFile(IonMapDataSourceBase source,
            List<SortStruct> list, out int peakCount)
        {
            peakCount = 0;
            bool needsSorting = false;
            for (int scanNumber = source.FirstSpectrum;
                 scanNumber <= source.LastSpectrum; scanNumber++)
            {
                GraphicsScan scanHeader = source.GetIndex(scanNumber);
                PrecursorMasses pm = source.GetPrecursorMasses(scanHeader);
                int mso = pm.MSOrder;
                if (mso >= SFms2 && mso <= SFms10)
                {
                    var precursor = pm.PrecursorMass(pm.MSOrder - SFms2);
                    // round the precursor mass to two decimal places
                    precursor *= 100.0;
                    // Rounds to two decimals by adding half and truncating; for example 523.456
                    // becomes 52345.6 + 0.5, truncated to 52346, giving 523.46. The rounded value
                    // is the key scans are grouped by.
                    precursor = (int)(precursor + 0.50);
                    precursor /= 100.0;
                    //
                    // These parameter are usually just copies from the scan header, but 
                    // if time is segmented they might not be.
                    //
                    RangeInfo massLimits = _massLimits[mso - SFms2];
                    if (massLimits._minPrecursor > precursor)
                        massLimits._minPrecursor = precursor;
                    if (massLimits._maxPrecursor < precursor)
                        massLimits._maxPrecursor = precursor;
                    if (massLimits._minProduct > scanHeader.LowMass)
                        massLimits._minProduct = scanHeader.LowMass;
                    if (massLimits._maxProduct < scanHeader.HighMass)
                        massLimits._maxProduct = scanHeader.HighMass;
                    _massLimits[mso - SFms2] = massLimits; // store them back.

                    // Limits include scans removed by the filter, so the axis range stays the same
                    // when filtering is switched on or off.
                    if (!source.PassesFilter(scanNumber))
                        continue;

                    var ss = new SortStruct {_index = scanNumber, _massStamp = precursor};
                    list.Add(ss);
                    // Sorting is only asked for when some precursor is smaller than the one before
                    // it.
                    needsSorting = needsSorting ||
                                   (peakCount > 0 &&
                                   list[peakCount - 1]._massStamp > precursor);
                    peakCount++;
                }
            }
            return needsSorting;
        }

        private void InitializePrecursorMassLimits()
        {
            for (int limit = 0; limit < _massLimits.Length; limit++)
            {
                // Minimums start high and maximums start at zero, so the first scan of each order
                // sets both.
                _massLimits[limit]._minPrecursor = _massLimits[limit]._minProduct = 1e100;
                _massLimits[limit]._maxPrecursor = _massLimits[limit]._maxProduct = 0;
            }
        }


        #endregion

        protected void SetTraces(int numberOfScans, double startMass, double endMass, double lowestMass,
            float[][] data, double[] scanTime,
            CursorRegion.TraceType traceType, CursorRegion.CursorInputType xType)
        {
            int numberOfTraces = NumberOfTraces(new DoubleRange(startMass, endMass));
            InitTraceList(numberOfScans, numberOfTraces, startMass, endMass, scanTime);
            // Counts the traces lying below the requested start, so the drawn traces line up with
            // the rows of the data table, which begins at the lowest mass.
            int countOfEmptyTraces = NumberOfTraces(new DoubleRange(lowestMass, _startMass)) - 1;
            _lowMass = (int)(_startMass + 0.5);
            _highMass = (int)(_lowMass + (numberOfTraces - 1) * MassBandwidth);
            if (_highMass > _endMass && _endMass > _lowMass)
                _highMass = endMass;
            // The precursor limits of the data bound the zoom, as in MapPlot.SetTraces.
            XAxisDataMin = Math.Min(XAxisDataMin, scanTime[0]);
            XAxisDataMax = Math.Max(XAxisDataMax, scanTime[scanTime.Length - 1]);
            CreateTracesFromData(numberOfScans, data, traceType, xType, countOfEmptyTraces);
        }



        /// <summary>
        /// Creates a scan from the data in the plot child data structures.
        /// </summary>
        /// <param name="parentMass">The parent mass of interest.</param>
        /// <returns>a scan from the data in the plot child data structures</returns>
        public GraphicsScan CreateProductScan(double parentMass)
        {
            if (_scanTime == null || _rawScans == null)
                return null;
            int foundIndex = -1;
            double minDelta = 0;
            for (int scanNumber = 0; scanNumber < _peaks; scanNumber++)
            {
                // The first scan is always taken, then any scan whose precursor is strictly
                // closer; on a tie the earlier scan is kept.
                if (minDelta > Math.Abs(parentMass - (_scanTime)[scanNumber]) || foundIndex == -1)
                {
                    minDelta = Math.Abs(parentMass - (_scanTime)[scanNumber]);
                    foundIndex = scanNumber;
                }
            }
            if (foundIndex != -1)
                return (_rawScans)[foundIndex];
            return null;
        }

        /// <summary>
        /// Crates a scan based upon cached data
        /// </summary>
        /// <param name="productMass">The product mass to search for.</param>
        /// <returns>the scan that represents the specified content</returns>
        public GraphicsScan CreatePrecursorScan(double productMass)
        {
            if (_scanTime == null || _rawScans == null)
                return null;
            // first create a new scan object
            List<PeaksPoint> resultScan = new List<PeaksPoint>(50);
            int spectrumNumberForLastMass = 0;
            int lowestScanNumber = -1;
            double lowMass = 100000, highMass = 0;
            for (int scanNumber = 0; scanNumber < _peaks; scanNumber++)
            {
                GraphicsScan scan = (_rawScans)[scanNumber];
                if (scan != null)
                {
                    int dcount = scan.GetNumberOfReadings(0);
                    PeaksPointArray ppa = scan.GetReadings(0);
                    bool added = false;
                    if (ppa != null)
                        while (dcount-- != 0)
                        {
                            // Peaks within one unit of the product mass on either side are kept,
                            // and each is plotted at its scan's precursor mass.
                            if (ppa[dcount].Position >= productMass - 1)
                            {
                                if (ppa[dcount].Position <= productMass + 1)
                                {
                                    if (lowestScanNumber == -1)
                                        lowestScanNumber = scanNumber;
                                    PeaksPoint tempPeaksPoint = ppa[dcount];
                                    double tempMass = (_scanTime)[scanNumber];
                                    tempPeaksPoint.Position = tempMass;
									if (highMass < tempMass)
										highMass = tempMass;
									if (lowMass > tempMass)
										lowMass = tempMass;
                                    resultScan.Add(tempPeaksPoint);
                                    added = true;
                                }
                            }
                        }
                    if (added)
                        spectrumNumberForLastMass++;
                }
            }
            if (lowMass < highMass)
            {
                //
                // Widenut
                //
                double fiveP = (highMass - lowMass)*.05;
                lowMass -= fiveP;
                highMass += fiveP;
            }
            else if (lowMass == highMass)
            {
                //
                // Widen a point
                //
                lowMass -= 5;
                highMass += 5;
            }
            // The returned range comes from the first and last points gathered, which are in scan
            // and reverse-peak order, not sorted by position.
            GraphicsScan retScan = new GraphicsScan(1);
            PeaksPointArray ppa2 = new PeaksPointArray();
            ppa2.PointsArray(resultScan.ToArray());
            retScan.SetReadings(ppa2, ppa2.Length, 0);
            if (ppa2.Length > 0)
            {
                retScan.LowMass = ppa2[0].Position;
                retScan.HighMass = ppa2[ppa2.Length - 1].Position;
            }
            retScan.IsCentroid = true;
            return retScan;
        }

		/// <summary>
		/// Crates a scan based upon cached data
		/// </summary>
		/// <param name="neutralLossMass">The product mass to search for.</param>
		/// <returns>the scan that represents the specified content</returns>
		public GraphicsScan CreateNeutralLossScan(double neutralLossMass)
            {
            if (_rawScans == null || _scanTime == null)
                return new GraphicsScan();
            // first create a new scan object
            List<PeaksPoint> resultScan = new List<PeaksPoint>(50);
            int spectrumNumberForLastMass = 0;
            int lowestScanNumber = -1;
            double lowMass = 100000, highMass = 0;
            for (int scanNumber = 0; scanNumber < _peaks; scanNumber++)
            {
                GraphicsScan scan = (_rawScans)[scanNumber];
                if (scan != null)
                {
                    int dataCount = scan.GetNumberOfReadings(0);
                    PeaksPointArray ppa = scan.GetReadings(0);
                    bool added = false;
                    if (ppa != null)
                        while (dataCount-- != 0)
                        {
                            double currentXValue = (_scanTime)[scanNumber];
                            double productMass = ppa[dataCount].Position;
                            // The neutral loss is the precursor mass minus the product mass, kept
                            // when it lies within one unit of the requested loss.
                            double deltaMass = currentXValue - productMass;
                            if (deltaMass >= neutralLossMass - 1 && deltaMass <= neutralLossMass + 1)
                            {
                                // include this point.
                                if (lowestScanNumber == -1)
                                    lowestScanNumber = scanNumber;
                                PeaksPoint tempPeaksPoint = ppa[dataCount];
                                tempPeaksPoint.Position = currentXValue;
                                if (highMass < currentXValue)
                                    highMass = currentXValue;
                                if (lowMass > currentXValue)
                                    lowMass = currentXValue;
                                resultScan.Add(tempPeaksPoint);
                                added = true;
                            }
                        }
                    if (added)
                        spectrumNumberForLastMass++;
                }
            }
            if (lowMass < highMass)
            {
                //
                // Widenut
                //
                double fiveP = (highMass - lowMass)*.05;
                lowMass -= fiveP;
                highMass += fiveP;
            }
            else if (lowMass == highMass)
            {
                //
                // Widen a point
                //
                lowMass -= 5;
                highMass += 5;
            }
            GraphicsScan retScan = new GraphicsScan(1);
            PeaksPointArray ppa2 = new PeaksPointArray();
            ppa2.PointsArray(resultScan.ToArray());
            retScan.SetReadings(ppa2, ppa2.Length, 0);
            if (ppa2.Length > 0)
            {
                retScan.LowMass = ppa2[0].Position;
                retScan.HighMass = ppa2[ppa2.Length - 1].Position;
            }
            retScan.IsCentroid = true;
            return retScan;
        }

    }
}
