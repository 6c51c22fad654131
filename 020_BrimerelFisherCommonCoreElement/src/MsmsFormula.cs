/*
 * Scores a candidate molecular formula against an MS/MS peak list by finding a composition for
 * each fragment peak from only the candidate's own elements. PrepareMsmsPeakList drops peaks below
 * the signal-to-noise cutoff and accumulates the intensity and S/N-weighted mass totals that later
 * serve as score denominators. CalculateMsmsScoresForOneFormula turns the candidate formula into
 * an element set on the shared Composition, tries each peak at charges 1 upward until one gives a
 * result, and passes the matches to ScoreFragments for shift measure and coverage. The
 * Composition's charge is overwritten per attempt and restored afterwards, and the totals persist
 * from the last PrepareMsmsPeakList call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using BrimerelFisher.CommonCore.Data;

namespace BrimerelFisher.CommonCore.Element;

[Serializable]
public class MsMsFormula
{
    /// <summary>
    /// Shared composition engine; its element set is replaced for each candidate formula and its
    /// charge is overwritten for each peak attempt.
    /// </summary>
    private readonly Composition _composition;

    private readonly IElementTable _elementTable;

    /// <summary>
    /// Sum of the intensities kept by PrepareMsmsPeakList; used as the denominator of MS2 coverage.
    /// </summary>
    private double _intensityTotalOfPeakList;

    /// <summary>
    /// A value of -1 means not yet converted; ScoreFragments converts the tolerance at the
    /// precursor mass on first use and reuses it afterwards, e.g. 0.002 Amu at mass 400 gives
    /// 0.002e6 / 400 = 5 ppm.
    /// </summary>
    private double _ppmTolerance = -1;

    /// <summary>
    /// Sum over kept peaks of S/N times mass; used as the denominator of the shift measure.
    /// </summary>
    private double _shiftMeasureNormalization;

    /// <summary>
    /// The total signal to noise of the total MS/MS list.
    /// </summary>
    private double _signalToNoiseTotalOfPeakList;

    /// <summary>
    /// Held through SFitCutoff and copied by Clone.
    /// </summary>
    private double _sfitCutoff = 1;

    /// <summary>
    /// Peaks whose intensity over noise is below this are dropped, e.g. intensity 400 with noise 10
    /// gives 40, which fails the default of 50.
    /// </summary>
    private double _snrCutoff = 50;

    public MsMsFormula()
    {
    }

    /// <summary>
    /// Copies the given composition parameters, then forces the odd/even nitrogen rule, a signed
    /// charge, the same tolerance for MS and MS/MS, and KeepBest 1 so only the top composition is
    /// kept for each peak.
    /// </summary>
    public MsMsFormula(Composition msCompositionParameters, MassTolerance msmsTolerance, int maxCharge, int polarity, bool useProteinElements = false)
    {
        _composition = new Composition(msCompositionParameters);

        _composition.NitrogenRuleUsed = NitrogenRule.OddEven;
        // FixCharge makes the sign follow polarity, e.g. maxCharge 2 with polarity -1 gives -2.
        _composition.Charge = FixCharge(maxCharge, polarity);
        _composition.MassTolerance = msmsTolerance;
        _composition.MsMsMassTolerance = msmsTolerance;
        _composition.KeepBest = 1;
        Polarity = polarity;
        ProteinElements = useProteinElements;
        _elementTable = ProteinElements ? new ProteinElements() : new RepresentativeElements();
    }

    /// <summary>
    /// Starts from an empty Composition with the given RDB limits and uses the supplied element
    /// table; ProteinElements keeps its default of false here.
    /// </summary>
    public MsMsFormula(MassTolerance msmsTolerance, int maxCharge, int polarity, double msmsSignalToNoiseCutoff, IElementTable abundanceData, RDBLimit rdbLimits)
    {
        _snrCutoff = msmsSignalToNoiseCutoff;
        _composition = new Composition();
        _composition.NitrogenRuleUsed = NitrogenRule.OddEven;
        _composition.Charge = FixCharge(maxCharge, polarity);
        _composition.MassTolerance = msmsTolerance;
        _composition.MsMsMassTolerance = msmsTolerance;
        _composition.KeepBest = 1;
        _composition.RDBLimits = rdbLimits;
        Polarity = polarity;

        _elementTable = abundanceData;
    }

    public MsMsFormula(MassTolerance msmsTolerance, int maxCharge, int polarity, double msmsSignalToNoiseCutoff, IElementTable abundanceData, RDBLimit rdbLimits, double mz) : this(msmsTolerance, maxCharge, polarity, msmsSignalToNoiseCutoff, abundanceData, rdbLimits)
    {
        // A non-ppm tolerance is converted at this m/z up front, so ScoreFragments keeps it
        // instead of converting at the precursor mass.
        if (msmsTolerance.Mode != ToleranceMode.Ppm)
        {
            SetPpmTolerance(msmsTolerance, mz);
        }
    }

    public int Polarity { get; set; }

    public bool ProteinElements { get; set; }

    public double SFitCutoff
    {
        get { return _sfitCutoff; }
        set { _sfitCutoff = value; }
    }

    /// <summary>
    /// Gets or sets the signal to noise cutoff.
    /// </summary>
    public double SnrCutoff
    {
        get { return _snrCutoff; }
        set { _snrCutoff = value; }
    }

    /// <summary>
    /// One element parsed from a formula, with its quantity in Number.
    /// </summary>
    private struct ChemicalElement
    {
        public int Number;
        // The name for this element, Carbon14 for C[14]
        public string Element;
    }

    public struct PeakInfo
    {
        public double Intensity;
        public double Noise;
    }

    /// <summary>
    /// Result of scoring one formula; MatchedFragments is excluded from XML serialization.
    /// </summary>
    public struct Scores
    {
        public double MsMsCoverage;
        public double ShiftMeasure;
        public int NumberOfMatches;
        [XmlIgnore]
        public List<FormulaOuts> MatchedFragments;
    }

    /// <summary>
    /// One fragment peak explained by a composition: the peak's mass, the composition's ppm error,
    /// and Score set to the absolute error.
    /// </summary>
    public class FormulaOuts
    {
        public FormulaOuts(string myFormula, double myMass, double myScore, double myError)
        {
            Formula = myFormula;
            Mass = myMass;
            Score = myScore;
            Error = myError;
        }

        public double Error { get; set; }

        public string Formula { get; set; }

        public double Mass { get; set; }

        public PeakInfo PeakInfo { get; set; }

        public double Score { get; set; }
    }
    public Scores CalculateMsmsScoresForOneFormula(SpectralDistanceIntermediateResult interResult, double[] mass, double[] intensity, double[] noise)
    {
        // Takes raw arrays without S/N filtering and leaves the normalization totals as the last
        // PrepareMsmsPeakList call left them.
        MsMsFormula.Scores molecularFormula;
        ConvertFormulaToElementSet(interResult);

        // ProcessOneMsMsPeak overwrites the composition charge for each attempt, so the signed
        // charge is saved here and restored after the list is built.
        var storedCharge = _composition.Charge;
        List<MsMsFormula.FormulaOuts> fullList = CalculateFullList(mass, intensity, noise, (int)storedCharge);
        _composition.Charge = storedCharge;
        molecularFormula = ScoreFragments(interResult, fullList);
        return molecularFormula;
    }

    /// <summary>
    /// This version is for sequence analysis to avoid peak picking each time
    /// </summary>
    /// <param name="peakList"></param>
    /// <param name="interResult"></param>
    /// <returns></returns>
    public Scores CalculateMsmsScoresForOneFormula(SpectralDistanceIntermediateResult interResult, List<SimplePacketMsMs> peakList)
    {
        // Expects a list from PrepareMsmsPeakList, whose totals then match the peaks being scored.
        MsMsFormula.Scores molecularFormula;
        ConvertFormulaToElementSet(interResult);

        var storedCharge = _composition.Charge;
        List<MsMsFormula.FormulaOuts> fullList = CalculateFullList(peakList, (int)storedCharge);
        _composition.Charge = storedCharge;
        molecularFormula = ScoreFragments(interResult, fullList);
        return molecularFormula;
    }

    public object Clone()
    {
        // The clone is built through the six-argument constructor, so the composition settings
        // copied in by the first constructor beyond tolerance, charge and RDB limits, and
        // ProteinElements, are not carried over; the peak-list totals and converted ppm tolerance
        // are copied so the clone can score without re-preparing.
        MsMsFormula result = new MsMsFormula(_composition.MsMsMassTolerance, (int)_composition.Charge, Polarity, SnrCutoff, _elementTable, _composition.RDBLimits);
        result._signalToNoiseTotalOfPeakList = _signalToNoiseTotalOfPeakList;
        result._ppmTolerance = _ppmTolerance;
        result._composition.MsMsMassTolerance = _composition.MsMsMassTolerance;
        result._intensityTotalOfPeakList = _intensityTotalOfPeakList;
        result._signalToNoiseTotalOfPeakList = _signalToNoiseTotalOfPeakList;
        result._shiftMeasureNormalization = _shiftMeasureNormalization;
        result.SFitCutoff = SFitCutoff;
        result.SnrCutoff = SnrCutoff;
        return result;
    }

    public string[] GetElementQuantitiesFromFormula(string formula)
    {
        // Each element becomes a string "mnemonic 0 count", e.g. mnemonic X with quantity 6 gives
        // "X 0 6", in parser order.
        List<ChemicalElement> elementList = FormulaComposition(formula);
        string[] elementQuantities = new string[elementList.Count];
        int n = 0;
        foreach (var element in elementList)
        {
            elementQuantities[n] += element.Element + " 0 " + element.Number;
            n++;
        }

        return elementQuantities;
    }

    /// <summary>
    /// Imports the peak list as masses, intensities and noises and filters out peaks that don't meet signal to noise.  This version will set
    /// the normalization for the shift measure so it is available for calculation later as the packet gets filtered. If the peak is below the S/N
    /// cutoff it is ignored in the calculations.
    /// </summary>
    /// <param name="masses"></param>
    /// <param name="intensities"></param>
    /// <param name="noises"></param>
    /// <returns></returns>
    public List<SimplePacketMsMs> PrepareMsmsPeakList(double[] masses, double[] intensities, double[] noises)
    {
        // Totals are reset before the null check, so an empty or null mass list leaves them at
        // zero.
        _shiftMeasureNormalization = 0;
        _intensityTotalOfPeakList = 0;
        _signalToNoiseTotalOfPeakList = 0;
        List<SimplePacketMsMs> result = new List<SimplePacketMsMs>();
        if (masses == null || masses.Length == 0)
        {
            return result;
        }

        for (int i = 0; i < masses.Length; i++)
        {
            // Noise is only used when its array matches the masses in length; a nonpositive noise
            // is replaced by 1 in the caller's array itself.
            if (noises.Length == masses.Length && noises[i] <= 0)
            {
                noises[i] = 1; //Avoid divide by zero errors and ridiculous signal to noise levels based on noise == 0
            }

            double intensity = intensities[i];
            // With a mismatched noise array every noise is 1, so S/N equals raw intensity.
            double noise = noises.Length == masses.Length ? noises[i] : 1;
            double signalToNoise = intensity / noise;

            // The comparison is inclusive, so a peak exactly at the cutoff is kept.
            if (signalToNoise >= SnrCutoff)  //Filter signal to noise here
            {
                double mass = masses[i];
                result.Add(new SimplePacketMsMs { Mass = mass, Intensity = intensity, Noise = noise });

                _intensityTotalOfPeakList += intensity;
                _signalToNoiseTotalOfPeakList += signalToNoise;

                // A kept peak of mass 200 with S/N 60 adds 12000 to this total.
                _shiftMeasureNormalization += signalToNoise * mass;
            }
        }

        return result;
    }

    /// <summary>
    /// Reduces the element to its single most abundant isotope with count 1; the strict comparison
    /// keeps the first isotope on ties. Nominal mass rounds the monoisotopic mass by adding 0.5 and
    /// truncating, e.g. 31.97 gives 32.
    /// </summary>
    private static ElementWithIsotopes FillElementDetails(ElementList myElement, IElementQuantities element)
    {
        int x = myElement.NumberOfIsotopes;
        double maxAbundance = 0;
        double maxMass = 0;
        for (int y = 0; y < x; y++)
        {
            double currentAbundance = myElement.GetIsotopeAbundance(y);
            if (currentAbundance > maxAbundance)
            {
                maxAbundance = currentAbundance;
                maxMass = myElement.GetIsotopeMass(y);
            }
        }

        ElementWithIsotopes elementWithIsotopes = new ElementWithIsotopes(element);
        elementWithIsotopes.Abundance = [maxAbundance];
        elementWithIsotopes.ExactMass = [maxMass];
        elementWithIsotopes.Count = [1];
        elementWithIsotopes.NominalMass = (int)(myElement.MonoisotopicMass + 0.5);
        return elementWithIsotopes;
    }

    private static double FixCharge(int maxCharge, int polarity)
    {
        return Math.Abs(maxCharge) * polarity;
    }

    /// <summary>
    /// Charges are tried in ascending order and the first that yields a composition stops the loop,
    /// so each peak contributes at most one fragment, at its lowest working charge; a maxCharge
    /// below 1 makes no attempts.
    /// </summary>
    private List<MsMsFormula.FormulaOuts> CalculateFullList(double[] mass, double[] intensity, double[] noise, int maxCharge)
    {
        List<FormulaOuts> formulaOutsList = new List<FormulaOuts>();

        for (int msmsPeak = 0; msmsPeak < mass.Length; msmsPeak++)
        {
            for (int testingCharge = 1; testingCharge <= maxCharge; testingCharge++)
            {
                double noiseForMsMsPeak;
                // A noise array that does not match the masses in length is ignored and noise 1 is
                // used.
                if (noise.Length == mass.Length)
                {
                    noiseForMsMsPeak = noise[msmsPeak];
                }
                else
                {
                    noiseForMsMsPeak = 1;
                }

                if (ProcessOneMsMsPeak(mass[msmsPeak], intensity[msmsPeak], noiseForMsMsPeak, formulaOutsList, testingCharge))
                {
                    break;
                }
            }
        }
        return formulaOutsList;
    }

    /// <summary>
    /// The condensed list version.
    /// </summary>
    /// <param name="peakList"></param>
    /// <param name="maxCharge"></param>
    /// <returns></returns>
    private List<MsMsFormula.FormulaOuts> CalculateFullList(List<SimplePacketMsMs> peakList, int maxCharge)
    {
        List<FormulaOuts> formulaOutsList = new List<FormulaOuts>();

        foreach (var msMsPeak in peakList)
        {
            for (int testingCharge = 1; testingCharge <= maxCharge; testingCharge++)
            {
                if (ProcessOneMsMsPeak(msMsPeak.Mass, msMsPeak.Intensity, msMsPeak.Noise, formulaOutsList, testingCharge))
                {
                    break;
                }
            }
        }
        return formulaOutsList;
    }

    /// <summary>
    /// Weights each fragment by how far its ppm error lies from the precursor's error: full weight
    /// within ppmCutoff, falling linearly to zero at sigmaCutoff. With cutoffs 2 and 6, an error of
    /// 5 against a shift of 1 differs by 4 and gets (6 - 4) / (6 - 2) = 0.5. Each weight is
    /// multiplied by S/N times mass and the sum is scaled to a percentage of the normalization; an
    /// empty list scores 0.
    /// </summary>
    private double ComputeShiftMeasure(List<FormulaOuts> formulaMatchedFragmentationTree, double ppmCutoff, double sigmaCutoff, double shift, double normalization = 1)
    {
        double result = 0.0;
        if (formulaMatchedFragmentationTree.Count <= 0)
        {
            return 0;
        }
        // A zero total, such as when no peak list was prepared, falls back to 1 to avoid dividing
        // by zero.
        if (normalization <= 0)
        {
            normalization = 1;
        }

        foreach (FormulaOuts formulaOuts in formulaMatchedFragmentationTree)
        {
            double updateNumber;
            double error = Math.Abs(formulaOuts.Error - shift);
            if (error <= ppmCutoff)
            {
                updateNumber = 1;
            }
            else if (error < sigmaCutoff)
            {
                updateNumber = (sigmaCutoff - error) / (sigmaCutoff - ppmCutoff);
            }
            else
            {
                updateNumber = 0;
            }

            result += updateNumber * (formulaOuts.PeakInfo.Intensity / formulaOuts.PeakInfo.Noise) * formulaOuts.Mass;
        }

        return 100 * result / normalization;
    }

    private void ConvertFormulaToElementSet(SpectralDistanceIntermediateResult intermediateResult)
    {
        string[] quantities = GetElementQuantitiesFromFormula(intermediateResult.Formula);
        SetElementSet(quantities);
    }

    /// <summary>
    /// Amu uses value × 1e6 / mass and Mmu uses value × 1e3 / mass, e.g. 5 mmu at 500 gives 10 ppm;
    /// Ppm and any other mode return the value unchanged.
    /// </summary>
    private double ConvertToPpmTolerance(MassTolerance tol, double mass)
    {
        var result = tol.Value;
        switch (tol.Mode)
        {
            case ToleranceMode.Ppm:
                break;
            case ToleranceMode.Amu:
                result = tol.Value * 1.0e6 / mass;
                break;
            case ToleranceMode.Mmu:
                result = tol.Value * 1.0e3 / mass;
                break;
            default:
                break;
        }

        return result;
    }

    private string ConvertToSimpleFormula(string formula)
    {
        if (formula == null)
        {
            return string.Empty;
        }
        else
        {
            // Dots in the composition's formula string become spaces; a null formula gives an
            // empty string.
            return formula.Replace('.', ' ');
        }
    }

    /// <summary>
    /// Keeps input order and throws InvalidDataException on a null entry or on a mnemonic the
    /// element table cannot resolve.
    /// </summary>
    private List<ElementWithIsotopes> FindElements(IEnumerable<IElementQuantities> elements)
    {
        List<ElementWithIsotopes> foundElements = new List<ElementWithIsotopes>();

        foreach (var element in elements)
        {
            if (element == null)
            {
                throw new InvalidDataException("Element list contains a null element");
            }

            var elementList = GetElementForMnemonic(element.Mnemonic);

            if (elementList != null)
            {
                var elementWithIsotopes = FillElementDetails(elementList, element);
                foundElements.Add(elementWithIsotopes);
            }
            else
            {
                throw new InvalidDataException("Element list contains an unknown element: " + element.Mnemonic);
            }
        }

        return foundElements;
    }

    private List<ChemicalElement> FormulaComposition(string formula)
    {
        return GetFormulaBounds(formula);
    }

    private ElementList GetElementForMnemonic(string mnemonic)
    {
        if (mnemonic == null) { throw new ArgumentNullException(nameof(mnemonic)); }

        // Parses against this instance's element table, whereas GetFormulaBounds always parses
        // with RepresentativeElements.
        var f = new FormulaParser(_elementTable);

        var elementList = f.DevelopElementStructuresFromString(mnemonic);

        return elementList;
    }

    private List<ChemicalElement> GetFormulaBounds(string formula)
    {
        List<ChemicalElement> result = new List<ChemicalElement>();
        FormulaParser fp = new FormulaParser(new RepresentativeElements());  // Representative isotopes for MS/MS analysis
        StringBuilder buff = new StringBuilder(100);
        ElementList fpList = fp.DevelopElementStructuresFromString(formula);
        // The parser returns a linked list of elements, walked through Next until null.
        while (fpList != null)
        {
            ChemicalElement chemicalElement;
            buff.AppendFormat("{0}{1}", fpList.IsotopeMnemonic, fpList.Quantity);
            chemicalElement.Number = fpList.Quantity;
            chemicalElement.Element = fpList.IsotopeMnemonic;
            result.Add(chemicalElement);
            fpList = fpList.Next;
        }

        return result;
    }

    /// <summary>
    /// A delta of 0.001 at mass 500 gives 2 ppm; a nonpositive mass gives 0.
    /// </summary>
    private double GetPpmError(double deltaMass, double mass)
    {
        if (mass > 0)
        {
            return 1.0e6 * deltaMass / mass;
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Percentage of the kept intensity explained by matched fragments, e.g. matched intensities of
    /// 300 out of a total of 1200 give 25.
    /// </summary>
    private double Ms2Coverage(List<FormulaOuts> formulaMatchedFragmentationTree, double normalization)
    {
        double result = 0.0;

        if (normalization <= 0)
        {
            normalization = 1; //solves div by zero
        }

        for (int ind = 0; ind < formulaMatchedFragmentationTree.Count; ind++)
        {
            result += formulaMatchedFragmentationTree[ind].PeakInfo.Intensity;
        }

        return 100 * result / normalization;
    }

    private bool ProcessOneMsMsPeak(double mass, double intensity, double noise, List<FormulaOuts> msmsFormulaList, int charge)
    {
        // Charge on the shared composition is overwritten per attempt; the scoring methods
        // restore the stored charge afterwards.
        _composition.Charge = charge * Polarity;

        // Only a successful calculation with a nonempty result list adds a fragment and returns
        // true, which ends the charge loop for this peak.
        if (_composition.CalculateComposition(mass))
        {
            if (_composition.ResultList.Any())
            {
                // KeepBest is 1, so the first result is the only candidate.
                var result = _composition.ResultList.ElementAt(0);
                // The ppm error is relative to the composition's mass, not the observed peak mass.
                double error = GetPpmError(result.DeltaMass, result.Mass);

                FormulaOuts formula = new FormulaOuts(ConvertToSimpleFormula(result.Formula), mass, 0, error);

                PeakInfo info = new() { Intensity = intensity, Noise = noise };
                formula.PeakInfo = info;
                // The score is the unsigned error, so smaller is better.
                formula.Score = Math.Abs(error);
                msmsFormulaList.Add(formula);

                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Computes MS2 coverage and shift measures.  Does not set the Sfit score, this is done by the RankMatches method.
    /// </summary>
    /// <param name="intermediateResult"></param>
    /// <param name="allFragmentsForFormula"></param>
    /// <returns></returns>
    private Scores ScoreFragments(SpectralDistanceIntermediateResult intermediateResult, List<MsMsFormula.FormulaOuts> allFragmentsForFormula)
    {
        // Lazily converts the tolerance at the precursor mass; later formulas reuse the first
        // conversion because the field is then positive.
        if (_ppmTolerance <= 0)
        {
            SetPpmTolerance(_composition.MassTolerance, intermediateResult.Mass);
        }

        // The precursor's own ppm error centres the shift window, so fragments erring in the same
        // direction as the precursor are not penalised.
        double mainFormulappmError = 1.0e6 * intermediateResult.DeltaMass / intermediateResult.Mass;

        //We need to ensure non-divide by zero cases are avoided
        double shiftMeasure = ComputeShiftMeasure(allFragmentsForFormula, _ppmTolerance / 3.0, _ppmTolerance, mainFormulappmError, _shiftMeasureNormalization);
        double ms2Coverage = Ms2Coverage(allFragmentsForFormula, _intensityTotalOfPeakList);

        return new Scores()
        {
            ShiftMeasure = shiftMeasure,
            MsMsCoverage = ms2Coverage,
            NumberOfMatches = allFragmentsForFormula.Count,
            MatchedFragments = allFragmentsForFormula
        };
    }

    private void SetCompositionElements(List<ElementWithIsotopes> elementsWithIsotopes)
    {
        _composition.SetElements(elementsWithIsotopes, _elementTable);
    }

    /// <summary>
    /// Replaces the composition's element set with the candidate formula's elements, so each
    /// fragment can only use elements in at most the counts of the candidate.
    /// </summary>
    private void SetElementSet(string[] quantities)
    {
        ElementQuantities[] quants = ElementQuantities.ParseElementQuantities(quantities);

        var elementsWithIsotopes = FindElements(quants);
        SetCompositionElements(elementsWithIsotopes);
    }

    private void SetPpmTolerance(MassTolerance tol, double mass)
    {
        // Overwrites any earlier conversion with the value for this mass.
        _ppmTolerance = ConvertToPpmTolerance(tol, mass);
    }
}
