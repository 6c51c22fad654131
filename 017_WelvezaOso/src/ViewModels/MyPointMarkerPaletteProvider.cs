/*
 * Colors each point marker of a SciChart series by its Y value: green above 20000, orange above
 * 10000, red above -10000, no override otherwise. The data series is cached at the start of each
 * draw so the per-point calls can read it.
 */
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.PaletteProviders;
using SciChart.Charting.Visuals.RenderableSeries;
using System.Windows.Media;

namespace Welveza.Oso.ViewModels
{
    public class MyPointMarkerPaletteProvider : IPointMarkerPaletteProvider
    {
        private XyDataSeries<double, double> _theSourceData;

        public void OnBeginSeriesDraw(IRenderableSeries series)
        {
            // The cast throws unless the series holds double X and Y values.
            _theSourceData = (XyDataSeries<double, double>)series.DataSeries;
        }

        public PointPaletteInfo? OverridePointMarker(IRenderableSeries series, int index, IPointMetadata metadata)
        {
            // Thresholds are checked highest first, so 15000 fails the first test and gets orange.
            if(_theSourceData.YValues[index] > 20000)
                return new PointPaletteInfo { Fill = Colors.Green, Stroke = Colors.Green };
            
            if(_theSourceData.YValues[index] > 10000)
                return new PointPaletteInfo { Fill = Colors.Orange, Stroke = Colors.Orange };

            if(_theSourceData.YValues[index] > -10000)
                return new PointPaletteInfo { Fill = Colors.Red, Stroke = Colors.Red };

            else return null;
        }

    }
}
