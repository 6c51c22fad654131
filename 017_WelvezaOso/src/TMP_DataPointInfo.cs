namespace SciChart.Charting.ChartModifiers { public class DataPointInfo {} }
