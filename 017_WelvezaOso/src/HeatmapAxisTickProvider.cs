/*
 * Places major axis ticks at round values whose spacing depends on the width of the visible range,
 * from 100000 for ranges of at least 500000 down to 1 for ranges under 10, and draws no minor
 * ticks. Every branch follows one pattern: count whole intervals in the range, align to the
 * largest multiple of the interval at or below Min, then emit count + 1 ticks, starting one
 * interval above that aligned value. Within a branch the tick count grows with the range, so a
 * range of 2000000 yields 21 ticks.
 */
using Welveza.Oso.Properties;
using SciChart.Charting.Numerics.TickProviders;
using SciChart.Charting.Visuals.Axes;
using SciChart.Core.Extensions;
using SciChart.Data.Model;
using System;
using System.Linq;

namespace Welveza.Oso
{
    public class HeatmapAxisTickProvider : NumericTickProvider
    {
        const int MajorTickCount = 5;
        /// <summary>
        /// Branches are checked from the widest range down, and the first threshold that Diff meets
        /// picks the interval, so a Diff of exactly 1000 takes the 500 spacing.
        /// </summary>
        public override double[] GetMajorTicks(IAxisParams axis)
        {
            // The cast assumes a numeric axis whose visible range is a DoubleRange; any other
            // range type throws InvalidCastException.
            DoubleRange visibleRange = (DoubleRange)axis.VisibleRange;

            if (visibleRange.Diff >= 1000000)
            {
                int interval = 100000;
                // The (int) cast truncates Diff before the integer division, so a Diff of
                // 1234567.8 gives 1234567 / 100000 = 12 intervals and 13 ticks.
                int intervalCount = (int)visibleRange.Diff / interval;

                double[] ticks = new double[intervalCount + 1];

                for (int i = 1; i <= intervalCount + 1; i++)
                {
                    // Math.Floor(Min / interval) * interval aligns downward, which for a negative
                    // Min moves further from zero: Min -150000 aligns to -200000, and the first
                    // tick is -100000.
                    ticks[i - 1] = (i * interval) + (Math.Floor(visibleRange.Min / interval) * interval);
                }
                return ticks;
            }
            else if (visibleRange.Diff >= 500000)
            {
                int interval = 100000;
                int intervalCount = (int)visibleRange.Diff / interval;

                double[] ticks = new double[intervalCount + 1];

                for (int i = 1; i <= intervalCount + 1; i++)
                {
                    ticks[i - 1] = (i * interval) + (Math.Floor(visibleRange.Min / interval) * interval);
                }
                return ticks;
            }
            else if (visibleRange.Diff >= 100000)
            {
                // Ranges from 100000 to just under 500000 use 50000, which gives between 3 and 10
                // ticks.
                int interval = 50000;
                int intervalCount = (int)visibleRange.Diff / interval;

                double[] ticks = new double[intervalCount + 1];

                for (int i = 1; i <= intervalCount + 1; i++)
                {
                    ticks[i - 1] = (i * interval) + (Math.Floor(visibleRange.Min / interval) * interval);
                }
                return ticks;
            }
            else if (visibleRange.Diff >= 50000)
            {
                int interval = 10000;
                int intervalCount = (int)visibleRange.Diff / interval;

                double[] ticks = new double[intervalCount + 1];

                for (int i = 1; i <= intervalCount + 1; i++)
                {
                    ticks[i - 1] = (i * interval) + (Math.Floor(visibleRange.Min / interval) * interval);
                }
                return ticks;
            }
            else if (visibleRange.Diff >= 10000)
            {
                int interval = 5000;
                int intervalCount = (int)visibleRange.Diff / interval;

                double[] ticks = new double[intervalCount + 1];

                for (int i = 1; i <= intervalCount + 1; i++)
                {
                    ticks[i - 1] = (i * interval) + (Math.Floor(visibleRange.Min / interval) * interval);
                }
                return ticks;
            }
            else if (visibleRange.Diff >= 5000)
            {
                int interval = 1000;
                int intervalCount = (int)visibleRange.Diff / interval;

                double[] ticks = new double[intervalCount + 1];

                for (int i = 1; i <= intervalCount + 1; i++)
                {
                    ticks[i - 1] = (i * interval) + (Math.Floor(visibleRange.Min / interval) * interval);
                }
                return ticks;
            }
            else if (visibleRange.Diff >= 1000)
            {
                int interval = 500;
                int intervalCount = (int)visibleRange.Diff / interval;

                double[] ticks = new double[intervalCount + 1];

                for (int i = 1; i <= intervalCount + 1; i++)
                {
                    // The aligned value itself is never a tick because i starts at 1. Example: Min
                    // 1234 with Diff 2500 gives 5 intervals, and Floor(1234 / 500) * 500 = 1000,
                    // so the ticks are 1500, 2000, 2500, 3000, 3500 and 4000, the last lying above
                    // Max 3734.
                    ticks[i - 1] = (i * interval) + (Math.Floor(visibleRange.Min / interval) * interval);
                }
                return ticks;
            }
            else if (visibleRange.Diff >= 500)
            {
                int interval = 100;
                int intervalCount = (int)visibleRange.Diff / interval;

                double[] ticks = new double[intervalCount + 1];

                for (int i = 1; i <= intervalCount + 1; i++)
                {
                    ticks[i - 1] = (i * interval) + (Math.Floor(visibleRange.Min / interval) * interval);
                }
                return ticks;
            }
            else if (visibleRange.Diff >= 100)
            {
                int interval = 50;
                int intervalCount = (int)visibleRange.Diff / interval;

                double[] ticks = new double[intervalCount + 1];

                for (int i = 1; i <= intervalCount + 1; i++)
                {
                    ticks[i - 1] = (i * interval) + (Math.Floor(visibleRange.Min / interval) * interval);
                }
                return ticks;
            }
            else if (visibleRange.Diff >= 50)
            {
                int interval = 10;
                int intervalCount = (int)visibleRange.Diff / interval;

                double[] ticks = new double[intervalCount + 1];

                for (int i = 1; i <= intervalCount + 1; i++)
                {
                    ticks[i - 1] = (i * interval) + (Math.Floor(visibleRange.Min / interval) * interval);
                }
                return ticks;
            }
            else if (visibleRange.Diff >= 10)
            {
                int interval = 5;
                int intervalCount = (int)visibleRange.Diff / interval;

                double[] ticks = new double[intervalCount + 1];

                for (int i = 1; i <= intervalCount + 1; i++)
                {
                    ticks[i - 1] = (i * interval) + (Math.Floor(visibleRange.Min / interval) * interval);
                }
                return ticks;
            }
            else
            {
                // Ranges under 10 use a spacing of 1; a Diff below 1 gives an interval count of 0
                // and so a single tick.
                int interval = 1;
                int intervalCount = (int)visibleRange.Diff / interval;

                double[] ticks = new double[intervalCount + 1];

                for (int i = 1; i <= intervalCount + 1; i++)
                {
                    // With an interval of 1 the alignment reduces to Math.Floor(Min): Min 2.4 with
                    // Diff 3.7 gives 3 intervals and the ticks 3, 4, 5 and 6.
                    ticks[i - 1] = (i * interval) + (Math.Floor(visibleRange.Min));
                }
                return ticks;
            }
        }

        /// <summary>
        /// Returns an empty array, so there are no minor tick positions.
        /// </summary>
        public override double[] GetMinorTicks(IAxisParams axis)
        {
            return [];
        }
    }
}
