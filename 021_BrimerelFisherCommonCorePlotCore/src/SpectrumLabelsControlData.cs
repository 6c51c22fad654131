/*
 * Holds the switches and numbers that decide which fields a spectrum peak label shows. The label
 * builder reads them when it builds a label and when it estimates a label's size. Clone gives an
 * independent copy.
 */
using System;

namespace BrimerelFisher.CommonCore.PlotCore
{
  [Serializable]
  public class SpectrumLabelsControlData : Attribute, ICloneable
  {
    public bool SpecLabelFlags { get; set; }
    public bool LabelMass { get; set; }
    public bool LabelAbundance { get; set; }
    public bool LabelWidth { get; set; }
    public bool LabelNoise { get; set; }
    public bool LabelBaseline { get; set; }
    public bool LabelCharge { get; set; }
    /// <summary>
    /// Compared against the absolute peak charge. At the default 0, every charge, including zero,
    /// is labelled when charge labelling is on.
    /// </summary>
    public int MinimumChargeLabelled { get; set; }
    public bool LabelResolution { get; set; }
    public double LabelRelativeToMass { get; set; }
    public bool LabelMonoisotopicMass { get; set; }
    public bool LabelSpeciesId { get; set; }

    public SpectrumLabelsControlData()
    { }

    /// <summary>
    /// Abundance, minimum charge, monoisotopic mass and species id are not parameters, so they keep
    /// their defaults of false or 0.
    /// </summary>
    public SpectrumLabelsControlData(bool specFlags, bool mass, bool width, bool noise,
                                     bool baseline, bool charge, bool resolution, double relativeToMass)
    {
      SpecLabelFlags = specFlags;
      LabelMass = mass;
      LabelWidth = width;
      LabelNoise = noise;
      LabelBaseline = baseline;
      LabelCharge = charge;
      LabelResolution = resolution;
      LabelRelativeToMass = relativeToMass;
    }

    #region ICloneable Members

    public object Clone()
    {
      // Every property is a bool, int or double, so a memberwise copy shares no state with the
      // source.
      return MemberwiseClone();
    }

    #endregion
  }
}
