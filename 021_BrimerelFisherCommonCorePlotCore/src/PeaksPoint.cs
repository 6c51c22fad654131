namespace BrimerelFisher.CommonCore.PlotCore
{
    using System.Xml.Serialization;
    using BrimerelFisher.CommonCore.Data;

    /// <summary>
    /// The peaks point.
    /// </summary>
    public struct PeaksPoint
    {
        // The values are used for serialization
        /// <summary>
        /// Gets or sets the the value along the X axis, normally a frequency.
        /// </summary>
        /// <value>The value of the X.</value>
        public double Position { get; set; }

        /// <summary>
        /// Gets or sets the value along the Y axis, normally a time.
        /// </summary>
        /// <value>The value of the Y.</value>
        public double Intensity { get; set; }

        /// <summary>
        /// Gets or sets the base peak mass.
        /// </summary>
        /// <value>The base peak mass.</value>
        public double BasePeakMass { get; set; }

        /// <summary>
        /// Gets or sets the scan position.
        /// </summary>
        /// <value>The scan position.</value>
        public int ScanPosition { get; set; }

        /// <summary>
        /// Gets or sets the peak flags.
        /// </summary>
        /// <value>The peak flags.</value>
        public PeakOptions PeakFlags { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [saturated].
        /// </summary>
        /// <value><c>true</c> if [saturated]; otherwise, <c>false</c>.</value>
        [XmlIgnore]
        public bool Saturated
        {
            get
            {
                // Each flag property tests, sets or clears a single PeakOptions bit and leaves all
                // other bits as they are.
                return (this.PeakFlags & PeakOptions.Saturated) > 0;
            }

            // Because PeaksPoint is a struct, setting a flag on a copy (for example one returned
            // by an indexer) does not change the stored point.
            set
            {
                if (value)
                {
                    this.PeakFlags |= PeakOptions.Saturated;
                }
                else
                {
                    this.PeakFlags &= ~PeakOptions.Saturated;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [fragmented].
        /// </summary>
        /// <value><c>true</c> if [fragmented]; otherwise, <c>false</c>.</value>
        [XmlIgnore]
        public bool Fragmented
        {
            get
            {
                return (this.PeakFlags & PeakOptions.Fragmented) > 0;
            }

            set
            {
                if (value)
                {
                    this.PeakFlags |= PeakOptions.Fragmented;
                }
                else
                {
                    this.PeakFlags &= ~PeakOptions.Fragmented;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [merged].
        /// </summary>
        /// <value><c>true</c> if [merged]; otherwise, <c>false</c>.</value>
        [XmlIgnore]
        public bool Merged
        {
            get
            {
                return (this.PeakFlags & PeakOptions.Merged) > 0;
            }

            set
            {
                if (value)
                {
                    this.PeakFlags |= PeakOptions.Merged;
                }
                else
                {
                    this.PeakFlags &= ~PeakOptions.Merged;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether <see cref="PeakOptions"/> exception occurred while computing this point.
        /// </summary>
        /// <value><c>true</c> if exception occured; otherwise, <c>false</c>.</value>
        [XmlIgnore]
        public bool Exception
        {
            get
            {
                return (this.PeakFlags & PeakOptions.Exception) > 0;
            }

            set
            {
                if (value)
                {
                    this.PeakFlags |= PeakOptions.Exception;
                }
                else
                {
                    this.PeakFlags &= ~PeakOptions.Exception;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether peak is reference and should be drawn differently.
        /// </summary>
        /// <value><c>true</c> if reference peak; otherwise, <c>false</c>.</value>
        [XmlIgnore]
        public bool Reference
        {
            get
            {
                return (this.PeakFlags & PeakOptions.Reference) > 0;
            }

            set
            {
                if (value)
                {
                    this.PeakFlags |= PeakOptions.Reference;
                }
                else
                {
                    this.PeakFlags &= ~PeakOptions.Reference;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether peak is modified and should be drawn differently.
        /// </summary>
        /// <value><c>true</c> if modified peak; otherwise, <c>false</c>.</value>
        [XmlIgnore]
        public bool Modified
        {
            get { return (this.PeakFlags & PeakOptions.Modified) > 0; }
            set { if (value) this.PeakFlags |= PeakOptions.Modified; else this.PeakFlags &= ~PeakOptions.Modified; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show the yield sign when not showing stick.
        /// </summary>
        /// <value><c>true</c> if Yield; otherwise, <c>false</c>.</value>
        [XmlIgnore]
        public bool LockPeak
        {
            get
            {
                return (this.PeakFlags & PeakOptions.Lock) > 0;
            }

            set
            {
                if (value)
                {
                    this.PeakFlags |= PeakOptions.Lock;
                }
                else
                {
                    this.PeakFlags &= ~PeakOptions.Lock;
                }
            }
        }

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="peaksPoint1">The peaks point 1.</param>
        /// <param name="peaksPoint2">The peaks point 2.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator ==(PeaksPoint peaksPoint1, PeaksPoint peaksPoint2)
        {
            // Equality compares all five stored fields exactly, including the whole flag value, so
            // two points differing only in one flag are unequal.
            return peaksPoint1.Equals(peaksPoint2);
        }

        /// <summary>Determines whether the specified <see cref="object"/> is equal to the current <see cref="PeaksPoint"/>.</summary>
        /// <param name="obj">The <see cref="object"/> to compare with the current <see cref="PeaksPoint"/>.</param>
        /// <returns>
        ///     <c>true</c> if the specified <see cref="object"/> is equal to the current <see cref="PeaksPoint"/>; otherwise,
        ///     <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (obj is PeaksPoint)
            {
                PeaksPoint peaksPoint = (PeaksPoint)obj;
                // Doubles are compared with ==, so a NaN field makes a point unequal even to
                // itself.
                return this.Position == peaksPoint.Position && this.Intensity == peaksPoint.Intensity && this.BasePeakMass == peaksPoint.BasePeakMass
                       && this.ScanPosition == peaksPoint.ScanPosition && this.PeakFlags == peaksPoint.PeakFlags;
            }

            return false;
        }

        /// <summary>The get hash code.</summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            // The hash is built from the concatenated text of the same fields Equals compares, so
            // equal points give equal hashes; the text uses the current culture's number format,
            // but it stays the same within one process.
            return (string.Empty + this.Position + this.Intensity + this.BasePeakMass + this.ScanPosition + this.PeakFlags).GetHashCode();
        }

        /// <summary>
        /// Implements the operator !=
        /// .
        /// </summary>
        /// <param name="peaksPoint1">The peaks point 1.</param>
        /// <param name="peaksPoint2">The peaks point 2.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator !=(PeaksPoint peaksPoint1, PeaksPoint peaksPoint2)
        {
            return !peaksPoint1.Equals(peaksPoint2);
        }
    }
}
