using System;
using BrimerelFisher.CommonCore.Data.Business;

namespace BrimerelFisher.CommonCore.Element
{
    /// <summary>
    /// Two-way data structure which holds details of the distance between isotope
    /// patterns, which can be returned by the distance metric calculation routines
    /// </summary>
    public class SdSpectrumDistanceDetails
    {
        /// <summary>
        /// Fixed at construction; every per-packet array has this length, and indexes outside 0 to
        /// NumberPackets-1 throw.
        /// </summary>
        private readonly int _numPackets;
        private readonly int[] _packetMode;
        private readonly int[] _originalDataIndex;
        private readonly double[] _theoreticalMass;
        private readonly double[] _deltaMass;
        private readonly double[] _deltaIntPcnt;
        private readonly double[] _distanceFullWeight;
        private readonly double[] _weight;
        private readonly double[] _contributionPercent;
        private readonly PacketMatchMode[] _packetMatchMode;
        /// <summary>
        /// The mass and intensity parts of the distance are kept separately so each contribution
        /// can be inspected.
        /// </summary>
        private readonly double[] _distanceMass;                // Logging: Having a look at our delta mass penalty: To see what it contributes to "distance" 
        private readonly double[] _distanceIntensity;
        private readonly double[] _expectedSn;
        private readonly MassIntensityBounds[] _expectationRect;
        /// <summary>
        /// The measured intensity and the ion-statistics variation are the parts the intensity
        /// contribution is built from, kept for inspection.
        /// </summary>
        private readonly double[] _measuredIntensityAbs;             // Logging:  Breaking down the intensity contribution to its constituent parts
        private readonly double[] _ionStatisticalIntensityVariationAbs;
        private int _matchedWithNoPenalty;
        
        /// <summary>
        /// Returns the mode of the theoretical packet that was used as a comparison source
        /// </summary>
        /// <param name="ii">Index of packet comparison</param>
        /// <returns>1 for centroid or 2 for profile</returns>
        public int PacketMode( int ii )
        {
            return _packetMode[ii];
        }
        
        /// <summary>
        /// Return the index to the combined data array of the data packet in the measured data that we compared 
        /// </summary>
        /// <param name="ii">Index of packet comparison</param>
        /// <returns>Index to combined data packet</returns>
        public int OriginalDataIndex( int ii )
        {
            return _originalDataIndex[ii];
        }

        /// <summary>
        /// Setters are internal and overloaded by name with the public getters, so only this
        /// assembly fills in the details and outside callers can only read them.
        /// </summary>
        internal void PacketMode(int ii, int value)
        {
            _packetMode[ii] = value;
        }

        internal void OriginalDataIndex(int ii, int value)
        {
            _originalDataIndex[ii] = value;
        }

        /// <summary>Gets the number packets.
        /// Returns the hard and fixed number of data entries in this data structure, not the number that this object was given data for.
        /// </summary>
        public int NumberPackets => _numPackets;

        /// <summary>
        /// Gets or sets the offset amu.
        /// </summary>
        public double OffsetAmu { get; set; }

        /// <summary>
        /// Gets or sets the pattern distance.
        /// </summary>
        public double PatternDistance { get; set; }

        /// <summary>
        /// Gets or sets the threshold theory percent.
        /// </summary>
        public double ThresholdTheoryPercent { get; set; }

        /// <summary>
        /// Gets or sets the norm factor measured.
        /// </summary>
        public double NormFactorMeasured { get; set; }

        /// <summary>
        /// Gets or sets the norm factor theory.
        /// </summary>
        public double NormFactorTheory { get; set; }

        /// <summary>
        /// Gets the theoretical mass.
        /// </summary>
        /// <param name="index">
        /// The index.
        /// </param>
        /// <returns>
        /// The theoretical mass.
        /// </returns>
        public double TheoreticalMass( int index )
        {
            return _theoreticalMass[index];
        }

        internal void TheoreticalMass(int index, double mass)
        {
            _theoreticalMass[index] = mass;
        }

        /// <summary>
        /// Gets the delta mass.
        /// </summary>
        /// <param name="index">
        /// The index.
        /// </param>
        /// <returns>
        /// The delta mass.
        /// </returns>
        public double DeltaMass(int index)
        {
            return _deltaMass[index];
        }

        internal void DeltaMass(int index, double value)
        {
            _deltaMass[index] = value;
        }

        /// <summary>
        /// Gets the delta int percent.
        /// </summary>
        /// <param name="index">
        /// The index.
        /// </param>
        /// <returns>
        /// The delta int percent.
        /// </returns>
        public double DeltaIntPercent(int index)
        {
            return _deltaIntPcnt[index];
        }

        internal void DeltaIntPercent(int index, double value)
        {
            _deltaIntPcnt[index] = value;
        }

        /// <summary>
        /// Gets the full weight.
        /// </summary>
        /// <param name="index">
        /// The index.
        /// </param>
        /// <returns>
        /// The full weight.
        /// </returns>
        public double DistanceFullWeight(int index)
        {
            return _distanceFullWeight[index];
        }

        internal void DistanceFullWeight(int index, double value)
        {
            _distanceFullWeight[index] = value;
        }

        /// <summary>
        /// Gets the weight.
        /// </summary>
        /// <param name="index">
        /// The index.
        /// </param>
        /// <returns>
        /// The weight.
        /// </returns>
        public double Weight(int index)
        {
            return _weight[index];
        }

        internal void Weight(int index, double weight)
        {
            _weight[index] = weight;
        }

        /// <summary>
        /// Gets the contribution percent.
        /// </summary>
        /// <param name="index">
        /// The index.
        /// </param>
        /// <returns>
        /// The contribution percent.
        /// </returns>
        public double ContributionPercent(int index)
        {
            return _contributionPercent[index];
        }

        internal void ContributionPercent(int index, double value)
        {
            _contributionPercent[index] = value;
        }

        /// <summary>
        /// Gets the distance mass.
        /// </summary>
        /// <param name="index">
        /// The index.
        /// </param>
        /// <returns>
        /// The distance mass.
        /// </returns>
        public double DistanceMass(int index)
        {
            return _distanceMass[index];
        }

        internal void DistanceMass(int index, double value)
        {
            _distanceMass[index] = value;
        }

        /// <summary>
        /// Gets the distance intensity.
        /// </summary>
        /// <param name="index">
        /// The index.
        /// </param>
        /// <returns>
        /// The distance intensity.
        /// </returns>
        public double DistanceIntensity(int index)
        {
            return _distanceIntensity[index];
        }

        internal void DistanceIntensity(int index, double value)
        {
            _distanceIntensity[index] = value;
        }

        /// <summary>
        /// Gets the expectation rect.
        /// </summary>
        /// <param name="index">
        /// The index.
        /// </param>
        /// <returns>
        /// The expectation rect.
        /// </returns>
        public MassIntensityBounds ExpectationRect(int index)
        {
            return _expectationRect[index];
        }

        internal void ExpectationRect(int index, MassIntensityBounds value)
        {
            _expectationRect[index] = value;
        }

        /// <summary>
        /// Gets the expected sn.
        /// </summary>
        /// <param name="index">
        /// The index.
        /// </param>
        /// <returns>
        /// The expected sn.
        /// </returns>
        public double ExpectedSn(int index)
        {
            return _expectedSn[index];
        }

        /// <summary>
        /// Named differently from the getter, unlike the other internal setters.
        /// </summary>
        internal void SetExpectedSn(int index, double value)
        {
            _expectedSn[index] = value;
        }
        
        /// <summary>
        /// Gets or sets the matched with no penalty.
        /// </summary>
        public int MatchedWithNoPenalty
        {
            get { return _matchedWithNoPenalty; }
            set { _matchedWithNoPenalty = value; }
        }

        /// <summary>
        /// Gets the matched with penalty.
        /// </summary>
        public int MatchedWithPenalty => _numPackets - _matchedWithNoPenalty;

        /// <summary>
        /// Gets the measured int abs.
        /// </summary>
        /// <param name="index">
        /// The index.
        /// </param>
        /// <returns>
        /// The measured int abs.
        /// </returns>
        public double MeasuredIntAbs( int index )
        {
            return _measuredIntensityAbs[index];
        }

        internal void MeasuredIntAbs(int index, double value)
        {
            _measuredIntensityAbs[index] = value;
        }

        /// <summary>
        /// Gets the packet match mode.
        /// </summary>
        /// <param name="index">
        /// The index.
        /// </param>
        /// <returns>
        /// The packet match mode.
        /// </returns>
        public PacketMatchMode PacketMatchMode( int index )
        {
            return _packetMatchMode[index];
        }

        internal void PacketMatchMode(int index, PacketMatchMode value)
        {
            _packetMatchMode[index] = value;
        }

        /// <summary>
        /// Gets the ion statistical intensity variation abs.
        /// </summary>
        /// <param name="index">
        /// The index.
        /// </param>
        /// <returns>
        /// The ion statistical intensity variation abs.
        /// </returns>
        public double IonStatisticalIntensityVariationAbs( int index )
        {
            return _ionStatisticalIntensityVariationAbs[index];
        }

        internal void IonStatisticalIntensityVariationAbs(int index, double value)
        {
            _ionStatisticalIntensityVariationAbs[index] = value;
        }

        /// <summary>
        /// Instantiates a new instance of the <see cref="SdSpectrumDistanceDetails"/> class.
        /// </summary>
        /// <param name="numberOfEntries">
        /// The number of entries.
        /// </param>
        public SdSpectrumDistanceDetails( int numberOfEntries )
        {
            // All arrays are allocated here at the same length, and the values default to zero
            // until the calculation fills them in.
            _numPackets = numberOfEntries;
            _packetMode = new int[_numPackets];
            _originalDataIndex = new int[_numPackets];
            _theoreticalMass = new double[_numPackets];
            _deltaMass = new double[_numPackets];
            _deltaIntPcnt = new double[_numPackets];
            _distanceMass = new double[_numPackets];
            _distanceIntensity = new double[_numPackets];
            _distanceFullWeight = new double[_numPackets];
            _weight = new double[_numPackets];
            _contributionPercent = new double[_numPackets];
            _measuredIntensityAbs = new double[_numPackets];
            _packetMatchMode = new PacketMatchMode[_numPackets];
            _expectedSn = new double[_numPackets];
            _expectationRect = new MassIntensityBounds[_numPackets];
            _ionStatisticalIntensityVariationAbs = new double[_numPackets];
        }
    }
}
