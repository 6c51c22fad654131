/*
 * Describes an annotation view model that can be linked to another annotation, reports X and Y
 * spacing, keeps its original Y1 beside a settable new Y1, and can be hidden permanently.
 */
using SciChart.Charting.Model.ChartSeries;
using System.ComponentModel;

namespace Welveza.SpectralViewing.ViewModels
{
    public interface IAutoAdjustAnnotationViewModel : IAnnotationViewModel, ISciChartElementViewModel, INotifyPropertyChanged
    {
        public IAnnotationViewModel? LinkedAnnotation { get; set; }
        public double GetXSpacing();
        public double GetYSpacing();
        public double Y1OriginalValue { get; }
        public double Y1NewValue { get; set; }
        public bool AlwaysHideAnnotation { get; set; }
    }
}
