using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

using BrimerelFisher.CommonCore.Data;
using BrimerelFisher.CommonCore.Data.Business;
using BrimerelFisher.CommonCore.PlotCore.Renderers;


namespace BrimerelFisher.CommonCore.PlotCore.Plotters
{

    /// <summary>
    /// Class abstract base class for all 2D plotters
    /// </summary>
    public abstract class PlotterBase<T> : SimplePlotterBase<T>, Interfaces.IPlotterBase
        where T : XYGraphBase, new()
    {
        /// <summary>
        /// Label precision
        /// </summary>
        [Category("Graph-Properties"),
         DefaultValue(2),
         Description("PeakLabel precision")]
        public int Precision
        {
            // Shares storage with LabelDecimals, so changing either property changes both.
            get { return Plot.LabelDecimals; }
            set { Plot.LabelDecimals = value; }
        }

        /// <summary>
        /// List of trace colors
        /// </summary>
        [Description("Trace Colors")]
        public List<PlotColor> TraceColors
        {
            get { return Plot.TraceColors; }
            set
            {
                // A null list is ignored, keeping the existing colors, so Plot.TraceColors is
                // never replaced with null.
                if (value != null)
                    Plot.TraceColors = value;
            }
        }

        /// <summary>
        /// List of trace pen thickness
        /// </summary>
        [Category("Graph-Properties"),
         Description("Trace Thickness")]
        public List<float> TraceThickness
        {
            get { return Plot.TraceThickness; }
            set
            {
                // A null list is ignored, keeping the existing thicknesses.
                if (value != null)
                    Plot.TraceThickness = value;
            }
        }

        /// <summary>
        /// List of trace dash styles
        /// </summary>
        [Category("Graph-Properties"),
         Description("Trace Dash Style")]
        public List<PlotDashStyle> TraceDashStyle
        {
            get { return Plot.TraceDashStyle; }
            set
            {
                // A null list is ignored, keeping the existing dash styles.
                if (value != null)
                    Plot.TraceDashStyle = value;
            }
        }

        /// <summary>
        /// Flag: use fixed scaling
        /// </summary>
        [Category("Graph-Properties"), 
         DefaultValue(false), 
         Description("Flag: Fix scaling to application provided value")]
        public bool FixedNormalization
        {
            get { return Plot.FixScale; }
            set { Plot.FixScale = value; }
        }

        /// <summary>
        /// Fixed normalization scale factor
        /// </summary>
        [Category("Graph-Properties"),
         DefaultValue(100),
         Description("Fixed scaling value (100%), when FixedNormalization is set")]
        public double FixedNormalizationValue
        {
            get { return Plot.TraceScaleValue; }
            set { Plot.TraceScaleValue = value; }
        }

        /// <summary>
        /// Number of decimals in scales and labels
        /// </summary>
        [Category("Graph-Properties"),
         DefaultValue(2),
         Description("Number of Decimal places.")]
        public int LabelDecimals
        {
            get { return Plot.LabelDecimals; }
            set { Plot.LabelDecimals = value; }
        }

        /// <summary>
        /// Flag: overlay all traces
        /// </summary>
        [Category("Graph-Properties"),
         DefaultValue(false),
         Description("Overlay traces")]
        public bool Overlay
        {
            get { return Plot.Overlay; }
            set { Plot.Overlay = value; }
        }

        /// <summary>
        /// Skew angle for overlaid traces
        /// </summary>
        [Category("Graph-Properties"),
         Description("Skew angle for overlaid traces")]
        public double Skew
        {
            get { return Plot.Skew; }
            set { Plot.Skew = value; }
        }

        /// <summary>
        /// Elevation 
        /// </summary>
        [Category("Graph-Properties"),
         Description("Elevation for overlaid traces")]
        public double Elevation
        {
            get { return Plot.Elevation; }
            set { Plot.Elevation = value; }
        }

        /// <summary>
        /// Flag: draw backdrop in overlaid traces
        /// </summary>
        [Category("Graph-Properties"),
         Description("Draw Backdrop in overlaid traces")]
        public bool DrawBackdrop
        {
            get { return Plot.Backdrop; }
            set { Plot.Backdrop = value; }
        }

        /// <summary>
        /// Flag: rotate text in peak labels
        /// </summary>
        [Category("Graph-Properties"),
         DefaultValue(false),
         Description("Rotate peak label text")]
        public bool RotateText
        {
            get { return Plot.Rotate; }
            set { Plot.Rotate = value; }
        }

        /// <summary>
        /// Flag: box text in peak labels
        /// </summary>
        [Category("Graph-Properties"),
         DefaultValue(false),
         Description("Box peak label text"),
         RefreshProperties(RefreshProperties.Repaint)]
        public bool BoxText
        {
            get
            {
                return Plot.Boxed;
            }
            set { Plot.Boxed = value; }
        }

        /// <summary>
        /// Threshold (%) for peak labels
        /// </summary>
        [Category("Graph-Properties"),
         Description("Threshold (%) for peak labels")]
        public double LabelThreshold
        {
            get { return Plot.LabelThreshold; }
            set { Plot.LabelThreshold = value; }
        }

        /// <summary>
        /// Offset amount for labels
        /// </summary>
        [Category("Graph-Properties"),
         DefaultValue(3.5),
         Description("Maximum label offset")]
        public double OffsetAmt
        {
            get { return Plot.LabelOffsetAmount; }
            set { Plot.LabelOffsetAmount = value; }
        }

        /// <summary>
        /// Flag: allow label offsetting
        /// </summary>
        [Category("Graph-Properties"),
         DefaultValue(true),
         Description("Flag: label permitted to be offset")]
        public bool IsOffset
        {
            get { return Plot.LabelOffset; }
            set { Plot.LabelOffset = value; }
        }


        /// <summary>
        /// Color of automatic peak labeling text
        /// </summary>
        [Category("Graph-Properties"),
         Description("Sets the color of automatic peak labeling text")]
        public PlotColor ApexLabelTextColor
        {
            get { return Plot.ApexLabelColor; }
            set { Plot.ApexLabelColor = value; }
        }

        /// <summary>
        /// Color of automatic peak labeling joining lines and boxes
        /// </summary>
        [Category("Graph-Properties"),
         Description("Color of automatic peak labeling joining lines and boxes")]
        public PlotColor ApexLabelLineColor
        {
            get { return Plot.ApexLabelLineColor; }
            set { Plot.ApexLabelLineColor = value; }
        }
        /// <summary>
        /// Thickness of automatic peak labeling joining lines and boxes
        /// </summary>
        [Category("Graph-Properties"),
         DefaultValue(0),
         Description("Thickness of automatic peak labeling joining lines and boxes")]
        public float ApexLabelLineThickness
        {
            // The getter truncates the stored float to a whole number, so a set value of 1.7 reads
            // back as 1.
            get { return (int)Plot.ApexLabelLineThickness; }
            set { Plot.ApexLabelLineThickness = value; }
        }
        /// <summary>
        /// Smoothing of automatic peak labeling joining lines
        /// </summary>
        [Category("Graph-Properties"),
         DefaultValue(false),
         Description("Smoothing of automatic peak labeling joining lines")]
        public bool ApexLabelJoiningLineSmoothed
        {
            get { return Plot.ApexLabelSmoothJoiningLine; }
            set { Plot.ApexLabelSmoothJoiningLine = value; }
        }

        /// <summary>
        /// Blending of automatic peak labeling joining lines
        /// </summary>
        [Category("Graph-Properties"),
         DefaultValue(false),
         Description("Smoothing of automatic peak labeling joining lines")]
        public bool ApexLabelJoiningLineBlended
        {
            get { return Plot.ApexLabelBlendLines; }
            set { Plot.ApexLabelBlendLines = value; }
        }

        /// <summary>
        /// Property: use anti-aliasing on line style traces
        /// </summary>
        [Category("Graph-Properties"),
         DefaultValue(true),
         Description("smoothing (anti-alias) of connected line style traces.")]
        public bool SmoothConnectedLines
        {
            get { return Plot.SmoothConnectedLines; }
            set { Plot.SmoothConnectedLines = value; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        protected PlotterBase()
        {
            // Sets the label precision explicitly; this writes Plot.LabelDecimals, so Precision
            // and LabelDecimals are the same value.
            Precision = 2;
        }

        /// <summary>
        /// Apply the background brush to the plot
        /// </summary>
        /// <param name="plotBrush">PlotBrush object.</param>
        private void SetBackground(PlotBrush plotBrush)
        {
            // A linear gradient brush always uses diagonal mode, overriding any
            // BackgroundGradientMode set earlier.
            var linearGradientBrush = plotBrush as PlotLinearGradientBrush;
            if (linearGradientBrush != null)
            {
                Plot.PlotBackgroundColor = linearGradientBrush.Color;
                Plot.PlotBackgroundGradientColor = linearGradientBrush.GradientColor;
                Plot.PlotBackgroundGradientMode = TiledGraph.LinearGradientMode.Diagonal;
                Plot.PlotBackgroundGradientFill = true;
            }
            else
            {
                // A brush that is neither gradient nor solid, or null, leaves the current
                // background unchanged.
                var plotSolid = plotBrush as PlotSolidColorBrush;
                if (plotSolid != null)
                {
                    Plot.PlotBackgroundColor = plotSolid.Color;
                    Plot.PlotBackgroundGradientFill = false;
                }
            }
        }

    }
}
