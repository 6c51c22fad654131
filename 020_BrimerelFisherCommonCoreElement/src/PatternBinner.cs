using System;

namespace BrimerelFisher.CommonCore.Element
{
    /// <summary>
    /// Bins isotope pattern points into linear or exponential profile bins.
    /// </summary>
    internal class PatternBinner
    {
        private double _factor;

        private double _factorMult;
        private double _logFactor;
        private double _logFactorMult;
        private double _lowMassLimit;

        private double _lowMassMult;

        private long _flaggedDataLength;
        private ProfileBuffer _flaggedDataBuffer;
        private double[] _binMasses;
        private double[] _binAbundances;

        /// <summary>
        /// Selects log-spaced bins, where the bin index is the log of mass over the low mass limit,
        /// divided by the log of the factor.
        /// </summary>
        public bool ExponentialScan { get; set; }

        public int BinDivisions { private get; set; }

        /// <summary>
        /// Gets how many bins had actual data
        /// </summary>
        public int BinsFilled { get; private set; }

        /// <summary>
        /// Gets the output data (must be pre-initialized)
        /// </summary>
        public FlaggedDataBuffer Bins { get; private set; }

        /// <summary>
        /// Should we do two passes vs the faster single pass
        /// </summary>
        private bool AccurateBinning => BinDivisions > 1;

        public void BinData(SimulationResult[] pattern, long patternPoints)
        {
            if (ExponentialScan)
            {
                AddExponentialScanData(pattern, patternPoints);
            }
            else
            {
                AddLinearScanData(pattern, patternPoints);
            }
        }

        /// <summary>
        /// If the data is Linear Scan binned add the current vector to the output
        /// </summary>
        /// <param name="pattern"> The working isotope pattern. </param>
        /// <param name="patternPoints"> The index of the last element. </param>
        private void AddLinearScanData(SimulationResult[] pattern, long patternPoints)
        {
            int localCount = 0;

            double[] masses = _binMasses;
            double[] abundances = _binAbundances;
            bool[] group = Bins.BufferGroup;
            long flaggedDataLength = _flaggedDataLength;
            for (int i = 0; i < patternPoints; i++)
            {
                // Main Loop - do 200-300 times
                // Get the mass and abundance of the profile point
                double curMass = pattern[i].Mass;
                double curInt = pattern[i].Abundance;

                // Overlap the result into the low and high resolution results
                int position = (int)((curMass - _lowMassLimit) * _factorMult);

                if (position < 0 || position >= flaggedDataLength)
                {
                    continue;
                }

                // A zero abundance marks an empty bin, so a bin whose sum is zero is treated as
                // new again.
                if (_binAbundances[position] != 0)
                {
                    // This Bin Exists - Sum Abundance and Sum mass*Abundance
                    abundances[position] += curInt;
                    // Bins hold the sum of mass times abundance, so the centroid is masses over
                    // abundances when read out.
                    masses[position] += curMass * curInt;
                }
                else
                {
                    localCount++;

                    //// Groups are 50
                    group[position / FlaggedDataBuffer.BufferGroupStep] = true;

                    abundances[position] = curInt;
                    masses[position] = curMass * curInt;
                }
            }

            BinsFilled += localCount;
        }

        /// <summary>
        /// If the data is Exp Scan binned add the current vector to the output
        /// </summary>
        /// <param name="pattern"> The working isotope pattern. </param>
        /// <param name="patternPoints"> The index of the last element. </param>
        private void AddExponentialScanData(SimulationResult[] pattern, long patternPoints)
        {
            bool[] group = Bins.BufferGroup;
            long flaggedDataLength = _flaggedDataLength;
            double lowMassMult = _lowMassMult;
            double logFactorMult = _logFactorMult;

            int localCount = 0;
            double[] masses = _binMasses;
            double[] abundances = _binAbundances;
            for (int i = 0; i < patternPoints; i++)
            {
                /* Main Loop - do 200-300 times
                         get the mass and abundance of the profile point */
                double curMass = pattern[i].Mass;
                // Masses below the low limit give a negative log and index, which is skipped
                // here.
                int position = (int)(Math.Log(curMass * lowMassMult) * logFactorMult);

                if (position < 0 || position >= flaggedDataLength)
                {
                    continue; /* lies above end of table */
                }

                // Overlap the result into the low and high resolution results
                /*	LOW RESOLUTION UPDATE*/
                double curInt;
                if (abundances[position] != 0)
                {
                    /* this bin exists */
                    abundances[position] += curInt = pattern[i].Abundance; /* Sum abundance  */
                    masses[position] += curMass * curInt;           /* Sum mass*abund */
                }
                else
                {
                    // Groups are composed of 50 bins
                    group[position / FlaggedDataBuffer.BufferGroupStep] = true;
                    masses[position] = curMass * (abundances[position] = curInt = pattern[i].Abundance);
                    localCount++;
                }
            }

            BinsFilled += localCount;
        }

        /// <summary>
        /// The add isotopes to linear profile.
        /// </summary>
        /// <param name="current"> the current structure </param>
        /// <param name="probabilitySpace"> </param>
        /// <param name="massToDate"> </param>
        /// <param name="elementAbundanceLimit"> The limit for too little abundance </param>
        /// <returns> repeat if nonzero </returns>
        public bool AddIsotopesLinear(ElementList current, double probabilitySpace, double massToDate, double elementAbundanceLimit)
        {
            double[] abundances = current._abundances; ////	 per-element isotopic abundance array 
            double[] masses = current._masses; ////	 per-element isotopic mass array 

            // Initial and index for this element's array
            int i = current._tableElementsAllocated - 1;

            // Allocate Storage for output data
            // Allocate Storage for model sub profiles
            ProfileBuffer resultsBuffer = _flaggedDataBuffer;
            double[] profileArrayMass = resultsBuffer.MassArray;       ////     profile mass array 
            double[] profileArrayAbundance = resultsBuffer.IntensityArray; ////	 profile abundance array 

            bool[] groupFlag = Bins.BufferGroup;

            double lowMassLimit = _lowMassLimit;
            double factorMult = _factorMult;

            int localCount = 0;

            // If the first result is unacceptable, stop
            try
            {
                // If the first isotope is below the limit, the loop walks down from the last
                // isotope and stops at the first one at or below the limit. It returns true only
                // when nothing was added.
                if (abundances[0] <= elementAbundanceLimit)
                {
                    double abundanceAccumulator;
                    // Stops below the limit; index -1 would throw and be caught below.
                    while ((abundanceAccumulator = abundances[i]) > elementAbundanceLimit)
                    {
                        // Main Loop - Do for every profile point
                        abundanceAccumulator *= probabilitySpace;
                        double currentMass = massToDate + masses[i--];
                        int position = (int)((currentMass - lowMassLimit) * factorMult);
                        if (profileArrayAbundance[position] != 0)
                        {
                            profileArrayMass[position] += currentMass * abundanceAccumulator;
                            profileArrayAbundance[position] += abundanceAccumulator;
                        }
                        else
                        {
                            profileArrayMass[position] = currentMass * abundanceAccumulator;
                            profileArrayAbundance[position] = abundanceAccumulator;

                            //// Groups are 50
                            groupFlag[position / FlaggedDataBuffer.BufferGroupStep] = true;
                            localCount++;
                        }
                    }

                    BinsFilled += localCount;
                    return i == current._tableElementsAllocated - 1;
                }
                else
                {
                    // Otherwise every isotope of the element is added, from last to first.
                    while (i >= 0)
                    {
                        // 1. We are at the bottom of this particular isotope's range
                        // Multiply by the absolute probability of this isotope, 
                        // translate by massToDate,
                        // and get the relevant entry in the profile array.
                        double abundanceAccumulator = abundances[i] * probabilitySpace;

                        // Now add this to the profile array.
                        // Update the index for this isotope level.
                        double currentMass = massToDate + masses[i--];
                        int position = (int)((currentMass - lowMassLimit) * factorMult);
                        if (profileArrayAbundance[position] != 0)
                        {
                            profileArrayMass[position] += currentMass * abundanceAccumulator;
                            profileArrayAbundance[position] += abundanceAccumulator;
                        }
                        else
                        {
                            profileArrayMass[position] = currentMass * abundanceAccumulator;
                            profileArrayAbundance[position] = abundanceAccumulator;

                            //// Groups are 50
                            groupFlag[position / FlaggedDataBuffer.BufferGroupStep] = true;
                            localCount++;
                        }
                    }
                }
            }
            catch (IndexOutOfRangeException)
            {
                // Recycle block for any end of array errors
            }

            BinsFilled += localCount;
            return false;
        }

        /// <summary>
        /// The add isotopes to exponential profile.
        /// </summary>
        /// <param name="current">The current structure</param>
        /// <param name="probabilitySpace"></param>
        /// <param name="massToDate"></param>
        /// <param name="elementAbundanceLimit">The limit for too little abundance</param>
        /// <returns>repeat if nonzero</returns>
        public bool AddIsotopesExponential(ElementList current, double probabilitySpace, double massToDate, double elementAbundanceLimit)
        {
            double[] abundances = current._abundances; ////	 per-element isotopic abundance array 
            double[] masses = current._masses; ////	 per-element isotopic mass array 

            //// Initial and index for this element's array
            int i = current._tableElementsAllocated - 1;

            double lowMassMult = _lowMassMult;
            double logFactorMult = _logFactorMult;

            // If the first result is unacceptable, stop
            try
            {
                if (abundances[0] <= elementAbundanceLimit)
                {
                    double abundanceAccumulator;
                    while ((abundanceAccumulator = abundances[i]) > elementAbundanceLimit)
                    {
                        // Main Loop - Do for every profile point
                        abundanceAccumulator = probabilitySpace * abundanceAccumulator;
                        var currentMass = massToDate + masses[i--];
                        int position = (int)(Math.Log(currentMass * lowMassMult) * logFactorMult);
                        if (_binAbundances[position] != 0)
                        {
                            _binMasses[position] += currentMass * abundanceAccumulator;
                            _binAbundances[position] += abundanceAccumulator;
                            continue;
                        }

                        _binMasses[position] = currentMass * abundanceAccumulator;
                        _binAbundances[position] = abundanceAccumulator;
                        Bins.BufferGroup[position / FlaggedDataBuffer.BufferGroupStep] = true;
                        BinsFilled++;
                    }

                    return i == current._tableElementsAllocated - 1;
                }

                while (i >= 0)
                {
                    // 1. We are at the bottom of this particular isotope's range
                    // Multiply by the absolute probability of this isotope, 
                    // translate by massToDate,
                    // and get the relevant entry in the profile array.
                    double abundanceAccumulator = abundances[i] * probabilitySpace;

                    // Now add this to the profile array.
                    // Update the index for this isotope level.
                    double currentMass = massToDate + masses[i--];
                    int position = (int)(Math.Log(currentMass * lowMassMult) * logFactorMult);

                    // Overshooting array not checked!
                    if (_binAbundances[position] != 0)
                    {
                        _binMasses[position] += currentMass * abundanceAccumulator;
                        _binAbundances[position] += abundanceAccumulator;
                    }
                    else
                    {
                        _binMasses[position] = currentMass * abundanceAccumulator;
                        _binAbundances[position] = abundanceAccumulator;
                        Bins.BufferGroup[position / FlaggedDataBuffer.BufferGroupStep] = true;
                        BinsFilled++;
                    }
                }
            }
            catch (IndexOutOfRangeException)
            {
                // Recycle block for any end of array errors
            }

            return false;
        }

        /// <summary>
        /// Must be called before binning; the buffer length is the number of profile points times
        /// the divisions when accurate binning is on.
        /// </summary>
        internal void CreateOutputBins(int pointsInProfScan, bool useBufferPooling = false)
        {
            int lengthToUse = AccurateBinning ? pointsInProfScan * BinDivisions : pointsInProfScan;
            Bins = new FlaggedDataBuffer(lengthToUse, useBufferPooling);
            _flaggedDataLength = lengthToUse;
            _flaggedDataBuffer = Bins.Buffer;
            _binAbundances = _flaggedDataBuffer.IntensityArray;       ////	 profile abundance array 
            _binMasses = _flaggedDataBuffer.MassArray;
        }

        /// <summary>
        /// Must be called after BinDivisions and ExponentialScan are set, since both shape the bin
        /// width.
        /// </summary>
        public void Initialize(double factor, double profileLowMass)
        {
            _factor = factor;
            BinsFilled = 0;
            _lowMassLimit = profileLowMass;
            // A zero low mass makes this multiplier infinite.
            _lowMassMult = 1.0 / _lowMassLimit;
            if (AccurateBinning)
            {
                if (ExponentialScan)
                {
                    // Splits a ratio step into equal log steps: a factor of 1.0001 with 4
                    // divisions gives about 1.000025 per bin.
                    _factor = Math.Exp(Math.Log(factor) / BinDivisions);
                }
                else
                {
                    // Linear bins split evenly: 0.01 with 4 divisions gives a width of 0.0025.
                    _factor = factor / BinDivisions;
                }
            }

            _logFactor = Math.Log(_factor);
            _factorMult = 1.0 / _factor;
            _logFactorMult = 1.0 / _logFactor;
        }
    }
}
