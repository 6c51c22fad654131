using System;

namespace BrimerelFisher.CommonCore.Element
{
    /// <summary>
    /// Implements the <see cref="IDistributionPublisher"/> interface to
    /// publish a distribution for a compound into an array of points.
    /// </summary>
    ///
    /// <seealso cref="IDistributionPublisher"/>
    internal class PatternPointPublisher : IDistributionPublisher
    {
        /// <summary>
        /// The simulated pattern.
        /// </summary>
        private PatternPoint[] _simulatedPattern;

        /// <summary>
        /// The ions of compound.
        /// </summary>
        private long _ionsOfCompound;

        /// <summary>
        /// The counting limit.
        /// </summary>
        private long _countingLimit;

        /// <summary>
        /// Flag stating if the isotope counting apparatus needs to be armed.
        /// </summary>
        public bool CountRequired
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets the isotope delegate.
        /// </summary>
        ///
        /// <value>
        /// The isotope delegate.
        /// </value>
        public PublishGroup PublishIsotope
        {
            get
            {
                return new PublishGroup(this.MyPublisher);
            }
        }

        /// <summary>
        /// Concludes to the detail pattern distribution production.
        /// </summary>
        public void PublishEnd()
        {
        }

        /// <summary>
        /// Gets a count of the number of ions in the distribution.
        /// </summary>
        ///
        /// <value>
        /// The count of publications.
        /// </value>
        public long Ions
        {
            get
            {
                return this._ionsOfCompound;
            }
        }

        /// <summary>
        /// Starts the distribution creation for a certain compound composition.
        /// </summary>
        ///
        /// <exception cref="ArgumentException">
        /// Thrown when one or more arguments have unsupported or illegal values.
        /// </exception>
        ///
        /// <param name="list">
        /// ElementList which defines the compound being distributed.
        /// </param>
        /// <param name="count">
        /// Number of isotopes to create. Must be greater than zero.
        /// </param>
        public void PublishBegin(ElementList list, long count)
        {
            if (count <= 0)
            {
                throw new ArgumentException("Number of isotopes to create must be greater than zero", "count");
            }

            this._countingLimit = count;
            this._simulatedPattern = new PatternPoint[count];
            this._ionsOfCompound = 0;
        }

        /// <summary>
        /// Gets the results.
        /// </summary>
        ///
        /// <value>
        /// The results.
        /// </value>
        public PatternPoint[] Results
        {
            get { return this._simulatedPattern; }
        }

        /// <summary>
        /// An isotope delegate.
        /// </summary>
        ///
        /// <param name="current">
        /// The information about the distribution as it stands.
        /// </param>
        /// <param name="probabilitySpace">
        /// The probability space.
        /// </param>
        /// <param name="massToDate">
        /// The mass.
        /// </param>
        /// <param name="elementAbundanceLimit">
        /// The abundance at or below which isotopes are not published.
        /// </param>
        /// <returns>
        /// true when the counting limit has been reached.
        /// </returns>
        public bool MyPublisher(ElementList current, double probabilitySpace, double massToDate, double elementAbundanceLimit)
        {
            // Reads the last-level tables of the element list directly and publishes them from the
            // highest index down.
            double[] abunds = current._abundances;
            double[] masses = current._masses;
            int cnt = current._tableElementsAllocated - 1;
            // Keeps 6 slots of headroom so a batch of five writes can never pass the end of the
            // allocated array.
            long limit = this._countingLimit - 6;

            // just keep taking 5 until we fall off the bounds or drop to an abundance we know
            // would prevent us from reaching the limit.
            while (cnt >= 5 && abunds[cnt - 5] > elementAbundanceLimit && this._ionsOfCompound < limit)
            {
                // take 5 at a time as a gamble.
                this._simulatedPattern[this._ionsOfCompound].Abundance = probabilitySpace * abunds[cnt];
                this._simulatedPattern[this._ionsOfCompound++].Mass = massToDate + masses[cnt--];
                this._simulatedPattern[this._ionsOfCompound].Abundance = probabilitySpace * abunds[cnt];
                this._simulatedPattern[this._ionsOfCompound++].Mass = massToDate + masses[cnt--];
                this._simulatedPattern[this._ionsOfCompound].Abundance = probabilitySpace * abunds[cnt];
                this._simulatedPattern[this._ionsOfCompound++].Mass = massToDate + masses[cnt--];
                this._simulatedPattern[this._ionsOfCompound].Abundance = probabilitySpace * abunds[cnt];
                this._simulatedPattern[this._ionsOfCompound++].Mass = massToDate + masses[cnt--];
                this._simulatedPattern[this._ionsOfCompound].Abundance = probabilitySpace * abunds[cnt];
                this._simulatedPattern[this._ionsOfCompound++].Mass = massToDate + masses[cnt--];
            }

            while (cnt >= 0)
            {
                double ab = abunds[cnt];

                // Written as !(ab > limit) so a NaN abundance also stops publication.
                if (!(ab > elementAbundanceLimit))
                {
                    // abundance has crashed, skip the rest, we are not going to achieve the count
                    // as defined, but it is not practical to do so.
                    break;
                }

                this._simulatedPattern[this._ionsOfCompound].Abundance = probabilitySpace * ab;
                this._simulatedPattern[this._ionsOfCompound++].Mass = massToDate + masses[cnt];

                // Returning true tells the distribution builder that the counting limit has been
                // reached.
                if (this._ionsOfCompound >= this._countingLimit)
                {
                    return true;
                }

                cnt--;
            }

            return this._ionsOfCompound >= this._countingLimit;
        }
    }
}
