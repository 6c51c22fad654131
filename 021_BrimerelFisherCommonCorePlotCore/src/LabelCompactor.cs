using System.Collections.Generic;

namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// The label compactor. Compact the labels so that they are displayed only in a certain amount of time and labels are not overlapped.
    /// </summary>
    internal static class LabelCompactor
    {
        /// <summary>
        /// Sort the label candidates by Priority
        /// </summary>
        /// <param name="x">Label candidate x</param>
        /// <param name="y">Label candidate y</param>
        /// <returns>result of the comparison</returns>
        static int SortByPriority(ApexLabelCandidate x, ApexLabelCandidate y)
        {
            // Reversed operands give a descending sort, so the highest priority comes first.
            return y.Priority.CompareTo(x.Priority);
        }

        /// <summary>
        /// Splits the span from the first to the last label into equal regions and keeps at most
        /// labelsPerRegion of the highest-priority labels in each. labelTable must be sorted by
        /// Position.
        /// </summary>
        public static void CompactLabels(ref ApexLabelCandidate[] labelTable, int endLabelIndex, bool compact, int labelsPerRegion = 20, int regions = 50)
        {
            // The non-short-circuit | still evaluates compact when the table is null. Tables with
            // no more labels than the total allowed are left unchanged.
            if (labelTable == null | compact == false || endLabelIndex <= (regions * labelsPerRegion))
            {
                return;
            }
            double startPosition = labelTable[0].Position;
            // Uses the last array element even when endLabelIndex is smaller. For example
            // positions 100 to 500 in 4 regions give a region size of 100.
            double regionSize = (labelTable[labelTable.Length - 1].Position - startPosition) / regions;
            List<ApexLabelCandidate> localLabelTable = new List<ApexLabelCandidate>();
            List<ApexLabelCandidate> compactTable = new List<ApexLabelCandidate>();
            double endPosition = startPosition;
            long index = 0;
            for (int region = 0; region < regions; region++)
            {
                localLabelTable.Clear();
                endPosition += regionSize;
                if (region == regions - 1)
                {
                    // Extends the last region by 1 so that a label exactly at the final position,
                    // which would otherwise fail the strict less-than, is included.
                    endPosition++;        //Max to try and include our value in the loop
                }
                for (; index < endLabelIndex; index++)
                {
                    if (labelTable[index].Position < endPosition)
                    {
                        localLabelTable.Add(labelTable[index]);
                    }
                    else
                    {
                        break;
                    }
                }
                if (localLabelTable.Count <= labelsPerRegion)
                {
                    compactTable.AddRange(localLabelTable);
                }
                else
                {
                    localLabelTable.Sort(SortByPriority);
                    for (int index2 = 0; index2 < labelsPerRegion; index2++)
                    {
                        compactTable.Add(localLabelTable[index2]);
                    }
                }
            }
            // Replaces the caller's array. Labels at or beyond endLabelIndex are dropped, and
            // within a region the result is in priority order, not position order.
            labelTable = compactTable.ToArray();
        }
    }
}
