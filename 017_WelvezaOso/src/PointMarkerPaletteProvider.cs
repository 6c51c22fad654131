/*
 * Colours each point marker from its integer Z value. At the start of every series draw it takes
 * the series' XYZ data and builds a map from Z values 1 to 100 to colours running from blue to
 * red: red is 2 × Z and blue is 255 − 2 × Z, so Z 50 gives (100, 0, 155). Points whose Z falls
 * outside 1 to 100 are drawn black.
 */
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.PaletteProviders;
using SciChart.Charting.Visuals.RenderableSeries;
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace Welveza.Oso
{
    public class PointMarkerPaletteProvider : IPointMarkerPaletteProvider
    {
        XyzDataSeries<double, double, int> _theSourceData;

        Dictionary<int, Color> _colorMapDictionary;

        public void OnBeginSeriesDraw(IRenderableSeries series)
        {
            // Throws InvalidCastException unless the series holds double X, double Y and int Z
            // data.
            _theSourceData = (XyzDataSeries<double, double, int>)series.DataSeries;
            _colorMapDictionary = new Dictionary<int, Color>();

            GenerateIntensityColorMap();
        }
        private void GenerateIntensityColorMap()
        {
            _colorMapDictionary = new Dictionary<int, Color>();

            for (int zValue = 1; zValue <= 100; zValue++)
            {
                _colorMapDictionary.Add(zValue, System.Windows.Media.Color.FromRgb(Convert.ToByte(2 * zValue), 0, Convert.ToByte(255 - (2 * zValue))));
            }
        }

        /// <summary>
        /// Depends on OnBeginSeriesDraw having set both fields first.
        /// </summary>
        public PointPaletteInfo? OverridePointMarker(IRenderableSeries series, int index, IPointMetadata metadata)
        {
            if (_colorMapDictionary.ContainsKey(_theSourceData.ZValues[index]))
            {
                return new PointPaletteInfo() { Fill = _colorMapDictionary[_theSourceData.ZValues[index]], Stroke = _colorMapDictionary[_theSourceData.ZValues[index]] };
            }
            else
            {
                return new PointPaletteInfo() { Fill = System.Windows.Media.Colors.Black, Stroke = System.Windows.Media.Colors.Black };
            }
        }
    }
}
