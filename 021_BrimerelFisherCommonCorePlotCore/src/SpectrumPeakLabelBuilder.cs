/*
 * Builds the short text lines drawn beside a labelled centroid peak in a spectrum plot. Callers
 * register per-trace centroid data with SetLabelData, and AddCustomLabels later looks up the first
 * entry for a trace. It finds the requested mass by exact binary search and emits one
 * TextLabelData per enabled setting, in a fixed order: mass, monoisotopic or average mass,
 * species, abundance, resolution, width, baseline, noise, charge, flags. LabelDecimals keeps a
 * cached format string that the mass-type labels share. GetLabelSizeInChars estimates the space
 * those lines need from the same settings.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using BrimerelFisher.CommonCore.Data;
using BrimerelFisher.CommonCore.Data.Business;
using BrimerelFisher.CommonCore.Data.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
  /// <summary>
  /// Control a peak label documenting a mass peak's position and other attributes
  /// </summary>
  [TypeConverter(typeof(ExpandableObjectConverter))]
  public class SpectrumPeakLabelBuilder : IPeakLabelBuilder
  {
    // method: constructor
    /// <summary>
    /// Empty constructor
    /// </summary>
    public SpectrumPeakLabelBuilder()
    {
      // Assigning through the property also builds _labelFormatForDecimals; without it the format
      // would stay null. The value 2 gives "{0:F2}".
      LabelDecimals = 2;
      // The property has no setter, so callers change label options by editing this object's
      // properties in place.
      LabelSettings = new SpectrumLabelsControlData();
    }
    // method: end

    // method: LabelSettings
    public SpectrumLabelsControlData LabelSettings { get; }

    // method: end

    #region Public private methods
    private struct YieldDecorationLabelsData
    {
      /// <summary>
      /// Symbols accumulate space-separated; labelled counts them so the caller can tell an empty
      /// result apart.
      /// </summary>
      public string flagsLabel;
      public int labelled;
    }

    
    // method: GetFlagsLabel
    private static string GetFlagsLabel(int i,
                                        PeakOptions[] flags,
                                        IApdPeakAnnotation annotation,
                                        out int flagsLabelled)
    {
      // Appends one symbol for each set PeakOptions bit, in a fixed order, then the cluster-top
      // and not-resolved markers from the annotation. For example, Saturated|Reference yields "ꜱ
      // ʀ" with a count of 2.
      YieldDecorationLabelsData ydLabelsData;
      ydLabelsData.flagsLabel = string.Empty;
      ydLabelsData.labelled = 0;

      if ((flags[i] & PeakOptions.Saturated) != 0)
      {
        AddFlagToFlagsLabel('ꜱ', ref ydLabelsData);
      }

      if ((flags[i] & PeakOptions.Fragmented) != 0)
      {
        AddFlagToFlagsLabel('ꜰ', ref ydLabelsData);
      }

      if ((flags[i] & PeakOptions.Merged) != 0)
      {
        AddFlagToFlagsLabel('ᴍ', ref ydLabelsData);
      }

      if ((flags[i] & PeakOptions.Reference) != 0)
      {
        AddFlagToFlagsLabel('ʀ', ref ydLabelsData);
      }

      if ((flags[i] & PeakOptions.Exception) != 0)
      {
        AddFlagToFlagsLabel('ᴇ', ref ydLabelsData);
      }

      if ((flags[i] & PeakOptions.Modified) != 0)
      {
        AddFlagToFlagsLabel('#', ref ydLabelsData);
      }

      // Annotation is null when the data is not extended or its annotation count differs from the
      // mass count; only the PeakOptions symbols are shown then.
      if (annotation != null)
      {
        if (annotation.IsClusterTop)
        {
          AddFlagToFlagsLabel('ᴛ', ref ydLabelsData);
        }

        if (!annotation.IsIsotopicallyResolved)
        {
          AddFlagToFlagsLabel('ᴜ', ref ydLabelsData);
        }
      }

      flagsLabelled = ydLabelsData.labelled;
      return ydLabelsData.flagsLabel;
    }
    // method: end

    // method: GetChargeLabel
    private TextLabelData GetChargeLabel(int i, StringBuilder tempStringBuilder, double[] charges)
    {
      double charge = charges[i];

      // The builder is shared across all labels of one call, so it must be emptied first or
      // earlier label text would leak in.
      tempStringBuilder.Length = 0;

      // Uses the absolute value so negative charges meet the same threshold. Below it, the text
      // stays empty and the caller drops the label.
      if (Math.Abs(charge) >= LabelSettings.MinimumChargeLabelled) 
      {
        // We can't use BaseFormat here because it strips the +.
        tempStringBuilder.AppendFormat(FormatProvider, "z={0:F0}", charge);
      }

      return new TextLabelData(tempStringBuilder.ToString());
    }
    // method: end

    // method: GetNoiseLabel
    private TextLabelData GetNoiseLabel(int i, StringBuilder tempStringBuilder, double[] noises)
    {
      double noise = noises[i];

      tempStringBuilder.Length = 0;
      // F0 rounds to a whole number, so a noise of 1234.6 becomes "N=1235".
      tempStringBuilder.AppendFormat(FormatProvider, "N={0:F0}", noise);
      return new TextLabelData(tempStringBuilder.ToString());
    }
    // method: end

    // method: GetBaselineLabel
    private TextLabelData GetBaselineLabel(int i, StringBuilder tempStringBuilder, double[] baselines)
    {
      double baseline = baselines[i];

      tempStringBuilder.Length = 0;
      tempStringBuilder.AppendFormat(FormatProvider, "B={0:F0}", baseline);
      return new TextLabelData(tempStringBuilder.ToString());
    }
    // method: end

    // method: GetWidthLabel
    private TextLabelData GetWidthLabel(string labelFormat,
                                         double mass,
                                         double resolution,
                                         StringBuilder tempStringBuilder)
    {
      // Width in milli-mass units, taken from mass over resolution. Mass 500 at resolution 100000
      // gives 5, shown as "W=5.00 mmu" with two decimals. The caller skips resolution 0, which
      // would give infinity.
      double width = (1000 * mass / resolution);
      tempStringBuilder.Length = 0;
      // labelFormat is a full "{0:Fn}" placeholder, spliced into the composite format between the
      // prefix and the unit.
      tempStringBuilder.AppendFormat(FormatProvider, "W=" + labelFormat + " mmu", width);
      return new TextLabelData(tempStringBuilder.ToString());
    }
    // method: end

    // method: GetResolutionLabel
    private TextLabelData GetResolutionLabel(double resolution, StringBuilder tempStringBuilder)
    {
      double res = resolution;
      tempStringBuilder.Length = 0;
      tempStringBuilder.AppendFormat(FormatProvider, "R={0:F0}", res);
      return new TextLabelData(tempStringBuilder.ToString());
    }
    // method: end

    #endregion

    #region Public interface
    // method: ClearLabels
    public void ClearLabels()
    {
      // Lookups return the first matching entry, so without clearing, older data for a trace id
      // would hide newer data.
      _rawfileLabelData.Clear();
    }
    // method: end

    // method: SetLabelData
    /// <summary>
    /// Set the data for labels, using the trace id
    /// </summary>
    /// <param name="traceId">Id of the trace</param>
    /// <param name="labels">Array of text that should be placed as labels</param>
    public void SetLabelData(int traceId, ICentroidStreamAccess labels)
    {
      // Appends rather than replaces. Registering a trace id twice leaves the first entry in
      // effect.
      _rawfileLabelData.Add(new TraceLabels { Peaks = labels, TraceId = traceId });
    }

    /// <summary>
    /// Set the data for labels, using the trace id
    /// </summary>
    /// <param name="traceId">Id of the trace</param>
    /// <param name="labels">Array of text that should be placed as labels</param>
    public void SetLabelData(int traceId, IExtendedCentroids labels)
    {
      // Extended centroids registered here later supply annotations and charge envelopes, which
      // enable the monoisotopic, average mass, species and cluster flag labels.
      _rawfileLabelData.Add(new TraceLabels { Peaks = labels, TraceId = traceId });
    }
    // method: end

    // method: GetLabelSizeInChars
    /// <summary>
    /// Calculate the size a label would occupy if in chars.
    /// </summary>
    public PlotSize GetLabelSizeInChars(PlotSize size)
    {
      // Counts one line per enabled setting. This is an upper estimate, since charge, flags or
      // annotation-based lines may not be emitted.
      int displayedCount = 0;
      if (LabelSettings.LabelMass)
      {
        displayedCount++;
      }
      if (LabelSettings.LabelAbundance)
      {
        displayedCount++;
      }
      if (LabelSettings.LabelResolution)
      {
        displayedCount++;
      }
      if (LabelSettings.LabelWidth)
      {
        displayedCount++;
      }
      if (LabelSettings.LabelBaseline)
      {
        displayedCount++;
      }
      if (LabelSettings.LabelNoise)
      {
        displayedCount++;
      }
      if (LabelSettings.LabelCharge)
      {
        displayedCount++;
      }
      if (LabelSettings.SpecLabelFlags)
      {
        displayedCount++;
      }
      if (LabelSettings.LabelMonoisotopicMass)
      {
        displayedCount ++;
      }
      if (LabelSettings.LabelSpeciesId)
      {
       displayedCount++;
      }
      
      int decimals = LabelDecimals + 6; // The + 6 is to match up with AddMassLabel

      // Mass and abundance on with 2 decimals adds 2 to height and 8 to width.
      size.Height += displayedCount;
      size.Width += decimals;

      return size;
    }
    // method: end


    // method: HasCustomLabels
    /// <summary>
    /// Does the trace have custom labels in it?
    /// </summary>
    public bool HasCustomLabels(int traceId)
    {
      if (_rawfileLabelData != null)
      {
        foreach (TraceLabels t in _rawfileLabelData)
        {
          // Only the first matching entry with peaks decides; it counts as custom labels when it
          // has a mass array.
          if (t.Peaks != null && t.TraceId == traceId)
          {
            return t.Peaks.Masses != null;
          }
        }
      }
      return false;
    }
    // method: end

    // method: LabelsForTrace
    private ICentroidStreamAccess LabelsForTrace(int traceId)
    {
      if (_rawfileLabelData != null)
      {
        foreach (TraceLabels t in _rawfileLabelData)
        {
          // The same first-match rule as HasCustomLabels, so both agree on which entry serves a
          // trace.
          if (t.Peaks != null && t.TraceId == traceId)
          {
            return t.Peaks;
          }
        }
      }
      return null;
    }
    // method: end

    // method: AddCustomLabels
    public ReadOnlyCollection<TextLabelData> AddCustomLabels(int traceId, double mass, bool testDraw)
    {
      // Clearing the flag lets this call emit a mass line again.
      _massLabelAdded = false;
      return new ReadOnlyCollection<TextLabelData>(AddRawFileLabelData(LabelsForTrace(traceId), mass));
    }
    // method: end

    // method: GetReplacementLabelPoints
    /// <summary>
    /// The custom labels may replace some scan peaks. List those for the view to draw.
    /// </summary>
    /// <param name="traceId">id of the trace</param>
    /// <param name="startXRange">beginning of the display range</param>
    /// <param name="endXRange">end of the display range</param>
    /// <returns>The list of replacement peaks to be shown, or null</returns>
    public DoubleRange[] GetReplacementLabelPoints(int traceId, double startXRange, double endXRange)
    {
      // Returns null when the trace has no data, and an empty array when no mass falls in the
      // inclusive range.
      ICentroidStreamAccess labels = LabelsForTrace(traceId);
      if ((labels != null) && (labels.Masses != null))
      {
        // Loops to the stream's Length, so the mass and intensity arrays must hold at least that
        // many entries.
        int labelCount = labels.Length;
        List<DoubleRange> replacements = new List<DoubleRange>();
        double[] massArray = labels.Masses;
        double[] intensityArray = labels.Intensities;

        for (int i = 0; i < labelCount; ++i)
        {
          double mass = massArray[i];
          if (mass >= startXRange && mass <= endXRange)
          {
            // Each point pairs a label mass with its intensity so the view can draw it in place of
            // the scan peak.
            replacements.Add(new DoubleRange(mass, intensityArray[i]));
          }
        }

        return replacements.ToArray();
      }
      return null;
    }
    // method: end

    // method: AddRawFileLabelData
    private List<TextLabelData> AddRawFileLabelData(ICentroidStreamAccess rawfileLabelData, double massToLabel)
    {
      List<TextLabelData> textLabelData = new List<TextLabelData>();
      StringBuilder tempStringBuilder = new StringBuilder();

      if (rawfileLabelData != null)
      {
        double[] masses = rawfileLabelData.Masses;
        if (masses != null)
        {
          double[] resolutions = rawfileLabelData.Resolutions;
          double[] baselines = rawfileLabelData.Baselines;
          double[] noises = rawfileLabelData.Noises;
          double[] charges = rawfileLabelData.Charges;
          PeakOptions[] flags = rawfileLabelData.Flags;
          double[] intensities = rawfileLabelData.Intensities;

          bool doResolutionLabel = LabelSettings.LabelResolution;
          bool doWidthLabel = LabelSettings.LabelWidth;
          // Resolution is read for the width label as well, since width is derived from it.
          bool computeWidth = doWidthLabel || doResolutionLabel;

          IApdPeakAnnotation[] annotations = null;
          IChargeEnvelope[] chargeEnvelopes = null;
          IExtendedCentroids extended = rawfileLabelData as IExtendedCentroids;
          // Annotations are used only when their count matches the mass count, so index m is valid
          // in both. Otherwise the monoisotopic and species labels are turned off below.
          if ((extended != null) && (extended.Annotations.Length == masses.Length))
          {
            annotations = extended.Annotations;
            chargeEnvelopes = extended.ChargeEnvelopes;
          }
          
          bool doMonoisotopicMasses = LabelSettings.LabelMonoisotopicMass && annotations != null;
          bool doSpeciesId = LabelSettings.LabelSpeciesId && annotations != null;
          
          // Needs masses sorted ascending and finds only exact matches. With masses {100.1,
          // 200.2}, 200.2 gives m = 1, while 200.25 gives a negative index and an empty label
          // list.
          int m = Array.BinarySearch(masses, massToLabel);
          if (m >= 0)
          {
            IApdPeakAnnotation annotation = null;
            IChargeEnvelope chargeEnvelope = null;
            int chargeEnvNr = -1;
            if (annotations != null)
            {
              annotation = annotations[m];
              if (annotation.ChargeEnvelopeIndex.HasValue)
              {
                chargeEnvNr = annotation.ChargeEnvelopeIndex.Value;
                // The envelope is fetched only for an index inside the envelope array; otherwise
                // chargeEnvelope stays null and the mass lines below are skipped.
                if (chargeEnvNr >= 0 && chargeEnvNr < chargeEnvelopes.Length)
                {
                  chargeEnvelope = chargeEnvelopes[chargeEnvNr];
                }
              }
            }

            TextLabelData massLabel = AddMassLabel(massToLabel);
            if (massLabel != null)
            {
              textLabelData.Add(massLabel);
            }

            if (doMonoisotopicMasses && chargeEnvelope != null)
            {
              double monoisotopicMass = chargeEnvelope.MonoisotopicMass;
              // Values of 0.5 or less count as no monoisotopic mass. Then, for a peak that is not
              // isotopically resolved, the average mass is shown instead.
              if (monoisotopicMass > 0.5)
              {
                var labelBuilder = new StringBuilder(20);
                TextLabelData monoisotopicMassLabel;
                // The monoisotopic peak itself shows "M=1234.57"; other peaks show the same value
                // as "(M:1234.57)", both with two decimals.
                if (annotation.IsMonoisotopic)
                {
                  labelBuilder.Append("M=");
                  labelBuilder.AppendFormat(FormatProvider, _labelFormatForDecimals, monoisotopicMass);
                  monoisotopicMassLabel = new TextLabelData(labelBuilder.ToString());
                }
                else
                {
                  labelBuilder.Append("(M:");
                  labelBuilder.AppendFormat(FormatProvider, _labelFormatForDecimals, monoisotopicMass);
                  labelBuilder.Append(')');
                  monoisotopicMassLabel = new TextLabelData(labelBuilder.ToString());
                }
                textLabelData.Add(monoisotopicMassLabel);
              }
              else if (!annotation.IsIsotopicallyResolved)
              {
                double avgMass = chargeEnvelope.AverageMass;
                if (avgMass > 0.5)
                {
                  StringBuilder avgMassChargeEnvelope = new StringBuilder(20);
                  avgMassChargeEnvelope.Append("AvgM=");
                  avgMassChargeEnvelope.AppendFormat(FormatProvider, _labelFormatForDecimals, avgMass);
                  textLabelData.Add(new TextLabelData(avgMassChargeEnvelope.ToString()));
                }
              }
            }
            // Species is the one-based envelope index, so index 0 shows "S=1".
            if (doSpeciesId && chargeEnvNr >= 0)
            {
              var labelBuilder = new StringBuilder(20);
              labelBuilder.Append("S=");
              labelBuilder.Append((chargeEnvNr + 1).ToString());
              TextLabelData speciesText = new TextLabelData(labelBuilder.ToString());
              textLabelData.Add(speciesText);
            }

            // One variable is reused for every label kind; null results from the Add helpers are
            // skipped.
            massLabel = AddAbundanceLabel(intensities[m]);
            if (massLabel != null)
            {
              textLabelData.Add(massLabel);
            }

            if (computeWidth)
            {
              double resolution = resolutions[m];
              if (doResolutionLabel)
              {
                massLabel = GetResolutionLabel(resolution, tempStringBuilder);
                textLabelData.Add(massLabel);
              }

              // Skipping zero resolution avoids dividing mass by zero in the width calculation.
              if (doWidthLabel && resolution != 0)
              {
                massLabel = GetWidthLabel(_labelFormatForDecimals, massToLabel, resolution, tempStringBuilder);
                textLabelData.Add(massLabel);
              }
            }

            if (LabelSettings.LabelBaseline)
            {
              massLabel = GetBaselineLabel(m, tempStringBuilder, baselines);
              textLabelData.Add(massLabel);
            }

            if (LabelSettings.LabelNoise)
            {
              massLabel = GetNoiseLabel(m, tempStringBuilder, noises);
              textLabelData.Add(massLabel);
            }

            if (LabelSettings.LabelCharge)
            {
              massLabel = GetChargeLabel(m, tempStringBuilder, charges);
              // GetChargeLabel returns empty text below the minimum charge; such labels are
              // dropped rather than drawn blank.
              if (massLabel.LabelText.Length > 0)
              {
                textLabelData.Add(massLabel);
              }
            }

            if (LabelSettings.SpecLabelFlags)
            {
              int flagsLabelled;
              string flagsLabel = GetFlagsLabel(m, flags, annotation, out flagsLabelled);
              // Added only when at least one symbol was set.
              if (flagsLabelled != 0)
              {
                tempStringBuilder.Length = 0;
                tempStringBuilder.Append(flagsLabel);
                massLabel = new TextLabelData(tempStringBuilder.ToString(), false, false);
                textLabelData.Add(massLabel);
              }
            }
          }
        }
      }

      return textLabelData;
    }
    // method: end

    // method: AddMassLabel
    private TextLabelData AddMassLabel(double mass)
    {
      TextLabelData retVal = null;

      // Emits the mass at most once between resets of _massLabelAdded, which AddCustomLabels
      // performs.
      if (LabelSettings.LabelMass && !_massLabelAdded)
      {
        StringBuilder massLabel = new StringBuilder(20);
        massLabel.AppendFormat(FormatProvider, _labelFormatForDecimals, mass);
        retVal = new TextLabelData(massLabel.ToString());
        _massLabelAdded = true;
      }
      return retVal;
    }
    // method: end

    // method: AddAbundanceLabel
    private TextLabelData AddAbundanceLabel(double abundance)
    {
      TextLabelData retVal = null;

      if (LabelSettings.LabelAbundance)
      {
        // Abundance text comes from BaseFormat rather than FormatProvider and is prefixed "A=".
        BaseFormat f = new BaseFormat(abundance, 2, null);
        retVal = new TextLabelData("A=" + f.ValueAsString());
      }
      return retVal;
    }
    // method: end
    /// <summary>
    /// Asks if at least one labelling object exists and has at least one label
    /// </summary>
    /// <returns>true or false</returns>
    public bool LabelAboveGraph()
    {
      int labelCount = 0;
      // True when any registered entry has non-null peaks with a positive length; null entries are
      // skipped.
      foreach (TraceLabels t in _rawfileLabelData)
      {
        ICentroidStreamAccess labels = t != null ? t.Peaks : null;
        if (labels != null)
        {
          labelCount = Math.Max(labelCount, labels.Length);
        }
      }

      return labelCount > 0;
    }

    /// <summary>
    /// Labels from this builder are plain text, so this always reports no subscripts.
    /// </summary>
    public bool ContainsSubscript() => false;

    #endregion

    #region Private implementation

    // method: AddFlagToFlagsLabel
    private static void AddFlagToFlagsLabel(char flag, ref YieldDecorationLabelsData ydLabelsData)
    {
      // The first symbol has no leading space and later ones are space-prefixed, so "ꜱ" becomes "ꜱ
      // ʀ".
      if (ydLabelsData.flagsLabel.Length == 0)
      {
        ydLabelsData.flagsLabel += flag;
      }
      else
      {
        ydLabelsData.flagsLabel += " " + flag;
      }

      ydLabelsData.labelled++;
    }
    // method: end

    private readonly List<TraceLabels> _rawfileLabelData = new List<TraceLabels>();
    private int _labelDecimals;
    /// <summary>
    /// A composite "{0:Fn}" placeholder shared by the mass, monoisotopic, average mass and width
    /// labels.
    /// </summary>
    private string _labelFormatForDecimals;
    /// <summary>
    /// Set by AddMassLabel and reset by AddCustomLabels.
    /// </summary>
    private bool _massLabelAdded;

    public int LabelDecimals
    {
      get { return _labelDecimals; }
      set
      {
        // Rebuilding the format here keeps it in step with the decimal count; a value of 3 gives
        // "{0:F3}".
        _labelDecimals = value;
      
        StringBuilder floatBuilder = new StringBuilder(10);
        floatBuilder.Append("{0:F");
        floatBuilder.AppendFormat("{0:d}", value);
        floatBuilder.Append("}");
        _labelFormatForDecimals = floatBuilder.ToString();
      }
    }
    /// <summary>
    /// A fixed en-US culture keeps '.' as the decimal separator whatever the machine culture is.
    /// </summary>
    public IFormatProvider FormatProvider { get; private set; } = new CultureInfo("en-US");
    #endregion
  }
}
