using System;

namespace BrimerelFisher.CommonCore.Averagine
{
    /// <summary>
    /// A group of options affecting the accuracy and performance of mass spectrometry simulations
    /// </summary>
    public class AveraginePerformanceOptions: ICloneable
    {
        /// <summary>
        /// The number of points to generate per peak.  In some cases this gets multiplied by 10 for low mass 
        /// accuracy averaging, and in other cases the percentage width of the edges of the peaks calculated changes for higher values.  This value is used 
        /// for high mass accuracy trimming.
        /// </summary>
        public int SamplesPerPeak { get; set; }

        
        /// <summary>
        /// The number of subsamples per data point.  Default is now 25, but this will produce some inaccuracies at low precision.
        /// </summary>
        public int SubSamples { get; set; }

        /// <summary>
        /// The percentage of carbon 13 to use
        /// </summary>
        public double Carbon13Percent { get; set; }
        /// <summary>
        /// Indicates whether to override the normal calculation of the carbon ratio, or allow it to be calculated from the current calculation formula's empirical formula
        /// </summary>
        public bool UseCustomCarbonRatio { get; set; }
        /// <summary>
        /// Indicates whether to use the parallel processing loops at all.  Mostly only useful when debugging
        /// because the debugger will be confused by the multi-threaded code otherwise
        /// </summary>
        public bool UseParallelCode { get; set; }
        /// <summary>
        /// Indicates whether to turn on mass simulator code that is designed to take advantage of instruments with 
        /// real resolutions higher for high masses than lower masses to calculate isotopes avoiding 
        /// all the lower m/z isotopes above the PeakShapeCutoff value.
        /// </summary>
        public bool UseSimulatorOptimizations { get; set; }
        /// <summary>
        /// Indicates whether the dynamic range can be calculated to be much higher than the data point limit.  The array sampling limits
        /// can extend up to 1000 times the isotope count maximum to gather dynamic range over much larger samples 
        /// to remove less abundant peaks.
        /// </summary>
        public bool ExtendDynamicRange { get; set; }
        /// <summary>
        /// The number of workers to queue for tasks doing isotope calculations and mass spectrum additions 
        /// </summary>
        public int WorkersToQueue { get; set; }
        /// <summary>
        /// The orders of magnitude cutoff instead of the absolute cutoff
        /// </summary>
        public int OrdersOfMagnitude { get; set; }
        /// <summary>
        /// The number of isotopes used to discover the isotopes
        /// </summary>
        public int MillionsOfIsotopes { get; set; }
        /// <summary>
        /// Should we reduce the size of the list of isotopes for low masses
        /// </summary>
        public bool ReduceIsotopesForLowerMasses { get; set; }
        /// <summary>
        /// The mass step at which the number of isotopes is halved
        /// </summary>
        public int HalfIsotopesMassStep { get; set; }
        /// <summary>
        /// Indicates whether to layer simulated peaks into a pipeline of previously generated peaks, 
        /// so that the addition of the to-be-generated peak is instantaneous
        /// </summary>
        public bool PipelineSimulation { get; set; }
        /// <summary>
        /// The absolute cutoff to ignore an isotope
        /// </summary>
        public double AbsoluteCutoff { get; set; }
        /// <summary>
        /// Indicates whether to automatically estimate the performance options by mass
        /// </summary>
        public bool AutoEstimate { get; set; }
        /// <summary>
        /// The minimum resolution
        /// </summary>
        public int MinimumResolution { get; set; }
        /// <summary>
        /// The maximum resolution.  This is not relevant in auto-estimation, because 
        /// the resolution is re-sampled out at 60,000.
        /// </summary>
        public int MaximumResolution { get; set; }
        /// <summary>
        /// The hump multiplier
        /// </summary>
        public double MassMultiplier { get; set; }
        /// <summary>
        /// Is the peak width is set to the default, is it constant by mass, or proportional to mass (as in Orbitrap instruments have a 
        /// constant resolution, but TOF instruments have a constant mass peak width)
        /// </summary>
        public bool UseConstantMassPeakWidth { get; set; }
        /// <summary>
        /// Use the custom resolution settings, even if we are trimming the peaks for faster performance.  This is mostly 
        /// for experimental purposes.
        /// </summary>
        public bool UseCustomResolutionSettings { get; set; }

        /// <summary>
        /// Only these properties get non-zero defaults. The cutoff, the aggregation settings, the
        /// resolutions and AccuracyLevel stay at 0 or false until they are set directly or by
        /// EstimateOptionsAtMass.
        /// </summary>
        public AveraginePerformanceOptions()
        {
            UseParallelCode = true;
            WorkersToQueue = 8;
            // The constructor leaves this off, but every mass band in EstimateOptionsAtMass turns
            // it on.
            ExtendDynamicRange = false;
            OrdersOfMagnitude = 12;
            MillionsOfIsotopes = 2;
            UseSimulatorOptimizations = true;
            SamplesPerPeak = 6;
            SubSamples = 25; 
            UseConstantMassPeakWidth = true;
            // This equals the value that accuracy level 8 picks.
            PeakShapeCutoff = 0.0000001;
        }

        /// <summary>
        /// Estimates the performance options by the mass
        /// </summary>
        /// <param name="mass"></param>
        public void EstimateOptionsAtMass(double mass)
        {
            // Integer arithmetic, so the 3/2 factor rounds down. For example, 8 processors give 12
            // workers and 5 processors give 7. Only bands 6 and up use this value; lower bands
            // keep a fixed 8.
            var suggestedWorkers = System.Environment.ProcessorCount * 3 / 2;
            // Buckets the mass into 10,000-wide bands, with the minus one putting each exact
            // multiple into the lower band. For example, 10000 gives 9999 / 10000 = 0.9999, which
            // is case 0, while 10001 gives exactly 1, which is case 1. The cast truncates toward
            // zero, so masses from just below 1 down to about -9999 also land in case 0. More
            // negative masses, and masses of 1,020,001 and above (past case 101), take the default
            // branch.
            switch ((int)((mass - 1) / 10000))
            {
                case 0:
                    UseParallelCode = true;
                    WorkersToQueue = 8;
                    ExtendDynamicRange = true;
                    OrdersOfMagnitude = 12;
                    MillionsOfIsotopes = 2;
                    UseSimulatorOptimizations = true;
                    // Stays at 1E-50 through band 7. It then decreases in steps as the mass grows.
                    AbsoluteCutoff = 1E-50;
                    HalfIsotopesMassStep = 20000;
                    PipelineSimulation = true;
                    ReduceIsotopesForLowerMasses = false;
                    break;
                case 1:
                    UseParallelCode = true;
                    WorkersToQueue = 8;
                    ExtendDynamicRange = true;
                    OrdersOfMagnitude = 12;
                    MillionsOfIsotopes = 3;
                    UseSimulatorOptimizations = true;
                    AbsoluteCutoff = 1E-50;
                    HalfIsotopesMassStep = 20000;
                    PipelineSimulation = true;
                    ReduceIsotopesForLowerMasses = true;
                    break;
                case 2:
                    UseParallelCode = true;
                    WorkersToQueue = 8;
                    ExtendDynamicRange = true;
                    OrdersOfMagnitude = 12;
                    MillionsOfIsotopes = 4;
                    UseSimulatorOptimizations = true;
                    AbsoluteCutoff = 1E-50;
                    HalfIsotopesMassStep = 20000;
                    PipelineSimulation = true;
                    ReduceIsotopesForLowerMasses = true;
                    break;
                case 3:
                    UseParallelCode = true;
                    WorkersToQueue = 8;
                    ExtendDynamicRange = true;
                    OrdersOfMagnitude = 12;
                    MillionsOfIsotopes = 5;
                    UseSimulatorOptimizations = true;
                    AbsoluteCutoff = 1E-50;
                    HalfIsotopesMassStep = 20000;
                    PipelineSimulation = true;
                    ReduceIsotopesForLowerMasses = true
                        ;
                    break;
                case 4:
                    UseParallelCode = true;
                    WorkersToQueue = 8;
                    ExtendDynamicRange = true;
                    OrdersOfMagnitude = 12;
                    MillionsOfIsotopes = 6;
                    UseSimulatorOptimizations = true;
                    AbsoluteCutoff = 1E-50;
                    HalfIsotopesMassStep = 20000;
                    PipelineSimulation = true;
                    ReduceIsotopesForLowerMasses = true;
                    break;
                case 5:
                    UseParallelCode = true;
                    WorkersToQueue = 8;
                    ExtendDynamicRange = true;
                    OrdersOfMagnitude = 15;
                    // The count jumps here from 6 in the band below to 22, unlike the steps of 1
                    // between bands 0 and 4.
                    MillionsOfIsotopes = 22;
                    UseSimulatorOptimizations = true;
                    AbsoluteCutoff = 1E-50;
                    HalfIsotopesMassStep = 20000;
                    PipelineSimulation = true;
                    // This is the only band above case 0 that turns reduction off. Masses from 1
                    // to 10,000 and from 50,001 to 60,000 keep the full isotope list.
                    ReduceIsotopesForLowerMasses = false;
                    break;
                case 6:
                    UseParallelCode = true;
                    // From this band upward the worker count follows the processor count instead
                    // of the fixed 8 used by lighter bands.
                    WorkersToQueue = suggestedWorkers;
                    ExtendDynamicRange = true;
                    OrdersOfMagnitude = 30;
                    MillionsOfIsotopes = 100;
                    UseSimulatorOptimizations = true;
                    AbsoluteCutoff = 1E-50;
                    HalfIsotopesMassStep = 20000;
                    PipelineSimulation = true;
                    ReduceIsotopesForLowerMasses = true;
                    break;
                case 7:
                    UseParallelCode = true;
                    WorkersToQueue = suggestedWorkers;
                    ExtendDynamicRange = true;
                    OrdersOfMagnitude = 30;
                    MillionsOfIsotopes = 200;
                    UseSimulatorOptimizations = true;
                    AbsoluteCutoff = 1E-50;
                    HalfIsotopesMassStep = 20000;
                    PipelineSimulation = true;
                    ReduceIsotopesForLowerMasses = true;
                    break;
                case 8:
                    UseParallelCode = true;
                    WorkersToQueue = suggestedWorkers;
                    ExtendDynamicRange = true;
                    OrdersOfMagnitude = 50;
                    MillionsOfIsotopes = 600;
                    UseSimulatorOptimizations = true;
                    AbsoluteCutoff = 1E-55;
                    HalfIsotopesMassStep = 20000;
                    PipelineSimulation = true;
                    ReduceIsotopesForLowerMasses = true;
                    break;
                case 9:
                    UseParallelCode = true;
                    WorkersToQueue = suggestedWorkers;
                    ExtendDynamicRange = true;
                    OrdersOfMagnitude = 50;
                    MillionsOfIsotopes = 1100;
                    UseSimulatorOptimizations = true;
                    AbsoluteCutoff = 1E-55;
                    HalfIsotopesMassStep = 20000;
                    PipelineSimulation = true;
                    ReduceIsotopesForLowerMasses = true;
                    break;
                case 10:
                    UseParallelCode = true;
                    WorkersToQueue = suggestedWorkers;
                    ExtendDynamicRange = true;
                    OrdersOfMagnitude = 55;
                    MillionsOfIsotopes = 4500;
                    UseSimulatorOptimizations = true;
                    AbsoluteCutoff = 1E-60;
                    HalfIsotopesMassStep = 20000;
                    PipelineSimulation = true;
                    ReduceIsotopesForLowerMasses = true;
                    break;
                case 11:
                    UseParallelCode = true;
                    WorkersToQueue = suggestedWorkers;
                    ExtendDynamicRange = true;
                    OrdersOfMagnitude = 55;
                    MillionsOfIsotopes = 6500;
                    UseSimulatorOptimizations = true;
                    AbsoluteCutoff = 1E-60;
                    HalfIsotopesMassStep = 20000;
                    PipelineSimulation = true;
                    ReduceIsotopesForLowerMasses = true;
                    break;
                case 12:
                    UseParallelCode = true;
                    WorkersToQueue = suggestedWorkers;
                    ExtendDynamicRange = true;
                    OrdersOfMagnitude = 55;
                    MillionsOfIsotopes = 10000;
                    UseSimulatorOptimizations = true;
                    AbsoluteCutoff = 1E-60;
                    HalfIsotopesMassStep = 20000;
                    PipelineSimulation = true;
                    ReduceIsotopesForLowerMasses = true;
                    break;
                case 13:
                    UseParallelCode = true;
                    WorkersToQueue = suggestedWorkers;
                    ExtendDynamicRange = true;
                    OrdersOfMagnitude = 55;
                    MillionsOfIsotopes = 20000;
                    UseSimulatorOptimizations = true;
                    AbsoluteCutoff = 1E-60;
                    HalfIsotopesMassStep = 20000;
                    PipelineSimulation = true;
                    ReduceIsotopesForLowerMasses = true;
                    break;
                case 14:
                    UseParallelCode = true;
                    WorkersToQueue = suggestedWorkers;
                    ExtendDynamicRange = true;
                    OrdersOfMagnitude = 55;
                    MillionsOfIsotopes = 40000;
                    UseSimulatorOptimizations = true;
                    AbsoluteCutoff = 1E-60;
                    // From band 14 (mass 140,001 and up), the halving step drops from 20000 to
                    // 18000 and stays there for all heavier bands.
                    HalfIsotopesMassStep = 18000;
                    PipelineSimulation = true;
                    ReduceIsotopesForLowerMasses = true;
                    break;
                case 15:
                    UseParallelCode = true;
                    WorkersToQueue = suggestedWorkers;
                    ExtendDynamicRange = true;
                    OrdersOfMagnitude = 55;
                    MillionsOfIsotopes = 60000;
                    UseSimulatorOptimizations = true;
                    AbsoluteCutoff = 1E-60;
                    HalfIsotopesMassStep = 18000;
                    PipelineSimulation = true;
                    ReduceIsotopesForLowerMasses = true;
                    break;
                // One setting covers masses 160,001 to 250,000.
                case 16:
                case 17:
                case 18:
                case 19:
                case 20:
                case 21:
                case 22:
                case 23:
                case 24:
                    UseParallelCode = true;
                    WorkersToQueue = suggestedWorkers;
                    ExtendDynamicRange = true;
                    OrdersOfMagnitude = 55;
                    MillionsOfIsotopes = 99000;
                    UseSimulatorOptimizations = true;
                    AbsoluteCutoff = 1E-60;
                    HalfIsotopesMassStep = 18000;
                    PipelineSimulation = true;
                    ReduceIsotopesForLowerMasses = true;
                    break;
                // Masses 250,001 to 290,000.
                case 25:
                case 26:
                case 27:
                case 28:
                    UseParallelCode = true;
                    WorkersToQueue = suggestedWorkers;
                    ExtendDynamicRange = true;
                    OrdersOfMagnitude = 60;
                    MillionsOfIsotopes = 200000;
                    UseSimulatorOptimizations = true;
                    AbsoluteCutoff = 1E-70;
                    HalfIsotopesMassStep = 18000;
                    PipelineSimulation = true;
                    ReduceIsotopesForLowerMasses = true;
                    break;
                case 29:
                case 30:
                case 31:
                    UseParallelCode = true;
                    WorkersToQueue = suggestedWorkers;
                    ExtendDynamicRange = true;
                    OrdersOfMagnitude = 67;
                    MillionsOfIsotopes = 200000;
                    UseSimulatorOptimizations = true;
                    AbsoluteCutoff = 1E-80;
                    HalfIsotopesMassStep = 18000;
                    PipelineSimulation = true;
                    ReduceIsotopesForLowerMasses = true;
                    break;
                case 32:
                case 33:
                case 34:
                    UseParallelCode = true;
                    WorkersToQueue = suggestedWorkers;
                    ExtendDynamicRange = true;
                    OrdersOfMagnitude = 75;
                    MillionsOfIsotopes = 500000;
                    UseSimulatorOptimizations = true;
                    AbsoluteCutoff = 1E-85;
                    HalfIsotopesMassStep = 18000;
                    PipelineSimulation = true;
                    ReduceIsotopesForLowerMasses = true;
                    break;
                case 35:
                case 36:
                case 37:
                    UseParallelCode = true;
                    WorkersToQueue = suggestedWorkers;
                    ExtendDynamicRange = true;
                    OrdersOfMagnitude = 80;
                    MillionsOfIsotopes = 700000;
                    UseSimulatorOptimizations = true;
                    AbsoluteCutoff = 1E-100;
                    HalfIsotopesMassStep = 18000;
                    PipelineSimulation = true;
                    ReduceIsotopesForLowerMasses = true;
                    break;
                case 38:
                case 39:
                case 40:
                    UseParallelCode = true;
                    WorkersToQueue = suggestedWorkers;
                    ExtendDynamicRange = true;
                    OrdersOfMagnitude = 90;
                    MillionsOfIsotopes = 900000;
                    UseSimulatorOptimizations = true;
                    AbsoluteCutoff = 1E-110;
                    HalfIsotopesMassStep = 18000;
                    PipelineSimulation = true;
                    ReduceIsotopesForLowerMasses = true;
                    break;
                case 41:
                case 42:
                case 43:
                case 44:
                case 45:
                    UseParallelCode = true;
                    WorkersToQueue = suggestedWorkers;
                    ExtendDynamicRange = true;
                    OrdersOfMagnitude = 100;
                    MillionsOfIsotopes = 900000;
                    UseSimulatorOptimizations = true;
                    AbsoluteCutoff = 1E-110;
                    HalfIsotopesMassStep = 18000;
                    PipelineSimulation = true;
                    ReduceIsotopesForLowerMasses = true;
                    break;
                case 46:
                case 47:
                case 48:
                case 49:
                    UseParallelCode = true;
                    WorkersToQueue = suggestedWorkers;
                    ExtendDynamicRange = true;
                    OrdersOfMagnitude = 110;
                    MillionsOfIsotopes = 900000;
                    UseSimulatorOptimizations = true;
                    AbsoluteCutoff = 1E-110;
                    HalfIsotopesMassStep = 18000;
                    PipelineSimulation = true;
                    ReduceIsotopesForLowerMasses = true;
                    break;
                case 50:
                case 51:
                case 52:
                case 53:
                case 54:
                    UseParallelCode = true;
                    WorkersToQueue = suggestedWorkers;
                    ExtendDynamicRange = true;
                    OrdersOfMagnitude = 120;
                    MillionsOfIsotopes = 1100000;
                    UseSimulatorOptimizations = true;
                    AbsoluteCutoff = 1E-130;
                    HalfIsotopesMassStep = 18000;
                    PipelineSimulation = true;
                    ReduceIsotopesForLowerMasses = true;
                    break;
                case 55:
                case 56:
                case 57:
                case 58:
                    UseParallelCode = true;
                    WorkersToQueue = suggestedWorkers;
                    ExtendDynamicRange = true;
                    OrdersOfMagnitude = 130;
                    MillionsOfIsotopes = 1200000;
                    UseSimulatorOptimizations = true;
                    AbsoluteCutoff = 1E-130;
                    HalfIsotopesMassStep = 18000;
                    PipelineSimulation = true;
                    ReduceIsotopesForLowerMasses = true;
                    break;
                case 59:
                case 60:
                case 61:
                    UseParallelCode = true;
                    WorkersToQueue = suggestedWorkers;
                    ExtendDynamicRange = true;
                    OrdersOfMagnitude = 135;
                    MillionsOfIsotopes = 1300000;
                    UseSimulatorOptimizations = true;
                    AbsoluteCutoff = 1E-135;
                    HalfIsotopesMassStep = 18000;
                    PipelineSimulation = true;
                    ReduceIsotopesForLowerMasses = true;
                    break;
                case 62:
                case 63:
                case 64:
                    UseParallelCode = true;
                    WorkersToQueue = suggestedWorkers;
                    ExtendDynamicRange = true;
                    OrdersOfMagnitude = 140;
                    MillionsOfIsotopes = 1400000;
                    UseSimulatorOptimizations = true;
                    AbsoluteCutoff = 1E-140;
                    HalfIsotopesMassStep = 18000;
                    PipelineSimulation = true;
                    ReduceIsotopesForLowerMasses = true;
                    break;
                case 65:
                case 66:
                case 67:
                    UseParallelCode = true;
                    WorkersToQueue = suggestedWorkers;
                    ExtendDynamicRange = true;
                    OrdersOfMagnitude = 145;
                    MillionsOfIsotopes = 1500000;
                    UseSimulatorOptimizations = true;
                    AbsoluteCutoff = 1E-150;
                    HalfIsotopesMassStep = 18000;
                    PipelineSimulation = true;
                    ReduceIsotopesForLowerMasses = true;
                    break;
                case 68:
                case 69:
                case 70:
                    UseParallelCode = true;
                    WorkersToQueue = suggestedWorkers;
                    ExtendDynamicRange = true;
                    OrdersOfMagnitude = 155;
                    MillionsOfIsotopes = 1600000;
                    UseSimulatorOptimizations = true;
                    AbsoluteCutoff = 1E-155;
                    HalfIsotopesMassStep = 18000;
                    PipelineSimulation = true;
                    ReduceIsotopesForLowerMasses = true;
                    break;
                case 71:
                case 72:
                case 73:
                    UseParallelCode = true;
                    WorkersToQueue = suggestedWorkers;
                    ExtendDynamicRange = true;
                    OrdersOfMagnitude = 160;
                    MillionsOfIsotopes = 1700000;
                    UseSimulatorOptimizations = true;
                    AbsoluteCutoff = 1E-160;
                    HalfIsotopesMassStep = 18000;
                    PipelineSimulation = true;
                    ReduceIsotopesForLowerMasses = true;
                    break;
                case 74:
                case 75:
                case 76:
                case 77:
                    UseParallelCode = true;
                    WorkersToQueue = suggestedWorkers;
                    ExtendDynamicRange = true;
                    OrdersOfMagnitude = 170;
                    MillionsOfIsotopes = 1800000;
                    UseSimulatorOptimizations = true;
                    AbsoluteCutoff = 1E-170;
                    HalfIsotopesMassStep = 18000;
                    PipelineSimulation = true;
                    ReduceIsotopesForLowerMasses = true;
                    break;
                case 78:
                case 79:
                case 80:
                case 81:
                    UseParallelCode = true;
                    WorkersToQueue = suggestedWorkers;
                    ExtendDynamicRange = true;
                    OrdersOfMagnitude = 180;
                    MillionsOfIsotopes = 2000000;
                    UseSimulatorOptimizations = true;
                    AbsoluteCutoff = 1E-180;
                    HalfIsotopesMassStep = 18000;
                    PipelineSimulation = true;
                    ReduceIsotopesForLowerMasses = true;
                    break;
                case 82:
                case 83:
                case 84:
                case 85:
                case 86:
                    UseParallelCode = true;
                    WorkersToQueue = suggestedWorkers;
                    ExtendDynamicRange = true;
                    OrdersOfMagnitude = 190;
                    MillionsOfIsotopes = 2200000;
                    UseSimulatorOptimizations = true;
                    AbsoluteCutoff = 1E-190;
                    HalfIsotopesMassStep = 18000;
                    PipelineSimulation = true;
                    ReduceIsotopesForLowerMasses = true;
                    break;
                case 87:
                case 88:
                case 89:
                case 90:
                case 91:
                case 92:
                    UseParallelCode = true;
                    WorkersToQueue = suggestedWorkers;
                    ExtendDynamicRange = true;
                    OrdersOfMagnitude = 200;
                    MillionsOfIsotopes = 2500000;
                    UseSimulatorOptimizations = true;
                    AbsoluteCutoff = 1E-200;
                    HalfIsotopesMassStep = 18000;
                    PipelineSimulation = true;
                    ReduceIsotopesForLowerMasses = true;
                    break;
                case 93:
                case 94:
                case 95:
                case 96:
                case 97:
                    UseParallelCode = true;
                    WorkersToQueue = suggestedWorkers;
                    ExtendDynamicRange = true;
                    OrdersOfMagnitude = 210;
                    MillionsOfIsotopes = 3000000;
                    UseSimulatorOptimizations = true;
                    AbsoluteCutoff = 1E-210;
                    HalfIsotopesMassStep = 18000;
                    PipelineSimulation = true;
                    ReduceIsotopesForLowerMasses = true;
                    break;
                case 98:
                case 99:
                case 100:
                case 101:
                    UseParallelCode = true;
                    WorkersToQueue = suggestedWorkers;
                    ExtendDynamicRange = true;
                    OrdersOfMagnitude = 220;
                    MillionsOfIsotopes = 3500000;
                    UseSimulatorOptimizations = true;
                    AbsoluteCutoff = 1E-220;
                    HalfIsotopesMassStep = 18000;
                    PipelineSimulation = true;
                    ReduceIsotopesForLowerMasses = true;
                    break;
                // Covers every mass at or above 1,020,001 and also masses below about -9999. These
                // get the largest isotope count and the smallest cutoff in the table.
                default:
                    UseParallelCode = true;
                    WorkersToQueue = suggestedWorkers;
                    ExtendDynamicRange = true;
                    OrdersOfMagnitude = 230;
                    MillionsOfIsotopes = 4000000;
                    UseSimulatorOptimizations = true;
                    AbsoluteCutoff = 1E-230;
                    HalfIsotopesMassStep = 18000;
                    PipelineSimulation = true;
                    ReduceIsotopesForLowerMasses = true;
                    break;
            }

            // Now choose the sample-rate-related options
            switch (AccuracyLevel)
            {
                // Levels 8 and 9 differ only in AggregateTolerance, with 125 for level 8 and 80
                // for level 9.
                case 8:
                    // Mostly affects trimmed peaks: increase subsamples to make heavier peaks accurate
                    // Increase samples per peak to make shoulder peaks accurate
                    // Shrink the width of peaks (drop the cutoff) to remove unwanted little peaks
                    // in between the real peaks
                    SubSamples = 25;
                    SamplesPerPeak = 40;
                    PeakShapeCutoff = 0.0000001;
                    AggregateElementIsotopes = true;
                    AggregateTolerance = 125;
                    // Every accuracy branch sets this to 2000, so AccuracyLevel never changes it.
                    AggregateAtMass = 2000;
                    break;
                case 9:
                    // Mostly affects trimmed peaks: increase subsamples to make heavier peaks accurate
                    // Increase samples per peak to make shoulder peaks accurate
                    // Shrink the width of peaks (drop the cutoff) to remove unwanted little peaks
                    // in between the real peaks
                    SubSamples = 25;
                    SamplesPerPeak = 40;
                    PeakShapeCutoff = 0.0000001;
                    AggregateElementIsotopes = true;
                    AggregateTolerance = 80;
                    AggregateAtMass = 2000;
                    break;
                case 7:
                    SubSamples = 25;
                    SamplesPerPeak = 30;
                    PeakShapeCutoff = 0.0000005;
                    AggregateElementIsotopes = true;
                    AggregateTolerance = 125;
                    AggregateAtMass = 2000;
                    break;
                case 4:
                    // For auto estimation, it has been shown that this gets 125ppm to within 2 ppm
                    SubSamples = 10;
                    SamplesPerPeak = 12;
                    PeakShapeCutoff = 0.00001;
                    AggregateElementIsotopes = true;
                    AggregateTolerance = 125;
                    AggregateAtMass = 2000;
                    break;
                // Levels 5 and 6 assign identical values.
                case 5:
                    // For auto estimation, it has been shown that this gets 100ppm to about 1 ppm
                    SubSamples = 10;
                    SamplesPerPeak = 20;
                    PeakShapeCutoff = 0.000001;
                    AggregateElementIsotopes = true;
                    AggregateTolerance = 125;
                    AggregateAtMass = 2000;
                    break;
                case 6:
                    SubSamples = 10;
                    SamplesPerPeak = 20;
                    PeakShapeCutoff = 0.000001;
                    AggregateElementIsotopes = true;
                    AggregateTolerance = 125;
                    AggregateAtMass = 2000;
                    break;
                case 3:
                    SubSamples = 10;
                    SamplesPerPeak = 8;
                    PeakShapeCutoff = 0.00005;
                    AggregateElementIsotopes = true;
                    AggregateTolerance = 160;
                    AggregateAtMass = 2000;
                    break;
                // Levels 0, 1 and 2 share the coarsest settings: the fewest samples per peak, the
                // widest peak cutoff and the loosest aggregation tolerance.
                case 1:
                case 2:
                case 0:
                    SubSamples = 10;
                    SamplesPerPeak = 6;
                    PeakShapeCutoff = 0.0001;
                    AggregateElementIsotopes = true;
                    AggregateTolerance = 200;
                    AggregateAtMass = 2000;
                    break;
                // The default uses the same sample counts as levels 8 and 9. Its peak cutoff is
                // half that of level 8, and its tolerance is tighter at 60.
                default:
                    SubSamples = 25;
                    SamplesPerPeak = 40;
                    PeakShapeCutoff = 0.00000005;
                    AggregateElementIsotopes = true;
                    AggregateTolerance = 60;
                    AggregateAtMass = 2000;
                    // This runs after the mass switch, so it scales whatever count that switch
                    // chose for this mass. Moving it before the mass switch would discard it.
                    // Integer division rounds down, so 2 becomes 3 and 3 becomes 4. The largest
                    // mass value, 4,000,000, becomes 6,000,000, and the intermediate 12,000,000
                    // still fits in an int.
                    MillionsOfIsotopes = (MillionsOfIsotopes * 3 )/2;
                    break;
            }

        }

        /// <summary>
        /// Sets the tolerance for combining averages of elements to reduce the number of isotope combinations at given masses
        /// </summary>
        public int AggregateTolerance { get; set; }

        /// <summary>
        /// Sets the ppm tolerance mass for using average isotopes at lower masses instead of the element-by-element isotope
        /// discoveries, since we don't need high accuracy at low masses.
        /// </summary>
        public int AggregateAtMass { get; set; }


        /// <summary>
        /// Read by EstimateOptionsAtMass to pick the sampling settings, so set it before calling
        /// that method. The constructor leaves it at 0, which selects the coarsest group (0 to 2).
        /// Values 7, 8 and 9 are the finest named levels. Any value not listed, including negatives
        /// and anything above 9, falls to the default branch, which is finer still and also
        /// enlarges MillionsOfIsotopes.
        /// </summary>
        public int AccuracyLevel { get; set; }


        /// <inheritdoc />
        public object Clone()
        {
            // A shallow copy, which is enough here because every property is a value type.
            // Changing the copy never affects the original.
            return MemberwiseClone();
        }

        /// <summary>
        /// The cutoff below which the edges of the simulated peak shape are ignored
        /// </summary>
        public double PeakShapeCutoff { get; set; }

        /// <summary>
        /// Indicates whether we want to use the averages of elements at low masses.   We either attempt to get 
        /// the cutoff within the tolerance, or use the cutoff regardless so we can have predictable results
        /// </summary>
        public bool AggregateElementIsotopes { get; set; }
    }



}
