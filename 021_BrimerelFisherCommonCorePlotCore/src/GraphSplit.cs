using System;
using System.Collections.Generic;
using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// Draws one graph as several stacked rows, each showing an equal slice of the full x range, by
    /// repeatedly resizing, re-ranging and redrawing the same Graph object.
    /// </summary>
    internal class GraphSplit : DrawnRectangle
    {
        private Graph _graph;     //associated graph
        private int _numberOfSplits;
        private bool _normalizeSame=false;
        private bool _stackUp;

        /// <summary>
        /// Associated graph
        /// </summary>
        public Graph Graph
        {
            set { _graph = value; }
        }

        /// <summary>
        /// Number of sub graphs to be displayed
        /// </summary>
        public int NumberOfSplits
        {
            // Clamped to at least one so the row height and x slice division in Draw never divide
            // by zero; the constructor does not clamp, but Draw treats any value of one or less as
            // a single plain draw.
            set { _numberOfSplits = Math.Max(1,value); }
        }

        /// <summary>
        /// When true every split shares the absolute scale of the whole trace; when false each
        /// split is scaled to the base of the whole trace through SetScalingForSplitAxis.
        /// </summary>
        public bool NormalizeSame
        {
            set { _normalizeSame = value; }
        }

        public bool StackUp
        {
            get { return _stackUp; }
            set { _stackUp = value;}
        }
        /// <summary>
        /// This is called when the font has changed
        /// </summary>
        public FontNotification FontChanged { get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        public GraphSplit() : this(null, 1, false, true)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="graph">Associated graph</param>
        /// <param name="splits">Number of sub graphs</param>
        /// <param name="stackUp">True to stack graph splits up</param>
        /// <param name="scaleSame">True if the total is to be scaled</param>
        public GraphSplit(Graph graph, int splits, bool stackUp, bool scaleSame)
        {
            _graph = graph;
            _numberOfSplits = splits;
            _stackUp = stackUp;
            _normalizeSame = scaleSame;
        }

        /// <summary>
        /// Draw the graph splits
        /// </summary>
        /// <param name="graphics">The Graphics device</param>
        public override void Draw(IPlotRender graphics)
        {
            if(_graph==null || graphics==null)
            {
                return;
            }
            // A FontChanged handler replaces the direct font push to the graph, so the handler is
            // responsible for applying the font.
            if(FontChanged!=null)
            {
                FontChanged(DrawFont);
            }
            else
                _graph.SetFont(DrawFont);

            // With a single split the graph is drawn once in the full region and none of the
            // scaling or range state is touched.
            if (_numberOfSplits <= 1)
            {
                _graph.RectangleRegion = RectangleRegion;
                _graph.Draw(graphics);
                return;
            }

            int i;
            List<TraceBase> traceList = _graph.Traces;
            // Returning here leaves the graph untouched, because no scaling or range has been
            // altered yet.
            if (traceList == null) return;

            int traceCount = traceList.Count;
           
            // The full x range is captured before the loop since SetXRange overwrites it per split
            // and it is restored after the loop.
            DoubleRange rangeX=_graph.GetXRange();
            double startX = rangeX.Low;
            double endX= rangeX.High;
            //save all the independent scaling
            double[] maxBaseArray;
            // In the shared mode this call already locks each base and switches traces to absolute
            // scaling; in the independent mode it only records each trace's base over the full
            // range.
            TraceBase.ScalingInfo[] scalingInfoArray=GetScalingInfoArray(traceList,traceCount,out maxBaseArray);
            // Integer division, so leftover pixels are dropped: a 301 pixel height with 3 splits
            // gives rows of 100 and a 1 pixel gap at the top.
            int rowHeight = RectangleRegion.Height / _numberOfSplits;
            // For example a range of 100 to 400 with 3 splits gives slices 100-200, 200-300 and
            // 300-400.
            double xRange = (endX - startX) / _numberOfSplits;
            PlotRectangle region = RectangleRegion;
            
            string xAxisName = _graph.GetXAxisName();
            string yAxisName = _graph.GetYAxisName(0);

            // Split 0 is the bottom row when stacking up and the top row otherwise, so the lowest
            // masses move between bottom and top.
            for (i = 0; i < _numberOfSplits; i++)
            {
                //set rectangle for the current split
                if (_stackUp)
                    region.Y = RectangleRegion.Bottom - (i + 1) * rowHeight;
                else
                    region.Y = RectangleRegion.Bottom - (_numberOfSplits - i) * rowHeight;
                region.Height = rowHeight;
                _graph.RectangleRegion=region;

                //set the x axis range for this split
                double low = startX + i * xRange;
                double high = low + xRange;
                // The same graph object is reused for every split, so the range must be set before
                // each draw.
                _graph.SetXRange(low, high, 0, 0);

                //if scaling independently then set up the scaling for the current split
                if (_numberOfSplits > 1 && !_normalizeSame)
                    SetScalingForSplitAxis(traceList, traceCount, scalingInfoArray, maxBaseArray);

                //use the axis heading if this is the middle of the displayed graph
                if (i == _numberOfSplits / 2)
                    _graph.SetAxisNames(xAxisName, yAxisName, 0);
                else
                    _graph.SetAxisNames(xAxisName,yAxisName==null?null:string.Empty,0);

                //draw this split now
                _graph.Draw(graphics);

                //restore the normal scaling mode on all traces
                if (_numberOfSplits > 1 && !_normalizeSame)
                    RestoreTraceScaling(traceList, traceCount, scalingInfoArray);
            }
            //restore everything if need be
            _graph.SetAxisNames(xAxisName, yAxisName, 0);
            // Puts back the full range and headings so later single draws of the graph see its
            // normal state.
            _graph.SetXRange(startX,endX,0,0);
            // The shared mode altered scaling once, before the loop, and so is undone once here.
            if(_normalizeSame)
                RestoreScaling(traceList, traceCount, scalingInfoArray);
        }

        /// <summary>
        ///  Set each trace back to normal scaling mode
        /// </summary>
        /// <param name="traceList">All traces</param>
        /// <param name="traceCount">The number of traces</param>
        /// <param name="scalingInfoArray">The scaling mode to restore</param>
        private static void RestoreTraceScaling(List<TraceBase> traceList, int traceCount, TraceBase.ScalingInfo[] scalingInfoArray)
        {
            for (int i = 0; i < traceCount; i++)
            {
                TraceBase.ScalingInfo info = scalingInfoArray[i];
                traceList[i].UnlockBase();
                if (info.NormalMode != NormalMode.Percentage)
                    traceList[i].SetScalingMode(info.NormalMode, info.ScaleFrom, info.ScaleTo);
                else
                    traceList[i].SetScalingMode(info.NormalMode, info.MinPercent, info.MaxPercent);
            }
        }

        /// <summary>
        /// Get a current copy of all the scaling info for the traces
        /// </summary>
        /// <param name="traceList">The traces</param>
        /// <param name="traceCount">The number of traces</param>
        /// <param name="maxBaseArray">The maximum bases for the traces</param>
        /// <returns>The trace scaling array</returns>
        private TraceBase.ScalingInfo[] GetScalingInfoArray(List<TraceBase> traceList, int traceCount, out double[] maxBaseArray)
        {

            TraceBase.ScalingInfo[] scalingInfoArray = new TraceBase.ScalingInfo[traceCount];
            maxBaseArray = new double[traceCount];
            for (int i = 0; i < traceCount; i++)
            {
                if (_normalizeSame)
                {
                    traceList[i].LockBase();
                    // we are going to alter the normalization mode. Save the old one
                    TraceBase.ScalingInfo info = traceList[i].GetScalingMode();
                    scalingInfoArray[i] = info;
                    traceList[i].SetScalingMode(NormalMode.Absolute, info.ScaleFrom, info.ScaleTo);
                }
                else
                {
                    maxBaseArray[i] = traceList[i].TraceBaseValue();
                }
            }
            return scalingInfoArray;
        }

        /// <summary>
        /// Set scaling such that each graph split uses the base of the whole trace
        /// </summary>
        /// <param name="traceList">The traces</param>
        /// <param name="traceCount">The number of traces</param>
        /// <param name="scalingInfoArray">Receives the scaling modes to restore</param>
        /// <param name="maxBaseArray">The maximum bases for the traces</param>
        private static void SetScalingForSplitAxis(List<TraceBase> traceList, int traceCount, TraceBase.ScalingInfo[] scalingInfoArray, double[] maxBaseArray)
        {
            for (int i = 0; i < traceCount; i++)
            {
                // we are going to alter the normalization mode. Save the old one
                TraceBase.ScalingInfo info = traceList[i].GetScalingMode();
                scalingInfoArray[i] = info;
                traceList[i].SetScalingMode(NormalMode.Absolute, info.ScaleFrom, info.ScaleTo);
                traceList[i].LockBase(maxBaseArray[i]);
            }
        }

        /// <summary>
        /// Restore scaling for all traces in this graph
        /// </summary>
        /// <param name="traceList">The traces</param>
        /// <param name="traceCount">The number of traces</param>
        /// <param name="scalingInfoArray">The scaling mode to restore</param>
        private static void RestoreScaling(List<TraceBase> traceList, int traceCount, TraceBase.ScalingInfo[] scalingInfoArray)
        {
            for (int i = 0; i < traceCount; i++)
            {
                TraceBase.ScalingInfo info = scalingInfoArray[i];
                traceList[i].UnlockBase();
                if (info.NormalMode != NormalMode.Percentage)
                    traceList[i].SetScalingMode(info.NormalMode, info.ScaleFrom, info.ScaleTo);
                else
                    traceList[i].SetScalingMode(info.NormalMode, info.MinPercent, info.MaxPercent);
            }
        }
    }
}
