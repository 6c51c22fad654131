/*
 * Text annotation view model that keeps its starting Y1 value, an optional linked series and
 * annotation, and a baseline font size. It reports horizontal and vertical spacing scaled by the
 * ratio of the current font size to that baseline.
 */
using SciChart.Charting.Model.ChartSeries;

namespace Welveza.SpectralViewing.ViewModels;

public class AdjustableTextAnnotationViewModel 
    : TextAnnotationViewModel, IAutoAdjustAnnotationViewModel
{
    public AdjustableTextAnnotationViewModel(double defaultFontSize, 
        double y1OriginalValue, 
        IRenderableSeriesViewModel? linkedSeriesViewModel = null,
        IAnnotationViewModel? linkedAnnotation = null, 
        bool useVisibilityOfAssociatedSeriesVisibility = false)
    {
        DefaultFontSize = defaultFontSize;
        Y1OriginalValue = y1OriginalValue;
        // Y1NewValue starts equal to the original value, so the two differ only after something
        // assigns a new value.
        Y1NewValue = y1OriginalValue;
        LinkedAnnotation = linkedAnnotation;
        LinkedSeriesViewModel = linkedSeriesViewModel;
        UseVisibilityOfAssociatedSeriesVisibility = useVisibilityOfAssociatedSeriesVisibility;
    }

    public double DefaultFontSize { get; }

    public double Y1OriginalValue { get; set; }

    public double Y1NewValue { get; set; }
    
    public IRenderableSeriesViewModel? LinkedSeriesViewModel { get; set; }

    public IAnnotationViewModel? LinkedAnnotation { get; set; }

    public bool UseVisibilityOfAssociatedSeriesVisibility { get; set; }

    public bool AlwaysHideAnnotation { get; set; }

    public double GetXSpacing()
    {
        if (string.IsNullOrEmpty(Text))
            return 0;

        // Width grows with the font size ratio and the text length: FontSize 24, DefaultFontSize
        // 12 and Text "abc" give 12.177 × 2 × 3 = 73.062.
        return 12.177 * FontSize / DefaultFontSize * (Text.Length);
    }

    public double GetYSpacing()
    {
        // Returns a plain ratio, for example 1.5 for FontSize 18 over DefaultFontSize 12.
        return FontSize / DefaultFontSize;
    }
}
