/*
 * Describes one plottable ion property. One delegate pulls a float from each PlotIonInfo and
 * another builds a density kernel centred at a given value, together with a text format and
 * titles. CacheMinimumAndMaximum must run over an ion array before GetMinimum and GetMaximum are
 * meaningful. PerformAdditionalCaching lets subclasses store further statistics from the same
 * array. The mass subclass computes mass from each ion and builds normal kernels whose bandwidth
 * depends on the average charge, so its caching must run before GetKernel.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Welveza.I2MS.ChargeAssignment;
using Welveza.I2MS.Kernel;
using Welveza.KernelDensityEstimation.Kernels;
using System;

namespace Welveza.Oso.ViewModels
{
    public class PlotParameterViewModel : ObservableObject
    {
        private Func<PlotIonInfo, float> _getValue;

        private readonly Func<double, IKernel> _getKernel;

        private double minimum;
        private double maximum;

        public PlotParameterViewModel(PlotParameter parameter, string textFormat,
            Func<PlotIonInfo, float> getValue, Func<double, IKernel> getKernel, string? name = null, string? axisTitle = null)
        {
            Parameter = parameter;
            TextFormat = textFormat;
            // A null or empty name falls back to the enum text, so the mass subclass, which passes
            // string.Empty, is named after PlotParameter.Mass.
            Name = string.IsNullOrEmpty(name) ? parameter.ToString() : name;
            // Only a null axis title falls back to Name, while an empty string is kept as given.
            AxisTitle = axisTitle ?? Name;

            _getValue = getValue;
            _getKernel = getKernel;
        }

        public PlotParameter Parameter { get; set; }
        public string TextFormat { get; set; }
        public string Name { get; }

        public virtual string AxisTitle { get; }

        public float GetValue(PlotIonInfo ion)
        {
            return _getValue(ion);
        }

        public virtual IKernel GetKernel(double value)
        {
            return _getKernel.Invoke(value);
        }

        public void CacheMinimumAndMaximum(PlotIonInfo[] infos)
        {
            // The fields start at the opposite extremes so the first value sets both. With an
            // empty array they stay at double.MaxValue and double.MinValue. Example: values 4, 1,
            // 7 give 1 and 7.
            minimum = double.MaxValue;
            maximum = double.MinValue;

            for (int i = 0; i < infos.Length; i++)
            {
                var value = GetValue(infos[i]);

                minimum = Math.Min(minimum, value);
                maximum = Math.Max(maximum, value);
            }
        }

        public double GetMinimum() { return minimum; }
        public double GetMaximum() { return maximum; }

        public virtual void PerformAdditionalCaching(PlotIonInfo[] infos) { }
    }

    public class MassPlotParameterViewModel : PlotParameterViewModel
    {
        public MassPlotParameterViewModel(IBandwidthCalculator bandwidthCalculator)
            : base(PlotParameter.Mass, "n3", x => (float)ChargeAssignmentUtility.GetMass(x), null, string.Empty)
        {
            BandwidthCalculator = bandwidthCalculator;
        }

        public double AverageCharge { get; private set; }
        public int AverageChargeRounded { get; private set; }
        public IBandwidthCalculator BandwidthCalculator { get; }

        /// <summary>
        /// The title is read from the application resources on each get, which ignores the title
        /// stored by the base constructor and needs Application.Current to exist.
        /// </summary>
        public override string AxisTitle => (string)System.Windows.Application.Current.Resources["axisTitleMass"];

        public override IKernel GetKernel(double value)
        {
            // Example: a value of 3000 with AverageCharge 2.5 and AverageChargeRounded 2 asks for
            // the bandwidth at 1200 for charge 2.
            var bandwidth = BandwidthCalculator.GetBandwidth(value / AverageCharge, AverageChargeRounded);
            return new NormalKernel(value, bandwidth);
        }

        public override void PerformAdditionalCaching(PlotIonInfo[] infos)
        {
            AverageCharge = 0;
            for (int i = 0; i < infos.Length; i++)
            {
                AverageCharge += infos[i].Charge;
            }
            AverageCharge /= infos.Length;
            // Math.Round rounds half to even by default, so charges 2, 3, 3 average 2.667 and
            // round to 3, while an average of 2.5 rounds to 2.
            AverageChargeRounded = (int)Math.Round(AverageCharge);
        }
    }
}
