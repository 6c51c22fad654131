using System;
using System.Collections.Generic;
using System.Drawing;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    internal class GraphSplit : DrawnRectangle
    // The purpose of this class is to make it possible to break up the Viewing area of a plot traces
    // Into a number of seperate plots.  Each will have an X axis, and the X axis can be broken up into a number of regions
    // So different protions of the time line can be seen by moving the X axis, which is the normal method
    // for changine the X range on a plot.
    // The main data structure here is a Graph object reference.
    {



        private Graph _graph;
        private int _numberOfSplits;

        private bool _normalizeSame;
        private bool _stackUp;

        public Graph Graph
        {
            set { _graph = value; }
        }


        public int NumberOfSplits
        {
            // Values below 1 are raised to 1, so the height and X-range divisions in Draw never
            // divide by zero through this setter.
            set { _numberOfSplits = Math.Max(1,value); }
        }


        public bool NormalizeSame
        {
            set { _normalizeSame = value;
                  }
        }


        public bool StackUp
        {
            get { return _stackUp; }
            set { _stackUp = value; }
        }


        public GraphSplit() : this(null, 1, false, true)
        {
        }

        public GraphSplit(Graph graph, int splits, bool stackUp, bool scaleSame)
        {
            _graph = graph;
            // The constructor stores splits as given, without the clamp the setter applies; Draw
            // treats any value of 1 or less as a single unsplit plot.
            _numberOfSplits = splits;
            _stackUp = stackUp;
            _normalizeSame = scaleSame;
        }

        public override void Draw(Graphics graphics)
        {
            if (_graph == null || graphics == null)
                return;
            _graph.SetFont(DrawFont);
            // With one split the whole region and the full X range go to the graph unchanged, so
            // none of the scaling save and restore below is needed.
            if (_numberOfSplits <= 1)
            {
                _graph.RectangleRegion = RectangleRegion;
                _graph.Draw(graphics);
                return;
            }
            //
            // We have more than one split.

            int ix;
            var traceList = _graph.Traces;
            if (traceList == null)
                return;
            int traceCount = traceList.Count;

            // We're going to splot the X axis into N areas and graph the traces seperatelly

            DoubleRange rng = _graph.GetXRange();
            var xStart = rng.Low;
            var xEnd = rng.High;

            //
            // and scale the individual traces to what they are over that range
            double[] maxBaseArray;
            // Must run before any sub-range is set, because it reads each trace's base or scaling
            // while the graph still covers the full X range.
            TraceBase.ScalingInfo[] scalingInfoArray = GetScalingInfoArray(traceList, traceCount, out maxBaseArray);

            // now draw the individual graphs
            int deltaHigh = RectangleRegion.Height / _numberOfSplits;
            double xFraction = (xEnd - xStart) / _numberOfSplits;

            Rectangle r = RectangleRegion;
            var oldXTitle  =_graph.GetXAxisName();
            var oldYTitle = _graph.GetYAxisName(0);
            for (ix = 0; ix < _numberOfSplits; ix++)
            {
                // Stacking up puts the first X slice at the bottom; otherwise the first slice is
                // the top band and the last one sits on the bottom edge.
                if (_stackUp)
                    r.Y = RectangleRegion.Bottom - (ix + 1) * deltaHigh;
                else
                    r.Y = RectangleRegion.Bottom - (_numberOfSplits - ix) * deltaHigh;
                r.Height = deltaHigh;

                _graph.RectangleRegion = r;
                double xS = xStart + ix*xFraction;
                double xE = xS + xFraction;
                _graph.SetXRange(xS,xE,0,0);
                // set what we want before drawing
                if (_numberOfSplits > 1 && _normalizeSame != true)
                    SetScalingForSplitAxis(traceList, traceCount, scalingInfoArray, maxBaseArray);
                // Only the middle band keeps the Y title, so it is shown once instead of once per
                // band; a null title stays null rather than becoming empty.
                if (ix == _numberOfSplits/2)
                    _graph.SetAxisNames(oldXTitle, oldYTitle, 0);
                else
                    _graph.SetAxisNames(oldXTitle, oldYTitle == null? null :String.Empty, 0);
                                    // draw the individual region
                _graph.Draw(graphics);

                if (_numberOfSplits > 1 && _normalizeSame != true)
                    RestoreTraceScaling(traceList, traceCount, scalingInfoArray);
            }
            // Puts the titles and the full X range back so the shared graph is left as it was
            // found after the loop changed them for each band.
            _graph.SetAxisNames(oldXTitle, oldYTitle, 0);
            _graph.SetXRange(xStart, xEnd, 0, 0);
            if (_normalizeSame == true)
                RestoreScaling(traceList, traceCount, scalingInfoArray);
        }

        private static void RestoreTraceScaling(List<TraceBase> traceList, int traceCount,
            TraceBase.ScalingInfo[] scalingInfoArray)
        {
            // restore the scaling
            int ix;
            for (ix = 0; ix < traceCount; ix++)
            {
                TraceBase.ScalingInfo si = scalingInfoArray[ix];
                traceList[ix].UnlockBase();
                if (si.NormalMode == NormalMode.Absolute)
                    traceList[ix].SetScalingMode(si.NormalMode, si.ScaleFrom, si.ScaleTo);
                else
                    traceList[ix].SetScalingMode(si.NormalMode, si.MinPercent, si.MaxPercent);
            }
        }

        /// <summary>
        /// In same-normalization mode this saves each trace's scaling and switches it to absolute
        /// with a locked base until RestoreScaling runs; otherwise it only records each trace's
        /// base value for later locking.
        /// </summary>
        private TraceBase.ScalingInfo[] GetScalingInfoArray(List<TraceBase> traceList, int traceCount,
            out double[] maxBaseArray)
        {
            var scalingInfoArray = new TraceBase.ScalingInfo[traceCount];
            maxBaseArray = new double[traceCount];
            for (int ix = 0; ix < traceCount; ix++)
            {
                if (_normalizeSame == true)
                {
                    traceList[ix].LockBase();
                    TraceBase.ScalingInfo si = traceList[ix].GetScalingMode();
                    scalingInfoArray[ix] = si;
                    traceList[ix].SetScalingMode(NormalMode.Absolute, si.ScaleFrom, si.ScaleTo);
                }
                else
                    maxBaseArray[ix] = traceList[ix].TraceBaseValue();
            }
            return scalingInfoArray;
        }

        /// <summary>
        /// Overwrites the saved scaling entries, so RestoreTraceScaling must run after each band
        /// before this is called again, or the absolute settings would be saved as the originals.
        /// </summary>
        private static void SetScalingForSplitAxis(List<TraceBase> traceList, int traceCount,
            TraceBase.ScalingInfo[] scalingInfoArray,
            double[] maxBaseArray)
        {
            for (int ix = 0; ix < traceCount; ix++)
            {
                TraceBase.ScalingInfo si = traceList[ix].GetScalingMode();
                scalingInfoArray[ix] = si;
                traceList[ix].SetScalingMode(NormalMode.Absolute, si.ScaleFrom, si.ScaleTo);
                traceList[ix].LockBase(maxBaseArray[ix]);
            }
        }

        private static void RestoreScaling(List<TraceBase> traceList, int traceCount,
            TraceBase.ScalingInfo[] scalingInfoArray)
        {
            // restore the scaling and the base setting
            int ix;
            for (ix = 0; ix < traceCount; ix++)
            {
                TraceBase.ScalingInfo si = scalingInfoArray[ix];
                traceList[ix].UnlockBase();
                if (si.NormalMode == NormalMode.Absolute)
                {
                    traceList[ix].SetScalingMode(si.NormalMode, si.ScaleFrom, si.ScaleTo);
                }
                else
                {
                    traceList[ix].SetScalingMode(si.NormalMode, si.MinPercent, si.MaxPercent);
                }
            }
        }
    }
}
