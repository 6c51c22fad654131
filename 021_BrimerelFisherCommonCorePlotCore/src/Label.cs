using System;
using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// Class used by the graph to keep track of labels and peaks
    /// </summary>
    [Serializable]
    public class Label : ILabel
    {
        /// <summary>
        /// A key to identify the Label
        /// </summary>
        public String Key { get; set; }
        /// <summary>
        /// Determines the Priority of the Label
        /// </summary>
        public double Priority { get; set; }
        /// <summary>
        /// X Position to draw the label on the graph
        /// </summary>
        public int X { get; set; }
        /// <summary>
        /// Y Position to draw the label on the graph
        /// </summary>
        public int Y { get; set; }
        /// <summary>
        /// Indicates if it contains negatives
        /// </summary>
        public bool HasNegatives { get; set; }
        /// <summary>
        /// The X-anchor position for the Label
        /// </summary>
        public XAnchor XAnchor { get; set; }
        /// <summary>
        /// The Y-anchor position for the Label
        /// </summary>
        public YAnchor YAnchor { get; set; }
        /// <summary>
        /// Determines if the Label is Above the Graph
        /// </summary>
        public bool AboveGraph { get; set; }
        /// <summary>
        /// Determines if the Label is Boxed
        /// </summary>
        public bool Boxed { get; set; }
        /// <summary>
        /// Determines if the Label is Rotated
        /// </summary>
        public bool Rotated { get; set; }
        /// <summary>
        /// The Position of the peak on the graph
        /// </summary>
        public double Position { get; set; }
        /// <summary>
        /// The Intensity of the peak on the graph
        /// </summary>
        public double Intensity { get; set; }
        /// <summary>
        /// Determines if the Label has a pointer
        /// </summary>
        public bool HasPointerLine { get; set; }
        /// <summary>
        /// Determines if the Pointer Line is Valid
        /// </summary>
        public bool ValidPointerLine { get; set; }
        /// <summary>
        /// Determines if the Pointer Line is Automatic
        /// </summary>
        public bool AutoPointerPlacement { get; set; }
        /// <summary>
        /// Determines if the Pointer line is to be terminated at an automatic height
        /// </summary>
        public bool AutoPointerEndHeight { get; set; }
        ///<summary>
        ///Position of the end of the pointer line
        ///</summary>
        public double EndPosition { get; set; }
        ///<summary>
        ///Height of the end of the pointer line
        /// </summary>
        public double EndIntensity { get; set; }
        /// <summary>
        /// Draw coordinate of pointer line
        /// </summary>
        public int XEnd { get; set; }
        /// <summary>
        /// Draw coordinate of pointer line
        /// </summary>
        public int YEnd { get; set; }
        /// <summary>
        /// Trace to which this peak belongs
        /// </summary>
        public int Trace { get; set; }
        /// <summary>
        /// Determines if we can draw the Label
        /// </summary>
        public bool CanDraw { get; set; }
        /// <summary>
        /// Data associated with the Label
        /// </summary>
        public object ClientData { get; set; }
        /// <summary>
        /// Determines if the Label is Draggable
        /// </summary>
        public bool Draggable { get; set; }
        /// <summary>
        /// Determines if the Label is Selectable
        /// </summary>
        public bool Selectable { get; set; }
        /// <summary>
        /// Determines if there are no collision test on the pointer line
        /// </summary>
        public bool NoCollisionTestsOnPointerLine { get; set; }
        /// <summary>
        /// The annotations which own this label
        /// </summary>
        public IAnnotations Parent { get; set; }
        /// <summary>
        /// Checks the passes Threshold
        /// </summary>
        public bool PassesThreshold(double absoluteThreshold)
        {
            return Math.Abs(Intensity) >= absoluteThreshold;
        }

        /// <summary>
        /// Copy the label information
        /// </summary>
        /// <param name="oldLabel">The source label.</param>
        protected void CopyFrom(ILabel oldLabel)
        {
            XAnchor = oldLabel.XAnchor;
            YAnchor = oldLabel.YAnchor;
            AboveGraph = oldLabel.AboveGraph;
            Boxed = oldLabel.Boxed;
            Rotated = oldLabel.Rotated;
            Position = oldLabel.Position;
            Intensity = oldLabel.Intensity;
            HasPointerLine = oldLabel.HasPointerLine;
            AutoPointerPlacement = oldLabel.AutoPointerPlacement;
            AutoPointerEndHeight = oldLabel.AutoPointerEndHeight;
            EndPosition = oldLabel.EndPosition;
            EndIntensity = oldLabel.EndIntensity;
            Trace = oldLabel.Trace;
            ClientData = oldLabel.ClientData;
            Priority = oldLabel.Priority;
            X = oldLabel.X;
            Y = oldLabel.Y;
            XEnd = oldLabel.XEnd;
            YEnd = oldLabel.YEnd;
        }

        /// <summary>
        /// Convert this label into drawing coordinates
        /// </summary>
        /// <param name="intensityToPixel">Conversion</param>
        /// <param name="startIntensity">Display start</param>
        /// <param name="bottom">Convert to set of coordinates</param>
        /// <param name="positionToPixel">Conversion</param>
        /// <param name="startRange">Display start</param>
        /// <param name="left">Convert to set of coordinates</param>
        /// <param name="amplify">For amplification</param>
        public void Convert(double intensityToPixel, double startIntensity, int bottom, double positionToPixel, double startRange, int left, Amplify amplify)
        {
            double intensity = Intensity;
            double position = Position;

            // The amplification factor for the peak position scales the intensity before
            // conversion. BeginPlot is called before each Factor lookup.
            if (amplify != null && amplify.Filled())
            {
                amplify.BeginPlot();
                intensity *= amplify.Factor(position);
            }
            
            X = (int)((position - startRange) * positionToPixel) + left;
            Y = (int)((intensity - startIntensity) * intensityToPixel) + bottom;

            // The pointer end is converted with the same mapping only when the label has a pointer
            // line; otherwise XEnd and YEnd keep their old values.
            if (HasPointerLine)
            {
                intensity = EndIntensity;
                position = EndPosition;
                if (amplify != null && amplify.Filled())
                {
                    amplify.BeginPlot();
                    intensity *= amplify.Factor(position);
                }
                
                XEnd = (int)((position - startRange) * positionToPixel) + left;
                YEnd = (int)((intensity - startIntensity) * intensityToPixel) + bottom;
            }
        }

        /// <summary>
        /// Labels
        /// </summary>
        public Label()
        {
        }
    }
}
