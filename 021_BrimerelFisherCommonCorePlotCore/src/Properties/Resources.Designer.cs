namespace BrimerelFisher.CommonCore.PlotCore.Properties
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [DebuggerNonUserCode]
    internal class Resources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        /// <summary>
        /// Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("BrimerelFisher.CommonCore.PlotCore.Properties.Resources", typeof(Resources).Assembly);
                }

                return resourceMan;
            }
        }

        /// <summary>
        /// Overrides the current thread's CurrentUICulture property for all
        /// resource lookups using this strongly typed resource class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string ApexLabelBasePeakPrefix => ResourceManager.GetString("ApexLabelBasePeakPrefix", resourceCulture);

        internal static string Area => ResourceManager.GetString("Area", resourceCulture);

        internal static string AreaRatio => ResourceManager.GetString("AreaRatio", resourceCulture);

        internal static string ColoredPeakArray_SetColorArray_Color_table_length_must_be_same_as_points_length => ResourceManager.GetString("ColoredPeakArray_SetColorArray_Color_table_length_must_be_same_as_points_length", resourceCulture);

        internal static string FilterSplit => ResourceManager.GetString("FilterSplit", resourceCulture);

        internal static string FilterTitle => ResourceManager.GetString("FilterTitle", resourceCulture);

        internal static string GraphicsScan_AttachLabelDataSticks_Color_length_must_be_same_as_label_stream_length => ResourceManager.GetString("GraphicsScan_AttachLabelDataSticks_Color_length_must_be_same_as_label_stream_length", resourceCulture);

        internal static string GraphPlotBase_ExpandVertical_Factor_must_be_greater_than_one => ResourceManager.GetString("GraphPlotBase_ExpandVertical_Factor_must_be_greater_than_one", resourceCulture);

        internal static string Height => ResourceManager.GetString("Height", resourceCulture);

        internal static string HeightRatio => ResourceManager.GetString("HeightRatio", resourceCulture);

        internal static string NormalizeTitle => ResourceManager.GetString("NormalizeTitle", resourceCulture);

        internal static string PeakLabelBasePeakPrefix => ResourceManager.GetString("PeakLabelBasePeakPrefix", resourceCulture);

        internal static string PeakLabelMassToChargePrefix => ResourceManager.GetString("PeakLabelMassToChargePrefix", resourceCulture);

        internal static string PeakLabelPrefixManualArea => ResourceManager.GetString("PeakLabelPrefixManualArea", resourceCulture);

        internal static string PeakLabelPrefixManualHeight => ResourceManager.GetString("PeakLabelPrefixManualHeight", resourceCulture);

        internal static string PeakLabelPrefixRt => ResourceManager.GetString("PeakLabelPrefixRt", resourceCulture);

        internal static string PeakLabelPrefixScanNumber => ResourceManager.GetString("PeakLabelPrefixScanNumber", resourceCulture);

        internal static string PeakLabelRmsUnits => ResourceManager.GetString("PeakLabelRmsUnits", resourceCulture);

        internal static string PeakLabelSignalToNoiseInfinite => ResourceManager.GetString("PeakLabelSignalToNoiseInfinite", resourceCulture);

        internal static string PeakLabelSignalToNoiseInfinite1 => ResourceManager.GetString("PeakLabelSignalToNoiseInfinite1", resourceCulture);

        internal static string PeakLabelSignalToNoiseNotApplicable => ResourceManager.GetString("PeakLabelSignalToNoiseNotApplicable", resourceCulture);

        internal static string PeakLabelSignalToNoiseNotApplicable1 => ResourceManager.GetString("PeakLabelSignalToNoiseNotApplicable1", resourceCulture);

        internal static string PeakLabelSignalToNoisePrefix => ResourceManager.GetString("PeakLabelSignalToNoisePrefix", resourceCulture);

        internal static string PeakLabelSignalToNoisePrefix1 => ResourceManager.GetString("PeakLabelSignalToNoisePrefix1", resourceCulture);

        internal static string PeakLabelSuitabilityPrefix => ResourceManager.GetString("PeakLabelSuitabilityPrefix", resourceCulture);

        internal static string PeakLabelWidthHalfHeightPrefix => ResourceManager.GetString("PeakLabelWidthHalfHeightPrefix", resourceCulture);

        internal static string PeakLabelPharmacopoeiaSignalToNoisePrefix => ResourceManager.GetString("PeakLabelPharmacopoeiaSignalToNoisePrefix", resourceCulture);

        internal static string PealLabelPrefixAutomaticArea => ResourceManager.GetString("PealLabelPrefixAutomaticArea", resourceCulture);

        internal static string PealLabelPrefixAutomaticHeight => ResourceManager.GetString("PealLabelPrefixAutomaticHeight", resourceCulture);

        internal static string RsdTitle => ResourceManager.GetString("RsdTitle", resourceCulture);

        internal static string RSquaredTitle => ResourceManager.GetString("RSquaredTitle", resourceCulture);

        internal static string RTTitle => ResourceManager.GetString("RTTitle", resourceCulture);

        internal static string SuitabilityBaselineClipped => ResourceManager.GetString("SuitabilityBaselineClipped", resourceCulture);

        internal static string SuitabilityColumnOverload => ResourceManager.GetString("SuitabilityColumnOverload", resourceCulture);

        internal static string SuitabilityConcave => ResourceManager.GetString("SuitabilityConcave", resourceCulture);

        internal static string SuitabilityPeakWidth => ResourceManager.GetString("SuitabilityPeakWidth", resourceCulture);

        internal static string SuitabilityResolution => ResourceManager.GetString("SuitabilityResolution", resourceCulture);

        internal static string SuitabilitySaturated => ResourceManager.GetString("SuitabilitySaturated", resourceCulture);

        internal static string SuitabilitySignalToNoise => ResourceManager.GetString("SuitabilitySignalToNoise", resourceCulture);

        internal static string SuitabilitySymmetry => ResourceManager.GetString("SuitabilitySymmetry", resourceCulture);

        internal static string SuitabilityTailing => ResourceManager.GetString("SuitabilityTailing", resourceCulture);

        internal static string TestCharacter => ResourceManager.GetString("TestCharacter", resourceCulture);

        internal static string WeightingTitle => ResourceManager.GetString("WeightingTitle", resourceCulture);

        internal static string WpfSpectrumPlotControl_CreatePlots_Null_Scan_reference_in_scanData_array => ResourceManager.GetString("WpfSpectrumPlotControl_CreatePlots_Null_Scan_reference_in_scanData_array", resourceCulture);

        internal static string XYGraphBase_SetTraceNormalModes_normalModes_must_be_same_length_as_added_traces => ResourceManager.GetString("XYGraphBase_SetTraceNormalModes_normalModes_must_be_same_length_as_added_traces", resourceCulture);

        internal static string XYGraphBase_SetTraceScaleMinimumValues_scaleValues_must_be_same_length_as_added_traces => ResourceManager.GetString("XYGraphBase_SetTraceScaleMinimumValues_scaleValues_must_be_same_length_as_added_traces", resourceCulture);
    }
}
