/*
 * Behaviour-free value type grouping one label candidate's priority, position, base peak, index,
 * pixel X and Y, flag text and custom-label switch.
 */
using System;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    internal struct ApexLabelCandidate
    {
        public double Priority { get; set; }

        public double Position { get; set; }

        public double BasePeak { get; set; }

        public int Index { get; set; }

        public int X { get; set; }

        public int Y { get; set; }

        public string Flags { get; set; }

        public bool CustomLabel { get; set; }
    }
}
