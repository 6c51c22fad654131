using System;

using static BrimerelFisher.CommonCore.Basics.Formula;


namespace BrimerelFisher.CommonCore.Xtraction
{
   /// <summary>
   /// Parameters for configurating the XTract engine.
   /// </summary>
   [AttributeUsage ( AttributeTargets.Class | AttributeTargets.Enum | AttributeTargets.Interface
                   | AttributeTargets.Delegate)]
   public sealed class XtractAttribute : Attribute
   {
      /// <summary>
      /// Backing field for <see cref="AddRemainderAfterwards"/>
      /// </summary>
      private bool                     m_addRemainderAferwards;
      /// <summary>
      /// Backing field for <see cref="AdductElement"/>
      /// </summary>
      private AdductElement            m_adductElement = AdductElement.Proton;
      /// <summary>
      /// Backing field for <see cref="AveragineTableName"/>
      /// </summary>
      private string                   m_averagineName;
      /// <summary>
      /// This default is set by a field initializer, not in the constructor. Field initializers run
      /// before the constructor body, so overlaps are considered unless a caller turns them off.
      /// </summary>
      private bool                     m_considerOverlaps = true;
      /// <summary>
      /// Backing field for <see cref="DumpStyle"/>
      /// </summary>
      private int                      m_dumpStyle;
      /// <summary>
      /// Backing field for <see cref="EndCharge"/>
      /// </summary>
      private int                      m_endCharge;
      /// <summary>
      /// Backing field for <see cref="EndMass"/>
      /// </summary>
      private double                   m_endMass;
      /// <summary>
      /// Backing field for <see cref="ExpectedIntensityError"/>
      /// </summary>
      private int                      m_expectedIntensityError;
      /// <summary>
      /// Backing field for <see cref="IsNegativeIon"/>
      /// </summary>
      private bool                     m_isNegativeIon;
      /// <summary>
      /// Backing field for <see cref="LowDeviationFirst"/>
      /// </summary>
      private bool                     m_lowDeviationFirst;
      /// <summary>
      /// Backing field for <see cref="MaxDeviation"/>
      /// </summary>
      private int                      m_maxDeviation;
      /// <summary>
      /// Backing field for <see cref="OptionalSets"/>
      /// </summary>
      private int                      m_optionalFlags;
      /// <summary>
      /// Backing field for <see cref="RemainderThreshold"/>
      /// </summary>
      private int                      m_remainder;
      /// <summary>
      /// Backing field for <see cref="ResolutionAt400"/>
      /// </summary>
      private int                      m_resolutionAt400;
      /// <summary>
      /// Backing field for <see cref="ResolutionDistribution"/>
      /// </summary>
      private ResolutionDistribution   m_resolutionDistribution;
      /// <summary>
      /// Backing field for <see cref="ResultFileName"/>
      /// </summary>
      private string                   m_resultFileName;
      /// <summary>
      /// Backing field for <see cref="SpectrumFileName"/>
      /// </summary>
      private string                   m_spectrumFileName;
      /// <summary>
      /// Backing field for <see cref="StartCharge"/>
      /// </summary>
      private int                      m_startCharge;
      /// <summary>
      /// Backing field for <see cref="StartMass"/>
      /// </summary>
      private double                   m_startMass;
      /// <summary>
      /// Backing field for <see cref="SubstitutionStyle"/>
      /// </summary>
      private SubstitutionType         m_substitutionStyle;
      /// <summary>
      /// Backing field for <see cref="ThresholdLowestIntensity"/>
      /// </summary>
      private int                      m_thresholdLowestIntensity;
      /// <summary>
      /// Backing field for <see cref="ThresholdSN"/>
      /// </summary>
      private double                   m_thresholdSN;
      /// <summary>
      /// Backing field for <see cref="TryCharges"/>
      /// </summary>
      private bool                     m_tryCharges;


      /// <summary>
      /// Initializes a new instance of the <see cref="XtractAttribute"/> class.
      /// </summary>
      public XtractAttribute ()
      {
         // The charge range defaults to 1 to 30. The setters do not check that StartCharge stays
         // at or below EndCharge, or that either is positive.
         m_startCharge = 1;
         m_endCharge = 30;
         // The mass window defaults to 200 to 2000. As with the charges, nothing here keeps
         // StartMass below EndMass.
         m_startMass = 200;
         m_endMass = 2000;
         // The signal-to-noise threshold is a double, so fractional thresholds such as 2.5 can be
         // set.
         m_thresholdSN = 3;
         // This resolution is quoted at 400 m/z, per the ResolutionAt400 property.
         // ResolutionDistribution decides how it is applied at other masses.
         m_resolutionAt400 = 100000;
         // Peptide substitution is what makes these defaults suit peptide data. Change it together
         // with the mass and charge ranges for other sample types.
         m_substitutionStyle = SubstitutionType.Peptide;
         // By its own documentation, this remainder threshold only matters together with
         // AddRemainderAfterwards, which is enabled two lines below.
         m_remainder = 20;
         m_thresholdLowestIntensity = 1;
         // The maximum deviation is an int, so only whole-number deviations can be expressed.
         m_maxDeviation = 40;
         m_addRemainderAferwards = true;
         // ReverseMassRatio is the default, and the property documentation expects it to be the
         // usual choice.
         m_resolutionDistribution = ResolutionDistribution.ReverseMassRatio;
         // Fields not assigned here keep the language defaults: null for the averagine table and
         // file names, 0 for DumpStyle and OptionalSets, and false for IsNegativeIon,
         // LowDeviationFirst and TryCharges.
         m_expectedIntensityError = 3;

         // The custom mass is off by default, so the table mass for AdductElement applies until a
         // caller opts in.
         UseCustomAdductMass = false;
         // This is set once from the proton entry, whatever AdductElement holds. If AdductElement
         // is changed later, this value does not follow it. If UseCustomAdductMass is switched on
         // without setting a mass, the proton mass is used.
         CustomAdductMass = AdductMass (AdductElement.Proton);
      }


      /// <summary>
      /// Gets or sets a value indicating whether [add remainder afterwards].
      /// </summary>
      /// <value><c>true</c> if [add remainder afterwards]; otherwise, <c>false</c>.</value>
      public bool AddRemainderAfterwards
      {
         get
         {
            return m_addRemainderAferwards;
         }
         set
         {
            // The setters store values as given. Range and consistency checks, if any, are left to
            // whoever consumes these settings.
            m_addRemainderAferwards = value;
         }
      }


      /// <summary>
      /// Gets or sets the adduct element.
      /// </summary>
      /// <value>The adduct element.</value>
      public AdductElement AdductElement
      {
         get
         {
            return m_adductElement;
         }
         set
         {
            // Proton is the default, through a field initializer.
            m_adductElement = value;
         }
      }


      /// <summary>
      /// Gets or sets the name of the averagine table.
      /// </summary>
      /// <value>The name of the averagine table.</value>
      public string AveragineTableName
      {
         get
         {
            // This is null until assigned, because the constructor never sets it.
            return m_averagineName;
         }
         set
         {
            m_averagineName = value;
         }
      }


      /// <summary>
      /// Gets or sets a value indicating whether to consider overlaps.
      /// </summary>
      /// <value>
      ///   <c>true</c> if consider overlaps; otherwise, <c>false</c>.
      /// </value>
      public bool ConsiderOverlaps
      {
         get
         {
            return m_considerOverlaps;
         }
         set
         {
            m_considerOverlaps = value;
         }
      }


      /// <summary>
      /// Gets or sets the custom adduct mass.
      /// </summary>
      /// <value>
      /// The custom adduct mass.
      /// </value>
      public double CustomAdductMass
      {
         // This value is read only when UseCustomAdductMass is true, according to that property's
         // documentation. Otherwise the table mass for AdductElement applies.
         get;
         set;
      }


      /// <summary>
      /// Gets or sets the style of Xtract spectral XML dump.
      /// </summary>
      /// <value>The style of spectral XML dump.</value>
      public int DumpStyle
      {
         get
         {
            return m_dumpStyle;
         }
         set
         {
            // This defaults to 0. By the RemainderThreshold documentation, an IgnoreIntensity
            // style here affects whether the remainder threshold is used at all.
            m_dumpStyle = value;
         }
      }


      /// <summary>
      /// Gets or sets the highest charge state to consider when matching isotope envelopes.
      /// </summary>
      /// <value>The ending charge state.</value>
      public int EndCharge
      {
         get
         {
            return m_endCharge;
         }
         set
         {
            m_endCharge = value;
         }
      }


      /// <summary>
      /// Gets or sets the highest mass to consider when matching isotope envelopes.
      /// </summary>
      /// <value>The ending mass.</value>
      public double EndMass
      {
         get
         {
            return m_endMass;
         }
         set
         {
            m_endMass = value;
         }
      }


      /// <summary>
      /// Gets or sets the expected intensity error.
      /// </summary>
      /// <value>The expected intensity error.</value>
      public int ExpectedIntensityError
      {
         get
         {
            return m_expectedIntensityError;
         }
         set
         {
            m_expectedIntensityError = value;
         }
      }


      /// <summary>
      /// Gets or sets a value indicating whether mass charge ratio is negative.
      /// </summary>
      /// <value><c>true</c> if mass charge ratio is negative; otherwise, <c>false</c>.</value>
      public bool IsNegativeIon
      {
         get
         {
            return m_isNegativeIon;
         }
         set
         {
            // This defaults to false, so positive-ion behaviour applies unless a caller sets it.
            m_isNegativeIon = value;
         }
      }


      /// <summary>
      /// Gets or sets a value indicating whether lesser charge states with lower mass deviations
      /// are given precedence over greater charge states of greater mass deviation.
      /// </summary>
      /// <value><c>true</c> if low deviation is first; otherwise, <c>false</c>.</value>
      public bool LowDeviationFirst
      {
         get
         {
            return m_lowDeviationFirst;
         }
         set
         {
            // This defaults to false, so lower charge states with smaller deviations are not given
            // precedence unless a caller asks for it.
            m_lowDeviationFirst = value;
         }
      }


      /// <summary>
      /// Gets or sets the max deviation.
      /// </summary>
      /// <value>The max deviation.</value>
      public int MaxDeviation
      {
         get
         {
            return m_maxDeviation;
         }
         set
         {
            m_maxDeviation = value;
         }
      }


      /// <summary>
      /// Gets or sets the optional aspects of batch processing to be performed.
      /// </summary>
      /// <value>The optional aspects.</value>
      public int OptionalSets
      {
         get
         {
            return m_optionalFlags;
         }
         set
         {
            // This raw int holds OptionalSetFlags bits. IgnorePeakResolution reads one of them,
            // and other bits are stored as given.
            m_optionalFlags = value;
         }
      }


      /// <summary>
      /// Gets or sets the remainder threshold. <see cref="AddRemainderAfterwards"/> and
      /// espexially IgnoreIntensity in <see cref="DumpStyle"/> to use this in any sense
      /// whatsoever
      /// </summary>
      /// <value>The remainder threshold.</value>
      public int RemainderThreshold
      {
         get
         {
            return m_remainder;
         }
         set
         {
            // This stays at the constructor default of 20 until changed, even when
            // AddRemainderAfterwards is false.
            m_remainder = value;
         }
      }


      /// <summary>
      /// Gets or sets the estimated resolution of instrument data. At 400 m/z, almost certainly.
      /// </summary>
      /// <value>The resolution on which to estimate resolution</value>
      public int ResolutionAt400
      {
         get
         {
            return m_resolutionAt400;
         }
         set
         {
            // This is an int, so resolutions are whole numbers. The default is 100000.
            m_resolutionAt400 = value;
         }
      }


      /// <summary>
      /// Gets or sets the resolution distribution. Almost certainly reverse mass ratio.
      /// </summary>
      /// <value>The resolution distribution.</value>
      public ResolutionDistribution ResolutionDistribution
      {
         get
         {
            return m_resolutionDistribution;
         }
         set
         {
            m_resolutionDistribution = value;
         }
      }


      /// <summary>
      /// Gets or sets the name of the result file.
      /// </summary>
      /// <value>Name of the result file.</value>
      public string ResultFileName
      {
         get
         {
            // This is null until assigned. Callers that write results need to supply a name.
            return m_resultFileName;
         }
         set
         {
            m_resultFileName = value;
         }
      }


      /// <summary>
      /// Gets or sets the name of the spectrum file.
      /// </summary>
      /// <value>The name of the spectrum file.</value>
      public string SpectrumFileName
      {
         get
         {
            // This is null until assigned, the same as ResultFileName.
            return m_spectrumFileName;
         }
         set
         {
            m_spectrumFileName = value;
         }
      }


      /// <summary>
      /// Gets or sets the lowest charge state to consider when matching isotope envelopes.
      /// </summary>
      /// <value>The starting charge state.</value>
      public int StartCharge
      {
         get
         {
            return m_startCharge;
         }
         set
         {
            m_startCharge = value;
         }
      }


      /// <summary>
      /// Gets or sets the lowest mass to consider when matching isotope envelopes
      /// </summary>
      /// <value>The starting mass.</value>
      public double StartMass
      {
         get
         {
            return m_startMass;
         }
         set
         {
            m_startMass = value;
         }
      }


      /// <summary>
      /// Gets or sets the substitution style.
      /// </summary>
      /// <value>The substitution style.</value>
      public SubstitutionType SubstitutionStyle
      {
         get
         {
            return m_substitutionStyle;
         }
         set
         {
            m_substitutionStyle = value;
         }
      }


      /// <summary>
      /// Gets or sets the threshold lowest intensity.
      /// </summary>
      /// <value>The threshold lowest intensity.</value>
      public int ThresholdLowestIntensity
      {
         get
         {
            return m_thresholdLowestIntensity;
         }
         set
         {
            // This defaults to 1, which excludes only intensities below that level. Exactly how
            // depends on the engine that reads it.
            m_thresholdLowestIntensity = value;
         }
      }


      /// <summary>
      /// Gets or sets the signal-to-noise threshold.
      /// </summary>
      /// <value>The S/N.</value>
      public double ThresholdSN
      {
         get
         {
            return m_thresholdSN;
         }
         set
         {
            m_thresholdSN = value;
         }
      }


      /// <summary>
      /// Gets or sets a value indicating whether to attempt to overwrite any merging charges
      /// as seen in the charge field if found
      /// </summary>
      /// <value>The try charges.</value>
      public bool TryCharges
      {
         get
         {
            return m_tryCharges;
         }
         set
         {
            // This defaults to false, so charges found in the charge field are left as they are.
            m_tryCharges = value;
         }
      }


      /// <summary>
      /// Use the custom adduct mass from <see cref="CustomAdductMass"/> instead of the table mass.
      /// </summary>
      public bool UseCustomAdductMass
      {
         // This defaults to false in the constructor. Setting it true makes CustomAdductMass,
         // which starts as the proton mass, replace the table value.
         get;
         set;
      }


      /// <summary>
      /// Gets a value indicating whether ignore the peak resolution step.
      /// </summary>
      internal bool IgnorePeakResolution
      {
         get
         {
            // Only the IgnorePeakResolution bit of OptionalSets is tested here, and any other bits
            // set there have no effect on this value. OptionalSets starts at 0, so this is false
            // unless a caller sets the flag.
            return (m_optionalFlags & (int)OptionalSetFlags.IgnorePeakResolution) > 0;
         }
      }


      /// <summary>
      /// Bits of <see cref="OptionalSets"/> read by the engine (bit 4 is the peak shift of the
      /// intensity subtraction).
      /// </summary>
      [Flags]
      public enum Optional
      {
         ReferenceTuned = 1,
         NoOffsetAdjustment = 2,
         ExtendedChargePattern = 8,
         NoChargeCorrection = 16,
         SmoothDeviation = 32,
         KeepTunedWeight = 64,
         NoRestMonoIntCompensation = 128,
         SelfAdapteRemainderThreshold = 256
      }


      /// <summary>
      /// Bits of <see cref="OptionalSets"/> read by the settings themselves.
      /// </summary>
      [Flags]
      public enum OptionalSetFlags
      {
         IgnorePeakResolution = 512
      }
   }
}
