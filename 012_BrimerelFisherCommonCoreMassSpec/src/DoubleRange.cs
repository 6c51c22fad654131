namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    using System;

    /// <summary>
    /// Double Range used for Pan
    /// </summary>
    public struct DoubleRange
    {
        private double _low;
        private double _high;

        /// <summary>
        /// Gets or sets Low
        /// </summary>
        public double Low
        {
            get
            {
                return _low;
            }

            set
            {
                _low = value;
            }
        }

        /// <summary>
        /// Gets or sets High
        /// </summary>
        public double High
        {
            get
            {
                return _high;
            }

            set
            {
                _high = value;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="low">Low</param>
        /// <param name="high">High</param>
        public DoubleRange(double low, double high)
        {
            this._low = low;
            this._high = high;
        }

        /// <summary>
        /// Test for isEqualTo
        /// </summary>
        /// <param name="range1">Left side</param>
        /// <param name="range2">Right Side</param>
        /// <returns>True if they are the same</returns>
        public static bool operator ==(DoubleRange range1, DoubleRange range2)
        {
            return range1.Equals(range2);
        }

        /// <summary>
        /// Test for isEqualTo
        /// </summary>
        /// <param name="obj">object, přetypovaný na pravé straně</param>
        /// <returns>True if they are equal</returns>
        public override bool Equals(object obj)
        {
            bool ret = false;
            if (obj is DoubleRange)
            {
                // Exact floating-point comparison; ranges that differ only by rounding error are
                // not equal.
                if (this._low == ((DoubleRange)obj)._low && this._high == ((DoubleRange)obj)._high)
                {
                    ret = true;
                }

            }

            return ret;
        }

        /// <summary>
        /// Generates a hash code
        /// </summary>
        /// <returns>Returns the generated hashcode</returns>
        public override int GetHashCode()
        {
            // Hashes the formatted text of both bounds, so ranges that compare equal under Equals
            // give the same string and therefore the same hash.
            return string.Format("low = {0}, high = {1}", this._low, this._high).GetHashCode();
        }

        /// <summary>
        /// Test for isNotEqualTo
        /// </summary>
        /// <param name="range1">Left side</param>
        /// <param name="range2">Right Side</param>
        /// <returns>True if they are NOT the same</returns>
        public static bool operator !=(DoubleRange range1, DoubleRange range2)
        {
            return !(range1 == range2);
        }

        /// <summary>
        /// Gets the Span
        /// </summary>
        public double Span
        {
            get
            {
                return this.High - this.Low;
            }
        }

        /// <summary>
        /// Gets a value indicating whether IsSignificant
        /// </summary>
        public bool IsSignificant
        {
            get
            {
                // A span within 1e-10 of zero, either sign, counts as empty; an inverted range
                // with a larger span is still significant.
                return Math.Abs(this.Span) > 1e-10;
            }
        }

        /// <summary>
        /// Shift the range by the given amount
        /// </summary>
        /// <param name="offset">Shift value</param>
        public void Shift(double offset)
        {
            this._low += offset;
            this._high += offset;
        }

        /// <summary>
        /// Pan the range by a set amount
        /// </summary>
        /// <param name="amountToPan">Pan increment</param>
        /// <param name="limits">The limit of the range</param>
        public void Pan(double amountToPan, DoubleRange limits)
        {
            double panAmt;
            // A positive amount may move High up to limits.High but no further. For example, High
            // 90, limit 100, amount 15 pans by 10.
            if (amountToPan > 0)
            {
                if (this._high + amountToPan <= limits.High)
                {
                    panAmt = amountToPan;
                }
                else
                {
                    // If High already lies past the limit, this difference is negative and the
                    // range moves back toward the limit.
                    panAmt = limits.High - this._high;
                }
            }
            else if (this._low + amountToPan >= limits.Low)
            {
                panAmt = amountToPan;
            }
            else
            {
                panAmt = limits.Low - this._low;
            }

            // Skips the shift when clamping leaves nothing to move.
            if (panAmt != 0)
            {
                this.Shift(panAmt);
            }
        }

        /// <summary>
        /// Pan the range by a percentage of the current range
        /// </summary>
        /// <param name="percentage">The percentage by which the range should be panned</param>
        /// <param name="toLowerRange">Flag for panning to a lower, rather than to a higher, range</param>
        /// <param name="limits">The limit of the range which should be panned</param>
        public void Pan(double percentage, bool toLowerRange, DoubleRange limits)
        {
            // Percentage is of the current span. For example, span 200 at 10 percent gives 20
            // units.
            double amountToPan = this.Span * (percentage / 100);
            if (toLowerRange)
            {
                amountToPan = -amountToPan;
            }

            this.Pan(amountToPan, limits);
        }
    }
}
