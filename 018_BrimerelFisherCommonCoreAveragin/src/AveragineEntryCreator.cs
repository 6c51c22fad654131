using System;
using System.Collections.Generic;
using System.Text;
using BrimerelFisher.CommonCore.Data;
using BrimerelFisher.CommonCore.Data.Business;
using BrimerelFisher.CommonCore.Data.Interfaces;
using BrimerelFisher.CommonCore.Element;

namespace BrimerelFisher.CommonCore.Averagine
{
    /// <summary>
    /// Computes the isotope distributions for a given formula and mass.
    /// </summary>
    internal class AveragineEntryCreator : IExecute
    {
        /// <summary>
        /// The instance of AveragineEntry that is the output of simulation
        /// </summary>
        public AveragineEntry Entry { get; set; }

        /// <summary>
        /// The formula to simulate
        /// </summary>
        public string Formula { get; set; }
        /// <summary>
        /// The element table used for the simulation
        /// </summary>
        public ElementTableBase ElementTable { get; set; }
        /// <summary>
        /// The mass to simulate at
        /// </summary>
        public double Mass { get; set; }

        /// <summary>
        /// If a mass shift has been applied to the simulation, the mass difference will be placed here
        /// </summary>
        public double MassError { get; set; }

        /// <summary>
        /// The number of isotopic peaks generated
        /// </summary>
        public long Isotopes { get; set; }

        /// <summary>
        /// The default resolution
        /// </summary>
        public int DefaultResolution { get; set; }

        /// <summary>
        /// Additional options to use for performance of the isotopic distribution creation.
        /// </summary>
        public AveraginePerformanceOptions Options { get; set; }

        /// <summary>
        /// run the simulation
        /// </summary>
        public void Execute()
        {
            Entry = CreateEntry(Formula, ElementTable, Mass);
        }
        /// <summary>
        /// The initial simulation parameters to use
        /// </summary>
        /// <param name="elementTable">the element table to simulate with</param>
        /// <param name="currentMass">the mass being simulated</param>
        /// <returns>the configured simulation</returns>
        private Simulation InitSimulator(ElementTableBase elementTable, double currentMass)
        {
            // Custom settings pick either a fixed peak width or a resolution that grows with mass;
            // otherwise the defaults below are used.
            if (Options.UseCustomResolutionSettings)
            {
                // A fixed width is only used when MassMultiplier is positive, since the width is
                // its reciprocal; for example, a multiplier of 4 gives a width of 0.25.
                if (Options.UseConstantMassPeakWidth && Options.MassMultiplier > 0)
                {
                    return new Simulation
                    {
                        AbundanceData = elementTable,
                        IsPeptide = false,
                        AddWater = false,
                        ExponentialScan = false,
                        PeakWidth = 1f / Options.MassMultiplier,
                        Charge = 0,
                        ChargeWidth = 0,
                        CentroidAlgorithm = CentroidAlgorithm.CentroidSimulator,
                        ValleyDefinition = ValleyDefinition.None,
                        Style = Simulation.OutputStyle.ProfileCentroid,
                        SamplesPerPeak = Options.SamplesPerPeak,
                        PeakShape = PeakShape.ElementSimulatorGaussianV2
                    };
                }
                else
                {
                    // Resolution grows with mass and is then clamped to the configured range; for
                    // example, mass 1000 with multiplier 4 gives 4000 before clamping. The maximum
                    // is applied first, so the minimum wins if the two bounds overlap.
                    int res = (int)(currentMass * Options.MassMultiplier);

                    if (res > Options.MaximumResolution)
                        res = Options.MaximumResolution;

                    if (res < Options.MinimumResolution)
                        res = Options.MinimumResolution;

                    return new Simulation
                    {
                        AbundanceData = elementTable,
                        IsPeptide = false,
                        AddWater = false,
                        ExponentialScan = true,
                        Charge = 0,
                        ChargeWidth = 0,
                        CentroidAlgorithm = CentroidAlgorithm.CentroidSimulator,
                        ValleyDefinition = ValleyDefinition.None,
                        Style = Simulation.OutputStyle.ProfileCentroid,
                        SamplesPerPeak = Options.SamplesPerPeak,
                        PeakShape = PeakShape.ElementSimulatorGaussianV2,
                        ResolvingPower = res
                    };
                }
            }

            var s = new Simulation
            {
                AbundanceData = elementTable,
                IsPeptide = false,
                AddWater = false,
                ExponentialScan = true,
                Charge = 0,
                ChargeWidth = 0,
                CentroidAlgorithm = CentroidAlgorithm.CentroidSimulator,
                ValleyDefinition = ValleyDefinition.None,
                Style = Simulation.OutputStyle.ProfileCentroid,
                SamplesPerPeak = 6,
                PeakShape = PeakShape.ElementSimulatorGaussianV2,
                ResolvingPower = Math.Max(DefaultResolution, (int)(currentMass * 4))
            };

            return s;
        }

        /// <summary>
        /// Creates an entry for the given formula and mass combination
        /// </summary>
        /// <param name="formula">the formula to simulate</param>
        /// <param name="elementTable">the element table to simulate with</param>
        /// <param name="currentMass">the mass being simulated</param>
        /// <returns>the entry holding the normalized intensities</returns>
        private AveragineEntry CreateEntry(string formula, ElementTableBase elementTable, double currentMass)
        {
            var s = InitSimulator(elementTable, currentMass);

            if (Options.UseSimulatorOptimizations)
            {
                Optimize(s);
            }

            if (Options.ExtendDynamicRange)
            {
                // Raises the peak count limit and widens the dynamic range to 10 to the power of
                // OrdersOfMagnitude; for example, 6 gives 1,000,000.
                s.PatternOptimizations.MaxPatternPeaks = Isotopes;
                s.PatternOptimizations.DynamicRangeLimit = Math.Pow(10, Options.OrdersOfMagnitude);
            }

            // Same-mass isotopes are filtered only when aggregation is enabled and the mass is at
            // or above AggregateAtMass.
            s.PatternOptimizations.FilterElementIsotopesAtSameMass = (currentMass >= Options.AggregateAtMass &&
                                                                      Options.AggregateElementIsotopes);
            s.PatternOptimizations.IsotopeMergeTolerance = Options.AggregateTolerance;

            // Elements are reordered before simulating so every formula reaches the simulator in
            // the same order of elements.
            string orderedFormula = OrderElements(formula);
            
            FormulaStatistics f;
            SimulationResult[] results;
            double mononiso = 0;
            int numberOfSims;
            double maxInten;
            AveragineEntry entry;

            s.FormulaToSimulate = orderedFormula;
            f = s.Analyze();
            results = s.Simulate();
            // The mass stored in the entry is the formula's LargestIsotopeMass, while the mass
            // error below compares it against the first simulated peak.
            mononiso = f.LargestIsotopeMass;

            maxInten = 0;
            numberOfSims = results.Length;
            for (int i = 0; i < numberOfSims; i++)
            {
                if (results[i].Abundance > maxInten)
                {
                    maxInten = results[i].Abundance;
                }
            }
            // With no results plainMono stays 0, so MassError becomes the whole largest-isotope
            // mass.
            double plainMono = 0;
            if (results.Length > 0)
            {
                plainMono = results[0].Mass;
            }

            MassError = Math.Abs(mononiso - plainMono);
            // Intensities are scaled so the tallest peak is 100; for example, abundances 2, 5 and
            // 1 become 40, 100 and 20. If every abundance is zero, maxInten stays 0 and the
            // division by zero gives NaN values.
            entry = new AveragineEntry(numberOfSims, mononiso);
            for (int i = 0; i < numberOfSims; i++)
            {
                entry.AddValue(i, (float)(results[i].Abundance / maxInten * 100));
            }
            return entry;
        }

        /// <summary>
        /// Creates a standardized format for the given space separated formula such that
        /// all other elements go first in their original order, followed by H, N, S and O,
        /// with C last.  This requires parsing.
        /// </summary>
        /// <param name="formula">the space separated formula</param>
        /// <returns>the reordered formula</returns>
        private string OrderElements(string formula)
        {
            // Splitting on single spaces leaves empty pieces where spaces repeat; they are skipped
            // but still counted so the indexes stay matched to pieces.
            string[] pieces = formula.Split(' ');
            int ii = 0;
            int iC = -1;
            int iH = -1;
            int iN = -1;
            int iO = -1;
            int iS = -1;

            List<int> others = new List<int>(10);

            foreach (var piece in pieces)
            {
                // ignore empty pieces
                if (piece.Length == 0)
                {
                    ii++;
                    continue;
                }

                // a two letter element symbol is never one of C, H, N, O or S
                if ((piece.Length > 1) && (piece[1] >= 'a' && piece[1] <= 'z'))
                {
                    others.Add(ii);
                }
                else
                {
                    var letter = piece[0];
                    switch (letter)
                    {
                        case 'C':
                            // Only the last piece for each of C, H, N, O and S is kept, so a
                            // repeated symbol drops its earlier pieces.
                            iC = ii;
                            break;
                        case 'H':
                            iH = ii;
                            break;
                        case 'N':
                            iN = ii;
                            break;
                        case 'O':
                            iO = ii;
                            break;
                        case 'S':
                            iS = ii;
                            break;
                        default:
                            others.Add(ii);
                            break;
                    }
                }
                ii++;
            }

            // assemble pieces in proper order

            StringBuilder sb = new StringBuilder(50);
            foreach (int index in others)
            {
                sb.Append(pieces[index] + " ");
            }
            if (iH >= 0)
            {
                sb.Append(pieces[iH] + " ");
            }
            if (iN >= 0)
            {
                sb.Append(pieces[iN] + " ");
            }
            if (iS >= 0)
            {
                sb.Append(pieces[iS] + " ");
            }

            if (iO >= 0)
            {
                sb.Append(pieces[iO] + " ");
            }
            if (iC >= 0)
            {
                // C is appended last with no trailing space; without C, the result ends in a
                // space.
                sb.Append(pieces[iC]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Whether to simulate each isotope distribution with parallelism, that is mutliple CPUs at once.  This should typically be true.
        /// </summary>
        public bool SimulateUseParallel { get; set; }

        private void Optimize(Simulation s)
        {
            // Fixed tuning values for the simulator; only the options-driven settings vary between
            // runs.
            s.PatternOptimizations.ElementIsotopePowerSeriesOptimization = 5;
            s.PatternOptimizations.ElementIsotopeCutoffTableOptimization = true;
            s.PatternOptimizations.MayUseThreads = SimulateUseParallel;
            s.PeakShapeCutoff = Options.PeakShapeCutoff;
            s.ProfileGenerationPowerSeriesOptimization = 5;
            s.NoMixtureChecks = true;
            s.PatternOptimizations.ElementIsotopeCutoffKeepAbundances = 300;
            s.PatternOptimizations.CutoffAggression = 3.0;
            s.PatternOptimizations.ComputeFewerIonsBelowMass = 40000;
            s.PipelinedMode = Options.PipelineSimulation;
            // Sorting before profile generation is turned on only when pipelined mode is off, so
            // the two settings always stay opposite.
            s.SortBeforeProfile = !s.PipelinedMode;
            s.PatternOptimizations.IncludeMonisotopicPeak = true;
            s.FastCentroidMode = false;
            s.BinDivisions = Options.SubSamples;
            s.PatternOptimizations.AbsoluteCutoff = Options.AbsoluteCutoff;
        }

    }
}
