/*
 * Backs a form that builds a preview filter from ranges (retention time start and end, scan index
 * start and end, minimum peak percent and count) plus an include flag and an exclude flag for each
 * of four criteria. Each setter stores the value and raises the change notice only when the value
 * differs. The include and exclude flags also drive two enable switches. Setting any include flag
 * true turns ExcludedIsEnabled off, and setting any exclude flag true turns IncludedIsEnabled off.
 * Setting a flag back to false turns the switch back on. Both switches start on, because the
 * constructor calls Initialize.
 */
using Welveza.Windows;

namespace Welveza.Oso.ViewModels
{
    /// <summary>
    /// Each property uses the same pattern: compare with ==, store, then call OnPropertyChanged
    /// with the property's name constant.
    /// </summary>
    public class AddPreviewFilterViewModel : ValidatableViewModel
    {
        public AddPreviewFilterViewModel()
        {
            Initialize();
        }

        /// <summary>
        /// Needed because bool fields default to false. Without these two lines, both groups of
        /// controls would start disabled even though no include or exclude flag is set.
        /// </summary>
        private void Initialize()
        {
            IncludedIsEnabled = true;
            ExcludedIsEnabled = true;
        }
        

        #region Public Properties

        /// <summary>
        /// The name constants are plain strings rather than nameof, so renaming a property also
        /// requires editing its constant, or bindings will stop getting notices.
        /// </summary>
        public const string RetentionTimeStartPropertyName = "RetentionTimeStart";
        private double _retentionTimeStart;

        public double RetentionTimeStart
        {
            get { return _retentionTimeStart; }
            set
            {
                // The comparison is exact. NaN never equals itself, so assigning NaN stores it and
                // raises a notice every time, even when it is already NaN.
                if (_retentionTimeStart == value)
                {
                    return;
                }

                _retentionTimeStart = value;
                OnPropertyChanged(RetentionTimeStartPropertyName);
            }
        }

        public const string RetentionTimeEndPropertyName = "RetentionTimeEnd";
        private double _retentionTimeEnd;

        public double RetentionTimeEnd
        {
            get { return _retentionTimeEnd; }
            set
            {
                if (_retentionTimeEnd == value)
                {
                    return;
                }

                _retentionTimeEnd = value;
                OnPropertyChanged(RetentionTimeEndPropertyName);
            }
        }

        public const string StartScanIndexPropertyName = "StartScanIndex";
        private int _startScanIndex;

        /// <summary>
        /// StartScanIndex and EndScanIndex are stored independently. Any int is accepted, including
        /// a start that is above the end.
        /// </summary>
        public int StartScanIndex
        {
            get { return _startScanIndex; }
            set
            {
                if (_startScanIndex == value)
                {
                    return;
                }

                _startScanIndex = value;
                OnPropertyChanged(StartScanIndexPropertyName);
            }
        }

        public const string EndScanIndexPropertyName = "EndScanIndex";
        private int _endScanIndex;

        public int EndScanIndex
        {
            get { return _endScanIndex; }
            set
            {
                if (_endScanIndex == value)
                {
                    return;
                }

                _endScanIndex = value;
                OnPropertyChanged(EndScanIndexPropertyName);
            }
        }


        /// <summary>
        /// Stored as given, with no range limit applied here.
        /// </summary>
        public const string MinimumPeakPercentPropertyName = "MinimumPeakPercent";
        private double _minimumPeakPercent;

        public double MinimumPeakPercent
        {
            get { return _minimumPeakPercent; }
            set
            {
                if (_minimumPeakPercent == value)
                {
                    return;
                }

                _minimumPeakPercent = value;
                OnPropertyChanged(MinimumPeakPercentPropertyName);
            }
        }

        public const string MinimumPeakCountPropertyName = "MinimumPeakCount";
        private int _minimumPeakCount;

        public int MinimumPeakCount
        {
            get { return _minimumPeakCount; }
            set
            {
                if (_minimumPeakCount == value)
                {
                    return;
                }

                _minimumPeakCount = value;
                OnPropertyChanged(MinimumPeakCountPropertyName);
            }
        }

        public const string IncludedIsEnabledPropertyName = "IncludedIsEnabled";
        private bool _includedIsEnabled;

        /// <summary>
        /// Written by Initialize and by the four exclude setters. A view can bind to it to enable
        /// or disable the include controls.
        /// </summary>
        public bool IncludedIsEnabled
        {
            get { return _includedIsEnabled; }
            set
            {
                if (_includedIsEnabled == value)
                {
                    return;
                }

                _includedIsEnabled = value;
                OnPropertyChanged(IncludedIsEnabledPropertyName);
            }
        }

        public const string ExcludedIsEnabledPropertyName = "ExcludedIsEnabled";
        private bool _excludedIsEnabled;

        /// <summary>
        /// Written by Initialize and by the four include setters. It mirrors IncludedIsEnabled for
        /// the exclude controls.
        /// </summary>
        public bool ExcludedIsEnabled
        {
            get { return _excludedIsEnabled; }
            set
            {
                if (_excludedIsEnabled == value)
                {
                    return;
                }

                _excludedIsEnabled = value;
                OnPropertyChanged(ExcludedIsEnabledPropertyName);
            }
        }

        public const string RtIncludePropertyName = "RtInclude";
        private bool _rtInclude;

        /// <summary>
        /// Setting true disables the exclude group, and setting false enables it again.
        /// </summary>
        public bool RtInclude
        {
            get { return _rtInclude; }
            set
            {
                if (_rtInclude == value)
                {
                    return;
                }

                _rtInclude = value;

                // The switch follows only this flag. If RtInclude and ScanIndexInclude are both
                // true, clearing RtInclude sets ExcludedIsEnabled back to true even though
                // ScanIndexInclude is still set.
                if(value)
                {
                    ExcludedIsEnabled = false;
                }
                else
                {
                    ExcludedIsEnabled = true;
                }

                // The ExcludedIsEnabled notice, if any, is raised before this property's own
                // notice.
                OnPropertyChanged(RtIncludePropertyName);
            }
        }

        public const string RtExcludePropertyName = "RtExclude";
        private bool _rtExclude;
        /// <summary>
        /// Mirror of RtInclude: setting true disables the include group, and setting false enables
        /// it.
        /// </summary>
        public bool RtExclude
        {
            get { return _rtExclude; }
            set
            {
                if (_rtExclude == value)
                {
                    return;
                }

                _rtExclude = value;

                // As in RtInclude, only this flag is considered. Clearing it re-enables the
                // include group while another exclude flag may still be true.
                if(value)
                {
                    IncludedIsEnabled = false;
                }
                else
                {
                    IncludedIsEnabled = true;
                }

                OnPropertyChanged(RtExcludePropertyName);
            }
        }
        

        public const string ScanIndexIncludePropertyName = "ScanIndexInclude";
        private bool _scanIndexInclude;

        /// <summary>
        /// Same include rule as RtInclude, applied to the scan index criterion.
        /// </summary>
        public bool ScanIndexInclude
        {
            get { return _scanIndexInclude; }
            set
            {
                if (_scanIndexInclude == value)
                {
                    return;
                }

                _scanIndexInclude = value;

                if (value)
                {
                    ExcludedIsEnabled = false;
                }
                else
                {
                    ExcludedIsEnabled = true;
                }

                OnPropertyChanged(ScanIndexIncludePropertyName);
            }
        }

        public const string ScanIndexExcludePropertyName = "ScanIndexExclude";
        private bool _scanIndexExclude;

        /// <summary>
        /// Same exclude rule as RtExclude, applied to the scan index criterion.
        /// </summary>
        public bool ScanIndexExclude
        {
            get { return _scanIndexExclude; }
            set
            {
                if (_scanIndexExclude == value)
                {
                    return;
                }

                _scanIndexExclude = value;

                if (value)
                {
                    IncludedIsEnabled = false;
                }
                else
                {
                    IncludedIsEnabled = true;
                }

                OnPropertyChanged(ScanIndexExcludePropertyName);
            }
        }

        public const string PercentMaxPeakIncludePropertyName = "PercentMaxPeakInclude";
        private bool _percentMaxPeakInclude;

        /// <summary>
        /// Same include rule, applied to the percent-of-maximum-peak criterion.
        /// </summary>
        public bool PercentMaxPeakInclude
        {
            get { return _percentMaxPeakInclude; }
            set
            {
                if (_percentMaxPeakInclude == value)
                {
                    return;
                }

                _percentMaxPeakInclude = value;

                if (value)
                {
                    ExcludedIsEnabled = false;
                }
                else
                {
                    ExcludedIsEnabled = true;
                }

                OnPropertyChanged(PercentMaxPeakIncludePropertyName);
            }
        }

        public const string PercentMaxPeakExcludePropertyName = "PercentMaxPeakExclude";
        private bool _percentMaxPeakExclude;

        /// <summary>
        /// Same exclude rule, applied to the percent-of-maximum-peak criterion.
        /// </summary>
        public bool PercentMaxPeakExclude
        {
            get { return _percentMaxPeakExclude; }
            set
            {
                if (_percentMaxPeakExclude == value)
                {
                    return;
                }

                _percentMaxPeakExclude = value;

                if (value)
                {
                    IncludedIsEnabled = false;
                }
                else
                {
                    IncludedIsEnabled = true;
                }

                OnPropertyChanged(PercentMaxPeakExcludePropertyName);
            }
        }

        public const string MinimumPeakIncludePropertyName = "MinimumPeakInclude";
        private bool _minimumPeakInclude;

        /// <summary>
        /// Same include rule, applied to the minimum peak criterion.
        /// </summary>
        public bool MinimumPeakInclude
        {
            get { return _minimumPeakInclude; }
            set
            {
                if (_minimumPeakInclude == value)
                {
                    return;
                }

                _minimumPeakInclude = value;

                if (value)
                {
                    ExcludedIsEnabled = false;
                }
                else
                {
                    ExcludedIsEnabled = true;
                }

                OnPropertyChanged(MinimumPeakIncludePropertyName);
            }
        }

        public const string MinimumPeakExcludePropertyName = "MinimumPeakExclude";
        private bool _minimumPeakExclude;

        /// <summary>
        /// Same exclude rule, applied to the minimum peak criterion, and the last of the four
        /// exclude flags that can turn IncludedIsEnabled off.
        /// </summary>
        public bool MinimumPeakExclude
        {
            get { return _minimumPeakExclude; }
            set
            {
                if (_minimumPeakExclude == value)
                {
                    return;
                }

                _minimumPeakExclude = value;

                if (value)
                {
                    IncludedIsEnabled = false;
                }
                else
                {
                    IncludedIsEnabled = true;
                }

                OnPropertyChanged(MinimumPeakExcludePropertyName);
            }
        }

        #endregion
    }
}
