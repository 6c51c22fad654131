using System;

namespace BrimerelFisher.CommonCore.MassSpecPlot.Controls
{
    /// <summary>
    /// Event args for showing user input of baseline.
    /// </summary>
    public class ManualBaselineEventArgs : EventArgs
    {
        #region Fields (Private)

        private readonly double _endIntensity;
        private readonly double _endTime;
        private readonly double _startIntensity;
        private readonly double _startTime;

        #endregion

        #region Constructors

        /// <summary>
        /// The Constructor
        /// </summary>
        /// <param name="startTime">The start of the range</param>
        /// <param name="startIntensity">The value for baseline at the start</param>
        /// <param name="endTime">The end of the range</param>
        /// <param name="endIntensity">The value for baseline at the end</param>
        public ManualBaselineEventArgs(double startTime, double startIntensity, double endTime, double endIntensity)
        {
            // Times are normalized so StartTime is never greater than EndTime. Each intensity
            // moves with its time, so the pairs stay intact. Example: (5, 100, 2, 40) gives start
            // 2 with intensity 40 and end 5 with intensity 100. Equal times keep the given order.
            // If either time is NaN the comparison is false and the values are swapped.
            if (startTime <= endTime)
            {
                this._startTime = startTime;
                this._startIntensity = startIntensity;
                this._endTime = endTime;
                this._endIntensity = endIntensity;
            }
            else
            {
                this._startTime = endTime;
                this._startIntensity = endIntensity;
                this._endTime = startTime;
                this._endIntensity = startIntensity;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The baseline value at the end.
        /// </summary>
        public double EndIntensity
        {
            get { return this._endIntensity; }
        }

        /// <summary>
        /// The largest time value chosen by user.
        /// </summary>
        public double EndTime
        {
            get { return this._endTime; }
        }

        /// <summary>
        /// The baseline value at the start.
        /// </summary>
        public double StartIntensity
        {
            get { return this._startIntensity; }
        }

        /// <summary>
        /// The smallest time value chosen by user.
        /// </summary>
        public double StartTime
        {
            get { return this._startTime; }
        }

        #endregion
    }
}
