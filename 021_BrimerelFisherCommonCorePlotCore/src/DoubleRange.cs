/*
 * Holds a mutable pair of double ends for a plot axis range, with value equality, span and overlap
 * tests, and shifting clamped to outer limits. Both Pan overloads compute an offset, trim it so
 * the range stays inside the limits, and hand it to Shift, which moves both ends together so the
 * span is kept. A null Range converts to the default (0, 0), which IsEmpty reports as empty.
 */
using System;
using BrimerelFisher.CommonCore.Data.Business;
using BrimerelFisher.CommonCore.Data.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
    // ReSharper disable once InconsistentNaming
    public struct DoubleRange : IRangeAccess
    {
        private double _low;
        private double _high;


        public double Low
        {
            get => this._low;
            set => this._low = value;
        }

        public double High
        {
            get => this._high;
            set => this._high = value;
        }

        public DoubleRange(double low, double high)
        {
            this._low = low;
            this._high = high;
        }

        public static implicit operator DoubleRange(BrimerelFisher.CommonCore.Data.Business.Range range)
        {
            return range == null ? new DoubleRange() : new DoubleRange(range.Low, range.High);
        }

        public DoubleRange(IRangeAccess range)
        {
            if (range == null)
            {
                throw new ArgumentNullException("range");
            }

            this._low = range.Low;
            this._high = range.High;

        }

        public static bool operator ==(DoubleRange range1, DoubleRange range2)
        {
            return range1.Equals(range2);
        }

        /// <summary>
        /// Equality compares both ends exactly; an object of another type is not equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool isEqual = false;
            if (obj is DoubleRange)
            {
                if (this._low == ((DoubleRange)obj)._low
                  && this._high == ((DoubleRange)obj)._high)
                {
                    isEqual = true;
                }
            }
            return isEqual;
        }

        public override int GetHashCode()
        {
            return ("low = " + this._low + ", high = " + this._high).GetHashCode();
        }

        public static bool IsEmpty(DoubleRange range)
        {
            // Only the all-zero default counts as empty; a zero-width range at 5 is not.
            return ((range.High == 0) && (range.Low == 0));
        }

        public static bool operator !=(DoubleRange range1, DoubleRange range2)
        {
            return !(range1 == range2);
        }

        public double Span => this._high - this._low;

        /// <summary>
        /// True when the width, ignoring sign, exceeds 1e-12, so a range with Low above High can
        /// still be significant.
        /// </summary>
        public bool IsSignificant => Math.Abs(this.Span) > 0.000000000001;

        public void Shift(double offset)
        {
            this._low += offset;
            this._high += offset;
        }

        /// <summary>
        /// A positive amount is cut so High reaches at most limits.High, and a negative one so Low
        /// reaches at least limits.Low. Example: [2, 8] within [0, 10] panned by 5 gives offset 10
        /// - 8 = 2, ending at [4, 10].
        /// </summary>
        public void Pan(double amountToPan, DoubleRange limits)
        {
            double newOffset;
            if (amountToPan > 0)
            {
                if (this._high + amountToPan <= limits.High)
                {
                    newOffset = amountToPan;
                }
                else
                {
                    newOffset = limits.High - this._high;
                }
            }
            else
            {
                if (this._low + amountToPan >= limits.Low)
                {
                    newOffset = amountToPan;
                }
                else
                {
                    newOffset = limits.Low - this._low;
                }
            }
            if (newOffset != 0)
            {
                Shift(newOffset);
            }
        }

        public void Pan(double percentage, bool toLowerRange, DoubleRange limits)
        {
            // The percentage is of the current span: span 6 at 50 gives 3, negated toward lower
            // values, then clamped; [2, 8] moved down 50% within [0, 10] stops at [0, 6].
            double offset = this.Span * (percentage / 100);
            if (toLowerRange)
            {
                offset = -offset;
            }
            Pan(offset, limits);
        }

        public bool Overlaps(DoubleRange range)
        {
            // Ends are inclusive, so ranges that only touch at one value count as overlapping.
            return ((Low <= range.High) && (range.Low <= High));
        }
    }
}
