/*
 * Value type for one plotted peak: position, intensity, base peak mass, scan position and a short
 * bit set. Seven boolean properties each read or change one bit of Flags. Equality compares all
 * five stored values exactly, with == and != going through Equals.
 */
namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    public struct PeaksPoint
    {
        /// <summary>
        /// Each mask is a distinct single bit from 1 to 64, so the seven flags never overlap, and
        /// bits above 64 are not touched by any property.
        /// </summary>
        private const short LabelFragmentedMask = 1;
        private const short LabelMergedMask = 2;
        private const short LabelReferenceMask = 4;
        private const short LabelExceptionMask = 8;
        private const short LabelModifiedMask = 16;
        private const short LabelSaturatedMask = 32;
        private const short LabelLockPeakMask = 64;

        public double Position { get; set; }
        public double Intensity { get; set; }

        public double BasePeakMass { get; set; }
        public int ScanPosition { get; set; }
        /// <summary>
        /// Because PeaksPoint is a struct, setting a flag property changes only the variable it is
        /// called on, not other copies.
        /// </summary>
        public short Flags { get; set; }

        public bool Saturated
        {
            get
            {
                return (Flags & LabelSaturatedMask) != 0;
            }
            set
            {
                // Setting ORs the bit in and clearing ANDs with its complement, leaving the other
                // bits alone. Example: from 0, Saturated = true gives 32, Merged = true gives 34,
                // and Saturated = false gives 2.
                if (value)
                {
                    Flags |= LabelSaturatedMask;
                }
                else
                {
                    Flags &= ~LabelSaturatedMask;
                }
            }
        }

        public bool Fragmented
        {
            get
            {
                return (Flags & LabelFragmentedMask) != 0;
            }
            set
            {
                if (value)
                {
                    Flags |= LabelFragmentedMask;
                }
                else
                {
                    Flags &= ~LabelFragmentedMask;
                }
            }
        }

        public bool Merged
        {
            get
            {
                return (Flags & LabelMergedMask) != 0;
            }
            set
            {
                if (value)
                {
                    Flags |= LabelMergedMask;
                }
                else
                {
                    Flags &= ~LabelMergedMask;
                }
            }
        }

        public bool Exception
        {
            get
            {
                return (Flags & LabelExceptionMask) != 0;
            }
            set
            {
                if (value)
                {
                    Flags |= LabelExceptionMask;
                }
                else
                {
                    Flags &= ~LabelExceptionMask;
                }
            }
        }

        public bool Reference
        {
            get
            {
                return (Flags & LabelReferenceMask) != 0;
            }
            set
            {
                if (value)
                {
                    Flags |= LabelReferenceMask;
                }
                else
                {
                    Flags &= ~LabelReferenceMask;
                }
            }
        }

        public bool Modified
        {
            get
            {
                return (Flags & LabelModifiedMask) != 0;
            }
            set
            {
                if (value)
                {
                    Flags |= LabelModifiedMask;
                }
                else
                {
                    Flags &= ~LabelModifiedMask;
                }
            }
        }

        public bool LockPeak
        {
            get
            {
                return (Flags & LabelLockPeakMask) != 0;
            }
            set
            {
                if (value)
                {
                    Flags |= LabelLockPeakMask;
                }
                else
                {
                    Flags &= ~LabelLockPeakMask;
                }
            }
        }

        /// <summary>
        /// Both operators call Equals(object), so the second operand is boxed and the same five
        /// fields are compared.
        /// </summary>
        public static bool operator ==(PeaksPoint peaksPoint1, PeaksPoint peaksPoint2)
        {
            return peaksPoint1.Equals(peaksPoint2);
        }

        public override bool Equals(object obj)
        {
            if (obj is PeaksPoint)
            {
                var pp2 = (PeaksPoint) obj;

				// Doubles are compared with ==, so values must match exactly; no tolerance is
				// applied.
				return Position == pp2.Position && Intensity == pp2.Intensity && BasePeakMass == pp2.BasePeakMass && ScanPosition == pp2.ScanPosition && Flags == pp2.Flags;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Hashes the joined ToString text of the five fields, so equal points produce equal
            // strings, and therefore equal hashes, under one culture.
            return (string.Empty + Position.ToString() + Intensity.ToString() + BasePeakMass.ToString() + ScanPosition.ToString() + Flags.ToString()).GetHashCode();
        }

        public static bool operator !=(PeaksPoint peaksPoint1, PeaksPoint peaksPoint2)
        {
            return !peaksPoint1.Equals(peaksPoint2);
        }
    }
}
