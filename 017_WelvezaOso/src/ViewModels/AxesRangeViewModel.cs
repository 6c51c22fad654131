/*
 * Holds user-editable start and end values for the X and Y axes, the axis type strings, and a flag
 * that says whether the values still equal the original ranges. Changing any start or end value to
 * a different number clears the flag. Reset copies the four values back from OriginalXRange and
 * OriginalYRange and then sets the flag. Both original ranges must be assigned before Reset is
 * called. UsingOriginalRanges starts false and all four values start at 0 until Reset or the
 * setters run.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SciChart.Data.Model;

namespace Welveza.Oso.ViewModels
{
    public class AxesRangeViewModel : ObservableObject
    {
        public AxesRangeViewModel()
        {
            Initialize();
        }

        /// <summary>
        /// Empty: no state is set at construction.
        /// </summary>
        private void Initialize()
        {
        }

        /// <summary>
        /// The order matters. Each of the four assignments clears UsingOriginalRanges when it
        /// changes a value, so setting the flag true has to come last. If a value already equals
        /// the original, its setter returns early, and the final line still sets the flag.
        /// </summary>
        internal void Reset()
        {
            // Min and Max are unboxed with a cast to double. This throws NullReferenceException
            // when an original range is unset, and InvalidCastException when the boxed value is
            // not exactly a double, for example an int.
            XStart = (double)OriginalXRange.Min;
            XEnd = (double)OriginalXRange.Max;
            YStart = (double)OriginalYRange.Min;
            YEnd = (double)OriginalYRange.Max;
            UsingOriginalRanges = true;
        }

        /// <summary>
        /// Plain auto properties with no change notice. Reset reads them only when it runs, so
        /// assigning a new range does not update XStart or the other values by itself.
        /// </summary>
        public IRange OriginalXRange { get; set; }
        public IRange OriginalYRange { get; set; }

        #region Public Properties

        public const string XAxisTypePropertyName = "XAxisType";
        private string _xAxisType;
        /// <summary>
        /// Stored as any string, including null, and compared with string equality.
        /// </summary>
        public string XAxisType
        {
            get
            {
                return _xAxisType;
            }
            set
            {
                if (_xAxisType == value)
                {
                    return;
                }

                _xAxisType = value;
                OnPropertyChanged(XAxisTypePropertyName);
            }
        }

        public const string YAxisTypePropertyName = "YAxisType";
        private string _yAxisType;

        public string YAxisType
        {
            get
            {
                return _yAxisType;
            }
            set
            {
                if (_yAxisType == value)
                {
                    return;
                }

                _yAxisType = value;
                OnPropertyChanged(YAxisTypePropertyName);
            }
        }

        public const string XStartPropertyName = "XStart";
        private double _xStart;

        public double XStart
        {
            get
            {
                return _xStart;
            }
            set
            {
                if (_xStart == value)
                {
                    return;
                }

                _xStart = value;
                // Clears the flag before raising the XStart notice, so a view reading both sees
                // the flag already false.
                UsingOriginalRanges = false;
                OnPropertyChanged(XStartPropertyName);
            }
        }

        public const string XEndPropertyName = "XEnd";
        private double _xEnd;

        public double XEnd
        {
            get
            {
                return _xEnd;
            }
            set
            {
                if (_xEnd == value)
                {
                    return;
                }

                _xEnd = value;
                UsingOriginalRanges = false;
                OnPropertyChanged(XEndPropertyName);
            }
        }

        public const string YStartPropertyName = "YStart";
        private double _yStart;

        public double YStart
        {
            get
            {
                return _yStart;
            }
            set
            {
                if (_yStart == value)
                {
                    return;
                }

                _yStart = value;
                UsingOriginalRanges = false;
                OnPropertyChanged(YStartPropertyName);
            }
        }

        public const string YEndPropertyName = "YEnd";
        private double _yEnd;

        public double YEnd
        {
            get
            {
                return _yEnd;
            }
            set
            {
                if (_yEnd == value)
                {
                    return;
                }

                _yEnd = value;
                UsingOriginalRanges = false;
                OnPropertyChanged(YEndPropertyName);
            }
        }

        public const string UsingOriginalRangesPropertyName = "UsingOriginalRanges";
        private bool _usingOriginalRanges;

        /// <summary>
        /// True only after Reset, until any start or end value changes. Assigning it directly is
        /// also allowed.
        /// </summary>
        public bool UsingOriginalRanges
        {
            get
            {
                return _usingOriginalRanges;
            }
            set
            {
                if (_usingOriginalRanges == value)
                {
                    return;
                }

                _usingOriginalRanges = value;
                OnPropertyChanged(UsingOriginalRangesPropertyName);
            }
        }
        #endregion
    }
}
