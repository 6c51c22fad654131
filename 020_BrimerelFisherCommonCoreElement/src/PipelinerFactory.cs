using System;

namespace BrimerelFisher.CommonCore.Element
{
    /// <summary>
    /// A factory of concrete Pipeliner instances for an input design.
    /// This differentiates from the basic pipeliner for different reason, all
    /// important to performance. It is possible for the second Pipeliner to publish masses, and
    /// because the must be divided by intensity, maintain intensity and perform the division
    /// at the end of the pipeline. This eliminates everything between pipeliners. We must
    /// never get to local electrons 0, as there is no reason to subsitute. Number of Electrons
    /// 1 is always specfied in simulations, mostly methods are called which assume
    /// the presence of an IDistributionPublisher.
    /// </summary>
    internal static class PipelinerFactory
    {
        /// <summary>
        /// Mass of an electron used to correct the published masses.
        /// </summary>
        private const double ElectronMass = 0.0005484;

        /// <summary>
        /// Pipeliner for a single electron being considered in mass computations.
        /// </summary>
        private class PipelinerOneElectron : IDistributionPublisher
        {
            #region Private fields

            /// <summary>
            /// The starting minimum and maximum are beyond any real mass until PublishBegin sets
            /// the real range.
            /// </summary>
            private double _minMass = 1e50;

            private double _maxMass = -1e50;

            private PatternBinner _bins;

            private double _electronMassMutipler;

            /// <summary>
            /// Flag defining if this delegate needs isotopes to be counted.
            /// </summary>
            public bool CountRequired
            {
                get { return false; }
            }
            #endregion

            #region Properties

            public IPatternBinner Binner { get; set; }

            public double ElectronMassMultiplier
            {
                set { _electronMassMutipler = value; }
            }

            /// <summary>
            /// Sets the mass range.
            /// </summary>
            ///
            /// <param name="lowMass">
            /// The low mass.
            /// </param>
            /// <param name="highMass">
            /// The high mass.
            /// </param>
            public void SetMassRange(double lowMass, double highMass)
            {
                _minMass = lowMass;
                _maxMass = highMass;
            }

            public PublishGroup PublishIsotope
            {
                get
                {
                    // The publish delegate depends on the scan type of the bins, so PublishBegin
                    // must run before this is read.
                    if (_bins.ExponentialScan)
                    {
                        return new PublishGroup(_bins.AddIsotopesExponential);
                    }

                    return new PublishGroup(_bins.AddIsotopesLinear);
                }
            }
            #endregion Properties

            #region Methods

            /// <summary>
            /// Starts the distribution creation for a certain compound composition.
            /// </summary>
            ///
            /// <param name="list"></param>
            /// <param name="count">
            /// Number of isotopes to create. Must be 2 or more.
            /// </param>
            public void PublishBegin(ElementList list, long count)
            {
                var tuple = list.FindMinMax();

                this.SetMassRange(tuple.Item1, tuple.Item2);

                // Bins are made for the mass range of this compound, and each new PublishBegin
                // replaces them.
                this._bins = Binner.CreateBins(_minMass, _maxMass);
            }

            /// <summary>
            /// Concludes to the detail pattern distribution production.
            /// </summary>
            public void PublishEnd()
            {
                FlaggedDataBuffer flaggedBuffer = this._bins.Bins;
                bool[] validityFlags = flaggedBuffer.BufferGroup;
                ProfileBuffer buffer = flaggedBuffer.Buffer;
                double[] massArray = buffer.MassArray;
                double[] intensityArray = buffer.IntensityArray;

                // Each validity flag covers a block of 50 bins, and blocks whose flag is unset are
                // skipped.
                const int CutInLength = 50;
                long bufferLength = flaggedBuffer.Length;
                var bufferPosition = 0;
                var flagPosition = 0;

                while (bufferPosition < bufferLength)
                {
                    if (validityFlags[flagPosition])
                    {
                        for (int i = bufferPosition, limit = Math.Min((int)bufferLength, bufferPosition + CutInLength); i < limit; i++)
                        {
                            // Bins hold intensity-weighted mass sums; dividing by the intensity
                            // gives the mean mass, then the electron mass is removed. Empty bins
                            // are skipped, which avoids dividing by zero.
                            if (intensityArray[i] != 0d)
                            {
                                massArray[i] = (massArray[i] / intensityArray[i]) - _electronMassMutipler;
                            }
                        }
                    }

                    bufferPosition += CutInLength;
                    flagPosition++;
                }

                // Marking the buffer normalized tells later steps the masses are already divided.
                flaggedBuffer.Normalized = true;

                Binner.EndBinning(this._bins);
            }
            #endregion Methods
        }

        /// <summary>
        /// A simpler pipeliner which is a little faster for the usual case of not
        /// having to account for electrons. Called when the electrons are number 0.
        /// Other classes are involved before this callback completes its duty.
        /// </summary>
        private class PipelinerNoElectron : IDistributionPublisher
        {
            private double _minMass = 1e50;

            private double _maxMass = -1e50;

            private PatternBinner _bins;

            /// <summary>
            /// Flag defining if this delegate needs isotopes to be counted.
            /// </summary>
            public bool CountRequired
            {
                get { return false; }
            }

            #region Properties
            public IPatternBinner Binner { get; set; }

            /// <summary>
            /// Sets the mass range.
            /// </summary>
            ///
            /// <param name="lowMass">
            /// The low mass.
            /// </param>
            /// <param name="highMass">
            /// The high mass.
            /// </param>
            public void SetMassRange(double lowMass, double highMass)
            {
                _minMass = lowMass;
                _maxMass = highMass;
            }

            public PublishGroup PublishIsotope
            {
                get
                {
                    if (_bins.ExponentialScan)
                    {
                        return new PublishGroup(_bins.AddIsotopesExponential);
                    }
                    else
                    {
                        return new PublishGroup(_bins.AddIsotopesLinear);
                    }
                }
            }
            #endregion Properties

            #region Methods

            /// <summary>
            /// Starts the distribution creation for a certain compound composition.
            /// </summary>
            ///
            /// <param name="list"></param>
            /// <param name="count">
            /// Number of isotopes to create, only required to return IDistributionPublisher.Results.
            /// </param>
            public void PublishBegin(ElementList list, long count)
            {
                var tuple = list.FindMinMax();

                this.SetMassRange(tuple.Item1, tuple.Item2);

                this._bins = Binner.CreateBins(_minMass, _maxMass);
            }

            /// <summary>
            /// Concludes to the detail pattern distribution production.
            /// </summary>
            public void PublishEnd()
            {
                // With no electrons plain normalization is enough.
                this._bins.Bins.NormalizeBins();

                Binner.EndBinning(this._bins);
            }
            #endregion Methods
        }

        /// <summary>
        /// A pipeliner for a number of electrons which does not conform to the types
        /// listed in the two previous classes.
        /// </summary>
        private class Pipeliner : IDistributionPublisher
        {
            private double _minMass = 1e50;

            private double _maxMass = -1e50;

            private PatternBinner _bins;

            private int _eCnt;

            private double _electronMassMutipler;

            /// <summary>
            /// Flag defining if this delegate needs isotopes to be counted.
            /// </summary>
            public bool CountRequired
            {
                get { return false; }
            }

            #region Properties

            public IPatternBinner Binner { get; set; }

            public int Electrons { get; set; }

            /// <summary>
            /// Sets the mass range.
            /// </summary>
            ///
            /// <param name="lowMass">
            /// The low mass.
            /// </param>
            /// <param name="highMass">
            /// The high mass.
            /// </param>
            public void SetMassRange(double lowMass, double highMass)
            {
                _minMass = lowMass;
                _maxMass = highMass;
            }

            public PublishGroup PublishIsotope
            {
                get
                {
                    if (_bins.ExponentialScan)
                    {
                        return new PublishGroup(_bins.AddIsotopesExponential);
                    }

                    return new PublishGroup(_bins.AddIsotopesLinear);
                }
            }
            #endregion Properties

            #region Methods

            /// <summary>
            /// Starts the distribution creation for a certain compound composition.
            /// </summary>
            ///
            /// <param name="list"></param>
            /// <param name="count">
            /// Number of isotopes to create. Must be 2 or more.
            /// </param>
            public void PublishBegin(ElementList list, long count)
            {
                var tuple = list.FindMinMax();

                this.SetMassRange(tuple.Item1, tuple.Item2);

                // _eCnt must be nonzero, which Create ensures by sending counts 0 and 1 elsewhere.
                _eCnt = Math.Abs(this.Electrons);
                _electronMassMutipler = this.Electrons * ElectronMass;
                this._bins = Binner.CreateBins(_minMass, _maxMass);
            }

            /// <summary>
            /// Concludes to the detail pattern distribution production.
            /// </summary>
            public void PublishEnd()
            {
                FlaggedDataBuffer flaggedBuffer = this._bins.Bins;
                bool[] validityFlags = flaggedBuffer.BufferGroup;
                ProfileBuffer buffer = flaggedBuffer.Buffer;
                long bufferLength = flaggedBuffer.Length;
                double[] massArray = buffer.MassArray;
                double[] intensityArray = buffer.IntensityArray;
                double electrcnDivid = 1.0d / _eCnt;

                const int CutInLength = 50;
                var bufferPosition = 0;
                var flagPosition = 0;

                while (bufferPosition < bufferLength)
                {
                    if (validityFlags[flagPosition])
                    {
                        for (int i = bufferPosition, limit = Math.Min((int)bufferLength, bufferPosition + CutInLength); i < limit; i++)
                        {
                            if (intensityArray[i] != 0d)
                            {
                                // Corrects the electron mass, then divides by the electron count;
                                // e.g. with 2 electrons a mean mass of 1000.0010968 becomes
                                // (1000.0010968 - 0.0010968) / 2 = 500.
                                massArray[i] = ((massArray[i] / intensityArray[i]) - _electronMassMutipler) * electrcnDivid;
                            }
                        }
                    }

                    bufferPosition += CutInLength;
                    flagPosition++;
                }

                flaggedBuffer.Normalized = true;

                this.Binner.EndBinning(this._bins);
            }
            #endregion Methods
        }

        /// <summary>
        /// Create and prime a pipeliner.
        /// </summary>
        ///
        /// <param name="binner">
        /// The patter binning delegate.
        /// </param>
        /// <param name="electrons">
        /// The electron count the pipeliner should be taking into account.
        /// note: sign of electrons is used to decide if plarity should be taken into account.
        /// </param>
        public static IDistributionPublisher Create(IPatternBinner binner, int electrons)
        {
            int absElectrons = Math.Abs(electrons);
            double electronMassMultiplier = electrons * ElectronMass;

            // Counts 0 and 1 get pipeliners with no per-bin division; every other count takes the
            // general form, which divides masses by the count.
            if (absElectrons == 1)
            {
                return new PipelinerFactory.PipelinerOneElectron()
                {
                    Binner = binner,
                    ElectronMassMultiplier = electronMassMultiplier
                };
            }
            else if (absElectrons == 0)
            {
                return new PipelinerFactory.PipelinerNoElectron() { Binner = binner };
            }
            else
            {
                return new PipelinerFactory.Pipeliner()
                {
                    Binner = binner,
                    Electrons = electrons
                };
            }
        }
    }
}
