/*
 * Infers neutral monoisotopic masses from a centroided spectrum by passing its peaks to an
 * Xtractor deconvolution engine and wrapping what it returns. The InferMass overloads funnel into
 * the seven-argument one. That overload checks the input and builds a KXtractSpectrum from the
 * spectrum's full centroid data. It then runs deconvolution with retries and turns each result
 * group into an XtractInferredMass, whose charge states wrap individual result matches. The
 * results are cleaned up in a finally block once copied, and the engine wrapper is disposed when
 * the method ends.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using Welveza.MassSpectrometry;
using Welveza.SpectralProcessing;
using BrimerelFisher.CommonCore.Data;
using BrimerelFisher.CommonCore.Data.Business;
using BrimerelFisher.CommonCore.XtractResult;
using BrimerelFisher.CommonCore.Xtraction;
using TopDownProteomics;
using TopDownProteomics.Chemistry;

namespace Welveza.Brimerel
{
    /// <summary>
    /// Parameters is used twice: it builds the engine's attribute object, and it supplies the
    /// default m/z range for the one-argument InferMass.
    /// </summary>
    public class Xtract : IAnalysisToInferMass
    {
        public Xtract()
        {
            this.Parameters = new XtractParameters();
        }

        public Xtract(XtractParameters parameters)
        {
            this.Parameters = parameters;
        }

        public XtractParameters Parameters { get; }

        /// <summary>
        /// These two properties must agree with the full InferMass overload, which reports
        /// monoisotopic masses and rejects any spectrum that is not centroided.
        /// </summary>
        public MassType MassType => MassType.Monoisotopic;

        public PeakDataType PeakDataType => PeakDataType.Centroid;

        public ICollection<IInferredNeutralMass> InferMass(IMzSpectrum averagedData, CancellationToken cancellationToken = default(CancellationToken), IProgress<double>? progress = null)
        {
            // The StartMass and EndMass settings are passed here as m/z bounds, so they set the
            // deconvolution window directly.
            return InferMass(averagedData, Parameters.GetParameter<double>(XtractParameters.StartMass), Parameters.GetParameter<double>(XtractParameters.EndMass), cancellationToken, progress);
        }

        public ICollection<IInferredNeutralMass> InferMass(IMzSpectrum spectrum, double startMz, double endMz, CancellationToken cancellationToken = default(CancellationToken), IProgress<double>? progress = null)
        {
            // The same range is used for both the bounds and the window.
            return InferMass(spectrum, startMz, endMz, startMz, endMz, cancellationToken, progress);
        }

        public ICollection<IInferredNeutralMass> InferMass(IMzSpectrum spectrum, double startMz, double endMz, double windowStartMz, double windowEndMz, CancellationToken cancellationToken = default(CancellationToken), IProgress<double>? progress = null)
        {
            // A zero or negative start is rejected before the empty check, so even an empty
            // spectrum throws for it.
            if (startMz <= 0)
                throw new ArgumentException("startMz must be greater than 0", nameof(startMz));

            // An empty spectrum returns before the centroid check, so an empty non-centroid
            // spectrum yields an empty collection instead of an exception.
            if (spectrum.Length == 0)
                return new Collection<IInferredNeutralMass>();

            if (!(spectrum is ICentroidSpectrum))
                throw new InvalidDataException("Xtract only works on centroid data.");

            var centroidSpectrumFullData = ((ICentroidSpectrum)spectrum).GetFullCentroidData();

            // The using declaration disposes the wrapper at the end of the method. That happens
            // after the finally block below, so result cleanup runs before the engine's own
            // CleanUpReXtract.
            using var kxs = KXtractSpectrum.CreateKXtractSpectrum(
                Parameters,
                centroidSpectrumFullData.Mz,
                centroidSpectrumFullData.Intensity,
                centroidSpectrumFullData.Baseline,
                centroidSpectrumFullData.Resolution,
                centroidSpectrumFullData.Noise);
            ResultData? r = null;
            try
            {
                // The engine's StartMass and EndMass come from windowStartMz and windowEndMz. A
                // retry count of 10 allows up to 11 attempts.
                r = RunDeconvolute(kxs, windowStartMz, windowEndMz, 10);

                // break linq chain to ensure ResultGroup is still alive
                List<IInferredNeutralMass> result = new();

                // Each result group becomes one inferred mass, and the list is filled before the
                // finally block calls CleanUp.
                foreach (var resultGroup in r.ResultItems)
                {
                    result.Add(new XtractInferredMass(resultGroup));
                }

                return result;
            }
            finally
            {
                // r stays null when RunDeconvolute throws after its last retry, so the
                // null-conditional skips cleanup in that case.
                r?.CleanUp();
            }
        }

        /// <summary>
        /// Each failure sleeps 100 ms and recurses with retryCount - 1. A failure at retryCount 0
        /// is wrapped in XtractException, with the last error as its inner exception. Starting from
        /// 10, that means 11 attempts and about one second of waiting. Each attempt goes through
        /// KXtractSpectrum.Deconvolute, which clears engine state and rebuilds its input first.
        /// </summary>
        private ResultData RunDeconvolute(KXtractSpectrum kxs, double startMz, double endMz, int retryCount)
        {
            try
            {
                return kxs.Deconvolute(startMz, endMz);
            }
            catch (Exception ex)
            {
                if (retryCount == 0)
                    throw new XtractException("Failed in kxs.Deconvolute().", ex);

                Thread.Sleep(100);
                return RunDeconvolute(kxs, startMz, endMz, retryCount - 1);
            }
        }


        /// <summary>
        /// Holds the caller's input arrays and one Xtractor. Peak rows for the engine are rebuilt
        /// from these arrays on every Deconvolute call. The constructor is private, so instances
        /// come from CreateKXtractSpectrum.
        /// </summary>
        class KXtractSpectrum : IDisposable
        {
            private readonly Xtractor _xtractor;

            public static KXtractSpectrum CreateKXtractSpectrum(XtractParameters kXtractAttributes, IList<double> inputMass, IList<double> inputIntensity, double[] inputBaseline, double[] inputResolution, double[] inputNoise)
            {
                var kxs = new KXtractSpectrum();
                // Deconvolute later overwrites StartMass and EndMass on this same attribute
                // object; the other settings come from the parameters.
                kxs._xtractor!.Attributes = kXtractAttributes.GetXtractAttributes();
                kxs.SetInputMassIntensityData(inputMass, inputIntensity);
                // This call must follow SetInputMassIntensityData, because label arrays are
                // checked against the mass count and a null mass list throws.
                kxs.SetInputLabelData(inputBaseline, inputResolution, inputNoise);
                return kxs;
            }

            private KXtractSpectrum()
            {
                _xtractor = new Xtractor();
                _inputMass = null;
                _inputIntensity = null;
                _inputBaseLine = null;
                _inputResolution = null;
                _inputNoise = null;
                _centroidSpectrum = new System.Collections.ArrayList();
            }

            /// <summary>
            /// If mass or intensity is null or empty, the rows are not rebuilt, and the engine gets
            /// the row list and content type as they were last left.
            /// </summary>
            public ResultData? Deconvolute(double startMass, double endMass)
            {
                _xtractor!.CleanUpReXtract();

                if (_inputMass is not null && _inputIntensity is not null)
                {
                    if (_inputMass!.Count > 0 && _inputIntensity!.Count > 0)
                        InputArrayToXtractionInputData(_inputMass!, _inputIntensity);
                }

                _xtractor.Attributes!.StartMass = startMass;
                _xtractor.Attributes.EndMass = endMass;
                _xtractor.SetCentroidSpectrum(_centroidSpectrum, _centroidSpectrumType);
                _xtractor.Deconvolute(false);
                // The returned ResultData comes from the engine; the caller releases it with
                // CleanUp.
                return _xtractor.Results;
            }

            private void SetInputMassIntensityData(IList<double> inputMass, IList<double> inputIntensity)
            {
                _inputMass = inputMass;
                _inputIntensity = inputIntensity;
            }

            /// <summary>
            /// A label array is flagged usable (1) only when it is non-null and its length equals
            /// the mass count. For example, 500 peaks with a 499-entry noise array leave noise
            /// flagged 0, so every row gets 0.0 noise.
            /// </summary>
            private void SetInputLabelData(double[] inputBaseLine, double[] inputResolution, double[] inputNoise)
            {
                if (_inputMass is null)
                {
                    throw new TopDownException("Can't set label data because input mass in null.");
                }

                _inputBaseLineValue = 0;
                _inputResolutionValue = 0;
                _inputNoiseValue = 0;
                _inputBaseLine = inputBaseLine;
                if (_inputBaseLine is not null && inputBaseLine.Length == _inputMass!.Count)
                {
                    _inputBaseLineValue = 1;
                }
                _inputResolution = inputResolution;
                if (_inputResolution is not null && _inputResolution.Length == _inputMass!.Count)
                {
                    _inputResolutionValue = 1;
                }
                _inputNoise = inputNoise;
                if (_inputNoise is not null && _inputNoise.Length == _inputMass!.Count)
                {
                    _inputNoiseValue = 1;
                }
            }

            /// <summary>
            /// Turns parallel lists into five-value rows for the engine. When lengths differ or
            /// either list is empty, the result is an empty list with content type NoContent.
            /// </summary>
            private void InputArrayToXtractionInputData(IList<double> inputMass, IList<double> inputIntensity)
            {
                // The reset comes first so an early return leaves no stale rows and the NoContent
                // type.
                _centroidSpectrumType = SpectrumContentType.NoContent;
                _centroidSpectrum.Clear();

                if (inputMass is null || inputIntensity is null || inputMass.Count <= 0 || inputIntensity.Count <= 0 || inputMass.Count != inputIntensity.Count)
                {
                    return;
                }

                for (int i = 0; i < inputMass.Count; i++)
                {
                    // A peak whose m/z and intensity are both exactly 0.0 ends the input, and
                    // every peak after it is dropped.
                    if (inputMass[i] == 0.0 && inputIntensity[i] == 0.0)
                        break;

                    // The row order is m/z, intensity, resolution, noise, baseline, which differs
                    // from the order of the factory's arguments. An unflagged or too-short label
                    // array contributes 0.0.
                    double[] array = new double[5]
                    {
                        inputMass[i],
                        inputIntensity[i],
                        (((_inputResolution is null || _inputResolutionValue != 1) || i >= _inputResolution.Length) ? 0.0 : _inputResolution[i]),
                        (((_inputNoise is null || _inputNoiseValue != 1) || i >= _inputNoise.Length) ? 0.0 : _inputNoise[i]),
                        (((_inputBaseLine is null || _inputBaseLineValue != 1) || i >= _inputBaseLine.Length) ? 0.0 : _inputBaseLine[i])
                    };
                    _centroidSpectrum.Add(array);
                }

                // The LabelPeaks type is set only after the loop finishes.
                _centroidSpectrumType = SpectrumContentType.LabelPeaks;
            }

            private IList<double>? _inputMass;
            private IList<double>? _inputIntensity;
            private double[]? _inputBaseLine;
            private double[]? _inputResolution;
            private double[]? _inputNoise;
            private SpectrumContentType _centroidSpectrumType;
            private readonly System.Collections.ArrayList _centroidSpectrum;
            /// <summary>
            /// These three fields are set by SetInputLabelData: 1 means the matching array is used
            /// per peak, and 0 means 0.0 is written instead.
            /// </summary>
            private int _inputBaseLineValue;
            private int _inputResolutionValue;
            private int _inputNoiseValue;

            #region IDisposable Members

            /// <summary>
            /// Dispose only releases engine state through CleanUpReXtract; the stored input
            /// references stay.
            /// </summary>
            public void Dispose()
            {
                if (_xtractor is not null)
                    _xtractor.CleanUpReXtract();
            }

            #endregion
        }

        /// <summary>
        /// Mass and intensities are copied when the object is built, and the ResultGroup reference
        /// is kept. Intensity is the group's own sum, while SumIntensity adds up its matches. Score
        /// is the highest DeviationFactor among the matches, so an empty Items makes Max throw
        /// InvalidOperationException.
        /// </summary>
        [System.Diagnostics.DebuggerDisplay("{Mass}")]
        private class XtractInferredMass : IInferredNeutralMass
        {
            public XtractInferredMass(ResultGroup resultGroup)
            {
                this.ResultGroup = resultGroup;
                this.Mass = resultGroup.MonoisotopicMass;
                this.Intensity = resultGroup.SumIntensity;
                this.SumIntensity = resultGroup.Items.Sum(x => x.SumIntensity);
                this.Score = resultGroup.Items.Max(t => t.DeviationFactor);

                var charges = new List<IInferredChargeState>();
                charges.AddRange(resultGroup.Items.Select(x => new XtractChargeState(x)));
                this.ChargeStates = charges;
            }

            public ResultGroup ResultGroup { get; }
            public double Mass { get; }
            public MassType MassType => MassType.Monoisotopic;
            public double Intensity { get; }
            public double SumIntensity { get; }
            public double Score { get; }
            public ICollection<IInferredChargeState> ChargeStates { get; }
        }

        /// <summary>
        /// Every property reads the stored ResultMatch on each access instead of copying. AverageMz
        /// and AppliedPpmShift are always null.
        /// </summary>
        [System.Diagnostics.DebuggerDisplay("{MonoisotopicMz}@+{Charge}")]
        private class XtractChargeState : IInferredChargeState
        { 
            private readonly ResultMatch _resultMatch;

            public XtractChargeState(ResultMatch resultMatch)
            {
                _resultMatch = resultMatch;
            }

            public int Charge => _resultMatch.ChargeState;
            public double Intensity => _resultMatch.SumIntensity;
            public double? MonoisotopicMz => _resultMatch.CalcMonoisotopicMtoz;
            public double? MostAbundantMz => _resultMatch.MostAbundantMtoz;
            public double? AverageMz => null;

            public double Score => _resultMatch.DeviationFactor;
            /// <summary>
            /// This is a ratio: a most-abundant intensity of 2000 with an engine scaling factor of
            /// 4 gives 500.
            /// </summary>
            public double ScalingFactor => _resultMatch.MostAbundantIntensity / _resultMatch.ScalingFactor;
            public double? AppliedPpmShift => null;
        }
    }

    /// <summary>
    /// This is the type thrown when deconvolution retries run out, with the last failure as its
    /// inner exception.
    /// </summary>
    public class XtractException : TopDownException
    {
        public XtractException() : base() { }

        public XtractException(string message) : base(message) { }

        public XtractException(string message, Exception innerException) : base(message, innerException) { }
    }
}
