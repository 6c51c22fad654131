using System.Text;
using BrimerelFisher.CommonCore.PlotCore.Properties;

using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// Represents a peak.
    /// </summary>
    public class BioPeak
    {
        #region Static variables
        /// <summary>
        /// Gets or sets the maximum number of mass colors.
        /// </summary>
        public static int MaxMassColors { get; set; } = 16;

        /// <summary>
        /// Gets or sets the maximum number of peak colors.
        /// </summary>
        public static int MaxColorPeakCount { get; set; } = 200;

        #endregion

#region Private variables
        /// <summary>
        /// These are structs, so the constructors can set fields on them directly; through a
        /// property only a copy would change.
        /// </summary>
        private BioPeakPoint _left;
        private BioPeakPoint _apex;
        private BioPeakPoint _right;
#endregion

#region Public properties
        /// <summary>
        /// Gets or sets the left part of the peak.
        /// </summary>
        public BioPeakPoint Left
        {
            get => _left;
            set => _left = value;
        }

        /// <summary>
        /// Gets or sets the top of the peak.
        /// </summary>
        public BioPeakPoint Apex
        {
            get => _apex;
            set => _apex = value;
        }

        /// <summary>
        /// Gets or sets the right part of the peak.
        /// </summary>
        public BioPeakPoint Right
        {
            get => _right;
            set => _right = value;
        }

        /// <summary>
        /// Gets or sets the colour index of this peak.
        /// </summary>
        public int ColorIndex { get; set; }

        /// <summary>
        /// Gets or sets the charge.
        /// </summary>
        public int Charge { get; set; }

        /// <summary>
        /// Gets or sets a flag indicating whether to show the charge on the peak.
        /// </summary>
        public bool ShowCharge { get; set; }

        /// <summary>
        /// Gets or sets a flag indicating whether to show the color for this peak.
        /// </summary>
        public bool ShowColor { get; set; }

        /// <summary>
        /// Gets or sets a flag indicating whether to show the label.
        /// </summary>
        public bool ShowLabel { get; set; }

        /// <summary>
        /// Gets or sets the label.
        /// </summary>
        public string Label { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the width of the line drawn for the peak.
        /// </summary>
        public double Thickness { get; set; } = 1;

        /// <summary>
        /// Gets or sets the dash style of the line drawn for the peak; null is solid.
        /// </summary>
        public PlotDashStyle TraceDashStyle { get; set; }

        /// <summary>
        /// Gets or sets the culture the mass is written in.
        /// </summary>
        public IFormatProvider FormatProvider { get; set; }

        /// <summary>
        /// Gets or sets whether the first label line is drawn as a formula (sub and superscripts).
        /// </summary>
        public bool UseFormulaFormat { get; set; }

#endregion

#region Construction
        /// <summary>
        /// Creates a new instance of this class from the attributes of its left, apex, and right points.
        /// </summary>
        /// <param name="leftMass">The mass of the left part of the peak.</param>
        /// <param name="leftIntensity">The intensity of the left part of the peak.</param>
        /// <param name="leftBase">The baseline of the left part of the peak.</param>
        /// <param name="apexMass">The mass of the apex of the peak.</param>
        /// <param name="apexIntensity">The intensity of the apex of the peak.</param>
        /// <param name="apexBase">The baseline of the apex of the peak.</param>
        /// <param name="rightMass">The mass of the right part of the peak.</param>
        /// <param name="rightIntensity">The intensity of the right part of the peak.</param>
        /// <param name="rightBase">The baseline of the right part of the peak.</param>
        public BioPeak(double leftMass, double leftIntensity, double leftBase, double apexMass, double apexIntensity, double apexBase, double rightMass, double rightIntensity, double rightBase)
        {
            _left.Mass = leftMass;
            _left.Intensity = leftIntensity;
            _left.BaseForPoint = leftBase;
            
            _apex.Mass = apexMass;
            _apex.Intensity = apexIntensity;
            _apex.BaseForPoint = apexBase;

            _right.Mass = rightMass;
            _right.Intensity = rightIntensity;
            _right.BaseForPoint = rightBase;
        }

        /// <summary>
        /// Creates a new instance of this class, based on the attributes of another peak.
        /// </summary>
        /// <param name="bioPeak">The peak to examine.</param>
        public BioPeak(BioPeak bioPeak)
        {
            _left.Mass = bioPeak.Left.Mass;
            _left.Intensity = bioPeak.Left.Intensity;
            _left.BaseForPoint = bioPeak.Left.BaseForPoint;

            _apex.Mass = bioPeak.Apex.Mass;
            _apex.Intensity = bioPeak.Apex.Intensity;
            _apex.BaseForPoint = bioPeak.Apex.BaseForPoint;

            _right.Mass = bioPeak.Right.Mass;
            _right.Intensity = bioPeak.Right.Intensity;
            _right.BaseForPoint = bioPeak.Right.BaseForPoint;

            Charge = bioPeak.Charge;

            ColorIndex = bioPeak.ColorIndex;
            Label = bioPeak.Label;

            ShowCharge = bioPeak.ShowCharge;
            ShowColor = bioPeak.ShowColor;
            ShowLabel = bioPeak.ShowLabel;
        }
        #endregion

#region Equality

        /// <summary>
        /// Determines if two objects are of the same type, and are equal in value.
        /// </summary>
        /// <param name="obj">The object to test.</param>
        /// <returns>True if the object tested is of the same type, and equal in value to this instance.</returns>
        public override bool Equals(object obj)
        {
            BioPeak rightPoint;
            rightPoint = obj as BioPeak;
            if (rightPoint == null)
            {
                return false;
            }

            // Delegates to operator ==, which compares every field, not identity.
            return this == rightPoint;
        }

        /// <summary>
        /// Indicates whether two <see cref="BioPeak"/> objects are equal or not equal.
        /// </summary>
        /// <param name="data1">The first value to compare.</param>
        /// <param name="data2">The second value to compare.</param>
        /// <returns>True if the two values are equal.</returns>
        public static bool operator ==(BioPeak data1, BioPeak data2)
        {
            //** PROCEDURE BEGIN **
            if (Equals(null, data1) && Equals(null, data2))
            {
                return true;
            }
            //Are they null independently, then they are not equal (since both null is covered above)
            if (Equals(null, data1) || Equals(null, data2))
            {
                return false;
            }
            bool isEqual = true;

            if (data1._left.Mass != data2._left.Mass ||
                data1._left.Intensity != data2._left.Intensity ||
                data1._left.BaseForPoint != data2._left.BaseForPoint)
            {
                isEqual = false;
            }

            if (data1._apex.Mass != data2._apex.Mass ||
                data1._apex.Intensity != data2._apex.Intensity ||
                data1._apex.BaseForPoint != data2._apex.BaseForPoint)
            {
                isEqual = false;
            }

            if (data1._right.Mass != data2._right.Mass ||
                data1._right.Intensity != data2._right.Intensity ||
                data1._right.BaseForPoint != data2._right.BaseForPoint)
            {
                isEqual = false;
            }
            if (data1.Charge != data2.Charge ||
                data1.ColorIndex != data2.ColorIndex ||
                data1.Label != data2.Label)
            {
                isEqual = false;
            }
            if (data1.ShowCharge != data2.ShowCharge ||
                data1.ShowColor != data2.ShowColor ||
                data1.ShowLabel != data2.ShowLabel)
            {
                isEqual = false;
            }
            return isEqual;
        }

        /// <summary>
        /// Returns the hash code calculated from the peak attributes.
        /// </summary>
        /// <returns>The hashcode.</returns>
        /// 
        public override int GetHashCode()
        {
            // Only the three points are hashed; equal peaks always have equal points, so this
            // stays consistent with ==.
            return Left.GetHashCode() ^ Apex.GetHashCode() ^ Right.GetHashCode();
        }

        /// <summary>
        /// Tests two peaks for inequality.
        /// </summary>
        /// <param name="data1">The peak to test.</param>
        /// <param name="data2">The peak to test against the other peak.</param>
        /// <returns>True if the two peaks are not equal.</returns>
        public static bool operator !=(BioPeak data1, BioPeak data2)
        {
            return !(data1==data2);
        }
#endregion

#region Structures
        /// <summary>
        /// Represents one point of a peak.
        /// </summary>
        public struct BioPeakPoint
        {
            private double _mass;
            private double _intensity;
            private double _baseForPoint;

            /// <summary>
            /// Gets or sets the mass of this point.
            /// </summary>
            public double Mass
            {
                get => _mass;
                set => _mass = value;
            }

            /// <summary>
            /// Gets or sets the intensity of this point.
            /// </summary>
            public double Intensity
            {
                get => _intensity;
                set => _intensity = value;
            }

            /// <summary>
            /// Gets or sets the base for this point.
            /// </summary>
            public double BaseForPoint
            {
                get => _baseForPoint;
                set => _baseForPoint = value;
            }
            #endregion

            #region Equality
            /// <summary>
            /// Tests for equality to another object.
            /// </summary>
            /// <param name="obj">The object to test.</param>
            /// <returns>True if the objects are of the same type and are equal in value.</returns>
            public override bool Equals(object obj)
            {
                if (obj is BioPeakPoint)
                {
                    BioPeakPoint point = (BioPeakPoint) obj;
                    return _mass == point.Mass && _intensity == point.Intensity && _baseForPoint == point.BaseForPoint;
                }
                return false;
            }

            /// <summary>
            /// Returns the value of the structure as an integer.
            /// </summary>
            /// <returns>The hashcode of this structure</returns>
            public override int GetHashCode()
            {
                return _mass.GetHashCode() ^ _intensity.GetHashCode() ^ _baseForPoint.GetHashCode();
            }

            /// <summary>
            /// Operator override for == of Bio Peak <seealso cref="Equals"/>.
            /// </summary>
            /// <param name="first">The first value to compare.</param>
            /// <param name="second">The second value to compare.</param>
            /// <returns>True if both the values are equal.</returns>
            public static bool operator ==(BioPeakPoint first, BioPeakPoint second)
            {
                return (first.Mass == second.Mass && first.Intensity == second.Intensity &&
                        first.BaseForPoint == second.BaseForPoint);
            }

            /// <summary>
            /// Operator override for != of Bio Peak <seealso cref="Equals"/>.
            /// </summary>
            /// <param name="first">The first value to compare.</param>
            /// <param name="second">The second value to compare.</param>
            /// <returns>True if both the values are not equal.</returns>
            public static bool operator !=(BioPeakPoint first, BioPeakPoint second)
            {
                return !(first == second);
            }
        }
#endregion

#region Internal and Private methods
        /// <summary>
        /// Creates a <see cref="TextLabel"/> for a given peak.
        /// </summary>
        /// <param name="lineList">The list of text lines.</param>
        /// <param name="text">The resulting string.</param>
        /// <param name="massFormat">The string foramting mass information.</param>
        /// <param name="formulaFlags">The flags for formulas.</param>
        /// <param name="decimalPlaces">The number of decimal places to show.</param>
        /// <returns>The label created for this peak.</returns>
        internal TextLabel CreateLabel(string[] lineList, StringBuilder text, StringBuilder massFormat, bool[] formulaFlags, double decimalPlaces, PlotColor[] peakColors)
        {
            // lineList must hold at least two entries; the second always gets the mass.
            TextLabel textLabel = new TextLabel();
            // A coloured peak has its label in the colour of its slot.
            if (ShowColor && peakColors != null && ColorIndex >= 0 && ColorIndex < peakColors.Length)
            {
                textLabel.TextColor = peakColors[ColorIndex];
            }
            //Empty out the string-builder

            text.Length = 0;
            // The label takes priority over the charge; when neither applies, lineList[0] keeps
            // whatever the caller left in it.
            if (ShowLabel)
            {
                lineList[0] = Label;
            }
            else if (ShowCharge && Charge != 0.0)
            {
                // Positive charges get an explicit plus, so 3 shows as "+3" and -2 as "-2".
                text.AppendFormat((Charge > 0 ? "+{0:d}" : "{0:d}"),
                                     Charge);
                lineList[0] = text.ToString();
            }

            //Setting the Mass on second linelabel
            text.Length = 0;
            // massFormat receives the apex mass as {0} and the decimal places as {1}.
            text.AppendFormat(FormatProvider, massFormat.ToString(), Apex.Mass, decimalPlaces);
            lineList[1] = text.ToString();
            textLabel.AddNewLabel(new PeakLabel
            {
                LineList = lineList,
                Lines = 2,
                XAnchor = XAnchor.LeftX,
                YAnchor = YAnchor.BottomY,
                TextAlign = TextLabel.TextAlign.AlignLeft,
                AboveGraph = true,
                Position = Apex.Mass,
                Intensity = Apex.Intensity, 
                Formula = formulaFlags,
            });
            //Do we test for clashing with anybody else
            textLabel.TestClashBox = true;

            //Do we need to check with other already inserted rectangles/boxes
            textLabel.TestCollision = true;

            return textLabel;
        }
#endregion
    }
}
