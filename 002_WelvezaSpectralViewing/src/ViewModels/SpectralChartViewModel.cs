/*
 * Builds and maintains the SciChart series for a mass-spectrum chart with m/z on the x axis.
 * Spectra enter through AddSpectralData, which turns each spectrum into a ChartInfo and hands it
 * to the base class. A ChartInfo holds an intensity series plus optional noise and baseline
 * series. AddSpectralData returns a Guid that the update, stroke, marker and remove methods take
 * later. Charge-state results can be zoomed to and highlighted by a gold marker series, which is
 * found again by its tag. Isotopic fits and peak annotations become extra renderable series, which
 * RemoveAnnotations drops by position after the leading spectrum series.
 */
using Welveza.MassSpectrometry;
using Welveza.SpectralProcessing;
using Welveza.Tools;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.PointMarkers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using TopDownProteomics;
using TopDownProteomics.Chemistry;
using TopDownProteomics.MassSpectrometry;
using TopDownProteomics.Tools;

namespace Welveza.SpectralViewing.ViewModels
{
    /// <summary>
    ///     ChartViewModel for SpectralDataChartSeries
    /// </summary>
    public class SpectralChartViewModel : ChartViewModel
    {
        #region Public Properties

        /// <summary>
        /// Name passed to OnPropertyChanged, so bindings on this property are notified under this
        /// exact string.
        /// </summary>
        public const string RulerYAxisTolerancePropertyName = "RulerYAxisTolerance";

        /// <summary>
        /// Starts at 10; the setter raises a change notification only when the new value differs,
        /// so setting the same value again notifies nothing.
        /// </summary>
        private double _rulerYAxisTolerance = 10;
        public double RulerYAxisTolerance
        {
            get => _rulerYAxisTolerance;
            set
            {
                if (_rulerYAxisTolerance == value)
                    return;
                _rulerYAxisTolerance = value;
                OnPropertyChanged(RulerYAxisTolerancePropertyName);
            }
        }

        public const string RulerEnabledPropertyName = "RulerEnabled";

        /// <summary>
        /// Starts false; like the other ruler flags below, it raises a notification only on a real
        /// change.
        /// </summary>
        private bool _rulerEnabled;
        public bool RulerEnabled
        {
            get => _rulerEnabled;
            set
            {
                if (_rulerEnabled == value)
                    return;
                _rulerEnabled = value;
                OnPropertyChanged(RulerEnabledPropertyName);
            }
        }


        public const string AllowMultipleMeasurementsPropertyName = "AllowMultipleMeasurements";

        private bool _allowMultipleMeasurements = false;
        public bool AllowMultipleMeasurements
        {
            get => _allowMultipleMeasurements;
            set
            {
                if (_allowMultipleMeasurements == value)
                    return;
                _allowMultipleMeasurements = value;
                OnPropertyChanged(AllowMultipleMeasurementsPropertyName);

            }
        }

        public const string AutoAdjustRulerPointsPropertyName = "AutoAdjustRulerPoints";
        private bool _autoAdjustRulerPoints = false;

        public bool AutoAdjustRulerPoints
        {
            get => _autoAdjustRulerPoints;
            set
            {
                if (_autoAdjustRulerPoints == value)
                    return;
                _autoAdjustRulerPoints = value;
                OnPropertyChanged(AutoAdjustRulerPointsPropertyName);
            }
        }



        public const string OriginalRulerPointsPropertyName = "OriginalRulerPoints";
        /// <summary>
        /// Starts true, unlike the other ruler flags except RatioMeasurement.
        /// </summary>
        private bool _originalRulerPoints = true;
        public bool OriginalRulerPoints
        {
            get => _originalRulerPoints;
            set
            {
                if (_originalRulerPoints == value)
                    return;
                _originalRulerPoints = value;
                OnPropertyChanged(OriginalRulerPointsPropertyName);
            }
        }


        public const string RatioMeasurementPropertyName = "RatioMeasurement";
        /// <summary>
        /// Starts true; its setter uses the same changed-value guard as the other properties.
        /// </summary>
        private bool _ratioMeasurement = true;
        public bool RatioMeasurement
        {
            get => _ratioMeasurement;
            set
            {
                if (_ratioMeasurement == value)
                    return;
                _ratioMeasurement = value;
                OnPropertyChanged(RatioMeasurementPropertyName);
            }
        }

        #endregion Public Properties




        /// <summary>
        /// Per-point metadata attached to the selection series built by the second AddSpectralData
        /// overload; IsSelected is a plain auto-property that the chart can flip when a point is
        /// picked.
        /// </summary>
        public class SpectralPointMetaData : SciChart.Charting.Model.DataSeries.IPointMetadata, System.ComponentModel.INotifyPropertyChanged
        {
            #region Implementation of INotifyPropertyChanged
            /// <summary>
            /// The property changed event.
            /// </summary>
            public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
            #endregion
            public bool IsSelected { get; set; }

        }

        /// <summary>
        /// Tag value stamped on the highlight series, so HighlightValidatorResult can find that
        /// series among RenderableSeries and replace it instead of stacking another one.
        /// </summary>
        public static string HighlightViewModelTag = "Highlight";

        public SpectralChartViewModel()
            : base()
        {
            // Every chart built from this view model labels its x axis as m/z.
            this.XAxisTitle = "m/z";
        }

        /// <summary>
        /// Defaults are filled in before the chart info is built: a fresh Guid when none is given,
        /// and black when no stroke is given. The returned id is the key for UpdateSpectralData,
        /// UpdateChartPointMarker, UpdateChartStroke and RemoveSpectralData. Passing an existing
        /// spectrumId lets the caller choose the key.
        /// </summary>
        public async Task<Guid> AddSpectralData(IMzSpectrum spectrum, string name = "Spectrum", bool includeNoise = true, IPointMarker? selectedPointMarker = null, Color? stroke = null, bool isInverted = false, Guid? spectrumId = null, AxisInfo yAxisInfo = null)
        {
            spectrumId ??= Guid.NewGuid();
            stroke ??= Colors.Black;
            var chartInput = GetChartInfo(spectrumId.Value, spectrum, name, selectedPointMarker, stroke.Value, isInverted, yAxisInfo, includeNoise);
            await AddSeries(chartInput, yAxisInfo, inputData: ChartInputData.Create(spectrum));

            return spectrumId.Value;
        }

        /// <summary>
        /// Adds the main spectrum first and awaits it. It then lays over it an invisible impulse
        /// series holding every point of selectedSpectrum, so those points can be shown with
        /// selectedPointMarker when selected.
        /// </summary>
        public async Task AddSpectralData(IMzSpectrum spectrum, string name, IMzSpectrum selectedSpectrum, IPointMarker selectedPointMarker, Color? stroke = null)
        {
            await AddSpectralData(spectrum, name, stroke: stroke);
            // Batches the series addition so the viewport redraws once.
            using (ViewportManager.SuspendUpdates())
            {
                var allUnadjustedMzValues = new XyDataSeries<double, double> { SeriesName = "" };
                var mzIs = selectedSpectrum.GetMz();
                var intensity = selectedSpectrum.GetIntensity();
                // Reads intensity[i] for each m/z index, so the intensity array must be at least
                // as long as the m/z array.
                for (int i = 0; i < mzIs.Length; ++i)
                {
                    allUnadjustedMzValues.Append(mzIs[i], intensity[i], new SpectralPointMetaData { IsSelected = false });
                }

                // Stroke and the 1x1 cross marker are transparent, so this series draws nothing
                // until a point uses SelectedPointMarker.
                RenderableSeries.Add(new ImpulseRenderableSeriesViewModel
                {
                    DataSeries = allUnadjustedMzValues,
                    PointMarker = new CrossPointMarker { Height = 1, Width = 1, Opacity = 1, Fill = Colors.Transparent, Stroke = Colors.Transparent },
                    SelectedPointMarker = selectedPointMarker,
                    Stroke = Colors.Transparent
                });
            }
        }

        public async Task UpdateSpectralData(Guid id, IMzSpectrum spectrum)
        {
            // Replaces the data behind the series registered under id; the series styling is left
            // as it was.
            await this.UpdateSeries(id, ChartInputData.Create(spectrum));
        }

        public void UpdateChartPointMarker(Guid id, IPointMarker selectedPointMarker)
        {
            // If the stored chart view model isn't a BaseRenderableSeriesViewModel, the call
            // changes nothing.
            if (GetById(id).Chart.ViewModel is BaseRenderableSeriesViewModel viewModel)
            {
                viewModel.PointMarker = selectedPointMarker;
            }
        }

        public void UpdateChartStroke(Guid id, Color stroke)
        {
            // Same type check as UpdateChartPointMarker; only the line or impulse stroke colour
            // changes.
            if (GetById(id).Chart.ViewModel is BaseRenderableSeriesViewModel viewModel)
            {
                viewModel.Stroke = stroke;
            }
        }

        public async Task RemoveSpectralData(Guid id)
        {
            await this.RemoveSeries(id);
        }

        /// <summary>
        /// Noise and baseline series are made only when the spectrum carries SampledNoise and
        /// includeNoise is true; otherwise both stay null in the ChartInfo.
        /// </summary>
        private ChartInfo GetChartInfo(Guid guid, IMzSpectrum spectrum, string name, IPointMarker? selectedPointMarker, Color strokeColor, bool isInverted, AxisInfo yAxis, bool includeNoise)
        {
            var mzIntensity = GetMzIntensityChart(spectrum, selectedPointMarker, strokeColor, name, yAxis);
            ChartPair? noise = null;
            ChartPair? baseline = null;
            if (spectrum.SampledNoise != null && includeNoise)
            {
                (noise, baseline) = GetNoise(spectrum.SampledNoise, NoiseColor, yAxis);
            }

            // Any spectrum that isn't an IProfileSpectrum is tagged Centroid here, even though
            // GetMzIntensityChart draws a non-centroid spectrum as a line.
            return new ChartInfo(guid, mzIntensity, noise, baseline, isInverted,
                spectrum is IProfileSpectrum ? PeakDataType.Profile : PeakDataType.Centroid);
        }

        /// <summary>
        /// The data series is created empty, with capacity for spectrum.Length points, and this
        /// method appends nothing to it. Centroid spectra are drawn as impulses, with an invisible
        /// 1x1 cross marker when none is given. All other spectra are drawn as lines, whose marker
        /// may stay null.
        /// </summary>
        private ChartPair GetMzIntensityChart(IMzSpectrum spectrum, IPointMarker pointMarker, Color stroke, string name, AxisInfo yAxis)
        {
            var data = new XyDataSeries<double, double>(spectrum.Length) { SeriesName = name };
            IRenderableSeriesViewModel viewModel;
            if (spectrum is ICentroidSpectrum)
            {
                viewModel = new ImpulseRenderableSeriesViewModel
                {
                    DataSeries = data,
                    PointMarker = pointMarker ?? new CrossPointMarker { Height = 1, Width = 1, Opacity = 1, Fill = Colors.Transparent, Stroke = Colors.Transparent },
                    Stroke = stroke,
                    StrokeThickness = StrokeThickness
                };
            }
            else
            {
                viewModel = new LineRenderableSeriesViewModel
                {
                    DataSeries = data,
                    PointMarker = pointMarker,
                    Stroke = stroke,
                    StrokeThickness = StrokeThickness
                };
            }

            // Without an AxisInfo the series keeps its default y axis.
            if (yAxis != null)
            {
                viewModel.YAxisId = yAxis.Id;
            }

            return new ChartPair(data, viewModel);
        }

        /// <summary>
        /// Both series start empty, with capacity for sampledNoise.Length points, and carry the
        /// names Noise and Baseline. CreateNoiseChartData builds the view models for them.
        /// </summary>
        private (ChartPair? NoisePair, ChartPair? BaselinePair) GetNoise(ISampledNoise sampledNoise, Color noiseColor, AxisInfo yAxis)
        {
            var noise = new XyDataSeries<double, double>(sampledNoise.Length) { SeriesName = "Noise" };
            var baseline = new XyDataSeries<double, double>(sampledNoise.Length) { SeriesName = "Baseline" };

            return CreateNoiseChartData(noiseColor, noise, baseline, yAxis);
        }

        public void AddIsolationWindows(IList<IScanInfo> scanInfos, Brush background = null)
        {
            // A null or empty list adds nothing.
            if (scanInfos == null || scanInfos.Count == 0)
            {
                return;
            }

            foreach (IScanInfo scanInfo in scanInfos)
            {
                // The null-conditional turns a null Precursors list into a null count, which fails
                // the comparison, so such scans are skipped.
                if (scanInfo.Precursors?.Count > 0)
                {
                    foreach (IScanPrecursor precursor in scanInfo.Precursors)
                    {
                        // Each precursor gets a box behind the data, from TargetMz minus the lower
                        // offset to TargetMz plus the upper offset; for example, target 600 with
                        // offsets 1 and 1.5 spans 599 to 601.5. RelativeY mode with Y2 far above 1
                        // stretches the box over the full chart height.
                        var newAnnotation =
                            new BoxAnnotationViewModel
                            {
                                AnnotationCanvas = AnnotationCanvas.BelowChart,
                                X1 = precursor.TargetMz - precursor.IsolationWindowLowerOffset,
                                X2 = precursor.TargetMz + precursor.IsolationWindowUpperOffset,
                                CoordinateMode = AnnotationCoordinateMode.RelativeY,
                                Y1 = 0.0,
                                Y2 = 10000000000d,
                                Background = background ?? new SolidColorBrush(Colors.LightGray)
                            };
                        // Boxes go into Annotations, which RemoveAnnotations clears whole.
                        Annotations.Add(newAnnotation);
                    }
                }
            }
        }

        /// <summary>
        /// The ions sequence is enumerated once for the range and again when highlighting, so it
        /// should give the same items each time.
        /// </summary>
        public void ZoomToChargeStates(IEnumerable<IIsotopicallyResolvedChargeStatePosition> ions,
            bool highlightIons = false)
        {
            var (thomsonMin, thomsonMax) = GetThomsonRange(ions);
            AnimateZoomXAxis(thomsonMin, thomsonMax);

            if (highlightIons)
            {
                HighlightIonResults(ions);
            }
        }

        /// <summary>
        /// Each ion with a non-empty theoretical fit adds a span from its first to its last m/z.
        /// The span is widened to at least 2 and padded by a tenth of its width on each side. When
        /// more than one ion is valid, the union is padded again by 5% of its width. With no valid
        /// ions, the result stays (Double.MaxValue, Double.MinValue).
        /// </summary>
        public Tuple<double, double> GetThomsonRange(IEnumerable<IIsotopicallyResolvedChargeStatePosition> ions)
        {
            using (ViewportManager.SuspendUpdates())
            {
                var min = Double.MaxValue;
                var max = Double.MinValue;
                var numValid = 0;
                foreach (var ion in ions)
                {
                    var ionMzs = ion.GetTheoreticalIsotopeFit().GetMz();
                    if (ionMzs.Length == 0)
                    {
                        continue;
                    }

                    var monoMz = ionMzs[0];
                    var ionRange = ionMzs[^1] - monoMz;
                    // Worked example: a fit from 500.0 to 501.5 has range 1.5, raised to 2.
                    // Padding is 0.2, giving the span 499.8 to 502.2.
                    ionRange = Math.Max(2, ionRange); // Minimum range for small ions
                    var padding = ionRange / 10;
                    monoMz -= padding;
                    ionRange += 2 * padding; // increase range on either side
                    min = Math.Min(min, monoMz);
                    max = Math.Max(max, monoMz + ionRange);
                    numValid++;
                }

                if (numValid > 1)
                {
                    // Example: the union 499.8 to 519.8 is 20 wide, so 1 is added on each side,
                    // giving 498.8 to 520.8.
                    var padding = (max - min) / 20;
                    min -= padding;
                    max += padding;
                }

                return new Tuple<double, double>(min, max);
            }
        }

        /// <summary>
        /// Gathers (m/z, intensity) pairs from each ion's theoretical fit: every peak, or only the
        /// most intense one per ion. It sorts them by m/z and shows them as one gold-marked impulse
        /// series that replaces any earlier highlight.
        /// </summary>
        public void HighlightIonResults(IEnumerable<IIsotopicallyResolvedChargeStatePosition> ions, bool onlyHighlightMostIntensePeak = true)
        {
            // A new view model is built on every call; HighlightValidatorResult swaps it in for
            // the old tagged one.
            var viewModel = new ImpulseRenderableSeriesViewModel();
            var allHighlightedIonPeaks = new List<Tuple<double, double>>();
            foreach (var ion in ions)
            {
                var ionScan = ion.GetTheoreticalIsotopeFit();
                var ionIntensities = ionScan.GetIntensity();
                var mzs = ionScan.GetMz();
                var maxIdx = 0;
                for (int i = 0; i < ionIntensities.Length; i++)
                {
                    if (!onlyHighlightMostIntensePeak)
                    {
                        allHighlightedIonPeaks.Add(new Tuple<double, double>(mzs[i], ionIntensities[i]));
                    }

                    // maxIdx starts at 0 and moves only on a strictly greater intensity, so on
                    // ties the lowest-m/z peak wins. For an empty isotope fit, no single peak is
                    // added below.
                    if (ionIntensities[maxIdx] < ionIntensities[i])
                    {
                        maxIdx = i;
                    }
                }

                if (onlyHighlightMostIntensePeak && ionIntensities.Length > 0)
                {
                    allHighlightedIonPeaks.Add(new Tuple<double, double>(mzs[maxIdx], ionIntensities[maxIdx]));
                }
            }

            // Sorting by m/z keeps x values ascending within the highlight series, no matter what
            // order the ions came in.
            allHighlightedIonPeaks = allHighlightedIonPeaks.OrderBy(x => x.Item1).ToList();
            HighlightValidatorResult(
                allHighlightedIonPeaks.Select(x => x.Item1),
                allHighlightedIonPeaks.Select(x => x.Item2),
                viewModel);
        }

        /// <summary>
        /// The data and style are loaded into the view model first. The loop then remembers the
        /// last series carrying the highlight tag. A series found at a positive index is replaced
        /// in place; in any other case the view model is appended.
        /// </summary>
        private void HighlightValidatorResult(IEnumerable<double> mz, IEnumerable<double> intensity, ImpulseRenderableSeriesViewModel viewModel)
        {
            UpdateRenderableSeries(mz, intensity, viewModel, Colors.Gold, HighlightViewModelTag);
            var index = -1;
            for (int i = 0; i < RenderableSeries.Count; i++)
            {
                if (RenderableSeries[i] is ImpulseRenderableSeriesViewModel impulseRenderableSeriesViewModel &&
                    impulseRenderableSeriesViewModel.Tag != null && ((string)impulseRenderableSeriesViewModel.Tag) == HighlightViewModelTag)
                {
                    index = i;
                }
            }

            if (index > 0)
            {
                RenderableSeries[index] = viewModel;
            }
            else
            {
                RenderableSeries.Add(viewModel);
            }
        }
        /// <summary>
        /// Always makes a new data series, so no points from an earlier highlight carry over. The
        /// ellipse marker is pointMarkerSize square, 12 by default. mz and intensity are appended
        /// pairwise, so the two must have matching counts.
        /// </summary>
        private void UpdateRenderableSeries(IEnumerable<double> mz, IEnumerable<double> intensity, ImpulseRenderableSeriesViewModel viewModel, Color pointMarkerFill, string tag, double pointMarkerSize = 12)
        {
            var dataSeries = new XyDataSeries<double, double>();
            var pointMarker = new EllipsePointMarker { Height = pointMarkerSize, Width = pointMarkerSize, Fill = pointMarkerFill };
            dataSeries.Append(mz, intensity);
            viewModel.DataSeries = dataSeries;
            viewModel.Tag = tag;
            viewModel.PointMarker = pointMarker;
        }

        /// <summary>
        /// Each neutral mass gets one averagine distribution from its Mass, shared by all its
        /// charge states. Each charge state still ends up as its own annotation series.
        /// </summary>
        public void AddInferredNuetralMassAnnotations(Guid? spectrumId, IIsotopicDistributionGenerator generator, ICollection<IInferredNeutralMass> inferredNeutralMasses, IElementProvider provider, Color? color = null)
        {
            foreach (var neutralMass in inferredNeutralMasses)
            {
                var isoDistribution = generator.GetAveragineDistribution(neutralMass.Mass, provider);
                AddSingleInferredNuetralMassAnnotations(spectrumId, isoDistribution, neutralMass, color);
            }
        }

        public void AddSingleInferredNuetralMassAnnotations(Guid? spectrumId, IIsotopicDistribution isoDistribution, IInferredNeutralMass inferredNeutralMass, Color? color = null)
        {
            foreach (var inferredChargeState in inferredNeutralMass.ChargeStates)
            {
                AddChargeStateIsotopicFitAnnotations(spectrumId, isoDistribution, inferredChargeState, color);
            }
        }

        public void AddChargeStateIsotopicFitAnnotations(Guid? spectrumId, IIsotopicDistribution isoDistribution,
            IInferredChargeState chargeState, Color? color = null)
        {
            // maxIntensity is the peak of the uncharged distribution. Enumerable.Max throws on an
            // empty Intensities sequence.
            var scalingFactor = chargeState.ScalingFactor;
            var maxIntensity = isoDistribution.Intensities.Max();
            var annotations = new List<ISpectralAnnotation>();

            IChargedIsotopicDistribution isotopicFit = isoDistribution.CreateChargedDistribution(chargeState.Charge);
            var mz = isotopicFit.GetMz();
            var intensity = isotopicFit.GetIntensity().ToArray();

            var normalizationFactor = 1d;
            // IntraSeries scales the fit so its own tallest point becomes 1 before averagine
            // scaling; for example, a maximum of 0.8 gives a factor of 1.25. InterSeries divides
            // by the stored spectrum's MaxYValue, and only when spectrumId is given. Any other
            // mode keeps the factor at 1.
            if (NormalizationMode == NormalizationMode.IntraSeries)
            {
                normalizationFactor /= intensity.Max();
            }
            else if (NormalizationMode == NormalizationMode.InterSeries)
            {
                if (spectrumId != null)
                {
                    var chartPair = GetById(spectrumId.Value);
                    normalizationFactor /= chartPair.MaxYValue;
                }
            }

            for (int i = 0; i < mz.Length; i++)
            {
                // The scale factor depends only on values fixed before the loop, so every isotope
                // peak is multiplied by the same number.
                intensity[i] *= ProteomicsUtility.GetAveragineScaledIntensity(maxIntensity, scalingFactor, normalizationFactor);
            }

            // A one-item list is passed on, so each charge state becomes a separate renderable
            // series.
            annotations.Add(new SpectralAnnotation(mz, intensity.ToArray()));
            AddIsotopicFitAnnotations(annotations, color);
        }

        public void AddIsotopicFitAnnotations(ICollection<ISpectralAnnotation> annotations, Color? color = null)
        {
            // The fit is drawn as hollow 8x8 triangles with no connecting line, red unless a
            // colour is given.
            Func<XyDataSeries<double, double>, IRenderableSeriesViewModel> createViewModel = (series) =>
            {
                return new XyScatterRenderableSeriesViewModel
                {
                    DataSeries = series,
                    PointMarker = new TrianglePointMarker { Height = 8, Width = 8, Fill = Colors.Transparent, Stroke = color ?? Colors.Red, AntiAliasing = true }
                };
            };
            AddAnnotations(annotations, createViewModel);
        }

        public void AddColoredPeakAnnotations(ICollection<ISpectralAnnotation> annotations, Color? color = null)
        {
            // Peaks are drawn as impulse lines in the given colour, red by default, with an
            // invisible marker.
            Func<XyDataSeries<double, double>, IRenderableSeriesViewModel> createViewModel = (series) =>
            {
                return new ImpulseRenderableSeriesViewModel
                {
                    DataSeries = series,
                    PointMarker = new CrossPointMarker { Height = 1, Width = 1, Opacity = 1, Fill = Colors.Transparent, Stroke = Colors.Transparent },
                    Stroke = color ?? Colors.Red
                };
            };
            AddAnnotations(annotations, createViewModel);
        }

        /// <summary>
        /// Flattens all annotations into one pair of arrays and adds them as a single renderable
        /// series built by createViewModel. It then sets HasAnnotations so RemoveAnnotations knows
        /// series were added. For example, annotations with 3 and 2 points give arrays of length 5.
        /// </summary>
        public void AddAnnotations(ICollection<ISpectralAnnotation> annotations,
            Func<XyDataSeries<double, double>, IRenderableSeriesViewModel> createViewModel)
        {
            if (annotations == null)
            {
                throw new ArgumentNullException(nameof(annotations));
            }

            if (createViewModel == null)
            {
                throw new ArgumentNullException(nameof(createViewModel));
            }

            using (ViewportManager.SuspendUpdates())
            {
                // Array length comes from XValues counts only, so each annotation needs at least
                // as many YValues as XValues.
                int totalCountForSeries = annotations.Sum(x => x.XValues.Count);

                var mzs = new double[totalCountForSeries];
                var intensities = new double[totalCountForSeries];

                int seriesIndex = 0;
                foreach (var annotation in annotations)
                {
                    for (int i = 0; i < annotation.XValues.Count; i++)
                    {
                        mzs[seriesIndex] = annotation.XValues[i];
                        intensities[seriesIndex] = annotation.YValues[i];
                        seriesIndex++;
                    }
                }
                // Sorting with intensities as the items array reorders the intensities alongside
                // the m/z keys, so each pair stays together. After it, mzs is already in
                // ascending order.
                Array.Sort(mzs, intensities);
                // This has no effect on the result, since mzs is already sorted by the paired
                // sort above.
                Array.Sort(mzs);
                // Capacity is set to the exact merged point count before appending.
                var ds = new XyDataSeries<double, double>(totalCountForSeries);
                ds.Append(mzs, intensities);
                RenderableSeries.Add(createViewModel(ds));
                HasAnnotations = true;
            }
        }

        /// <summary>
        /// Annotations such as isolation boxes are cleared on every call. Renderable series are
        /// removed only when HasAnnotations is set.
        /// </summary>
        public void RemoveAnnotations()
        {
            Annotations.Clear();

            if (!HasAnnotations)
            {
                return;
            }

            using (ViewportManager.SuspendUpdates())
            {
                // The first series are kept: three when noise is shown, otherwise one. Example:
                // six series with noise gives removeCount 3, and index 3 is removed three times as
                // later series shift down. If fewer series exist than are kept, removeCount is
                // negative and nothing is removed.
                var startIter = HasNoise ? 3 : 1;
                var removeCount = RenderableSeries.Count - startIter;
                for (int i = 0; i < removeCount; i++)
                {
                    RenderableSeries.RemoveAt(startIter);
                }

                HasAnnotations = false;
            }
        }

        /// <summary>
        /// Label and pattern alternate, separated by pipes, so each pair becomes one entry of the
        /// file dialog in this order.
        /// </summary>
        protected override string GetFileTypeFilter()
        {
            return @"PNG|*.png|BMP|*.bmp|JPEG|*.jpeg|SVG|*.svg|CSV|*.csv|TEXT|*.txt|mzML Files (*.mzML)|*.mzML";
        }
    }

}
