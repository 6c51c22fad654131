/*
 * Computes an area-proportional Venn diagram for two or three sets, scaled so the union of all
 * sets has area 1. Each circle's area equals its set's share of the union, and each pair of
 * centers is spaced so their lens area equals their shared share. The GetVennLayout overloads size
 * the circles, call FindDistanceBetweenTwoCircles per pair, place the centers and build one
 * VennRegion per exclusive area.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welveza.Diagrams
{
    public class VennLayout<T>
    {
        private VennLayout(double sizeX, double sizeY, IList<VennCircle<T>> vennCircles, IEnumerable<VennRegion<T>> vennRegions)
        {
            SizeX = sizeX;
            SizeY = sizeY;
            VennCircles = vennCircles;
            VennRegions = vennRegions;
        }

        public double SizeX { get; }

        public double SizeY { get; }

        public IEnumerable<VennCircle<T>> VennCircles { get; }

        public IEnumerable<VennRegion<T>> VennRegions { get; }

        /// <summary>
        /// Example: 30 and 20 objects sharing 10 give a union of 40, radii of about 0.489 and 0.399
        /// (areas 0.75 and 0.5) and a target lens of 0.25; circle 1 touches the left and top edges
        /// and circle 2 lies to its right on the same line.
        /// </summary>
        public static VennLayout<T> GetVennLayout(VennSet<T> set1, VennSet<T> set2, double precision = 0.00001)
        {
            if (set1.Count < set2.Count)
            {
                var temp = set2; // ensure set1 is bigger
                set2 = set1;
                set1 = temp;
            }

            var overlap = FindOverlap(set1, set2).ToList();
            var n12 = overlap.Count;
            var combinedSize = set1.Count + set2.Count - n12;
            var r1 = Math.Sqrt(set1.Count / Math.PI / combinedSize);
            var r2 = Math.Sqrt(set2.Count / Math.PI / combinedSize);
            var x1 = r1;
            var x2 = r1 + FindDistanceBetweenTwoCircles(r1, r2, n12 / (double)combinedSize, precision);
            var y1 = r1;
            var y2 = r1;
            var c1 = new VennCircle<T>(x1, y1, r1, set1);
            var c2 = new VennCircle<T>(x2, y2, r2, set2);
            // Region objects are lazy Where queries, evaluated again on each enumeration; only the
            // counts are fixed here.
            var r1Only = new VennRegion<T>(x1, y1, [set1], set1.Count - n12, set1.Objects.Where(t => !overlap.Contains(t)));
            var r2Only = new VennRegion<T>(x2, y2, [set2], set2.Count - n12, set2.Objects.Where(t => !overlap.Contains(t)));
            var r12 = new VennRegion<T>((x1 + x2) / 2, (y1 + y2) / 2, [set1, set2], n12, overlap);
            return new VennLayout<T>(x2 + r2, y1 + r1, [c1, c2], [r1Only, r2Only, r12]);
        }

        public static VennLayout<T> GetVennLayout(VennSet<T> set1, VennSet<T> set2, VennSet<T> set3, double precision = 0.00001)
        {
            var sets = new List<VennSet<T>>([set1, set2, set3]);
            sets.Sort((s, t) => t.Count.CompareTo(s.Count)); // rearrange so set1 is largest and set3 is smallest
            set1 = sets[0]; // largest
            set2 = sets[1];
            set3 = sets[2]; // smallest
            var overlap12 = FindOverlap(set1, set2).ToList();
            var n12 = overlap12.Count;
            var overlap13 = FindOverlap(set1, set3).ToList();
            var n13 = overlap13.Count;
            var overlap23 = FindOverlap(set2, set3).ToList();
            var n23 = overlap23.Count;
            var overlap123 = FindOverlap(set1, set2, set3).ToList();
            var n123 = overlap123.Count;
            // The triple overlap is inside each pairwise count, so after subtracting all three
            // pairs it is added back once.
            var combinedSize = set1.Count + set2.Count + set3.Count - n12 - n13 - n23 + n123;
            var r1 = Math.Sqrt(set1.Count / Math.PI / combinedSize);
            var r2 = Math.Sqrt(set2.Count / Math.PI / combinedSize);
            var r3 = Math.Sqrt(set3.Count / Math.PI / combinedSize);
            var x1 = r1;
            var y1 = r1;
            var d12 = FindDistanceBetweenTwoCircles(r1, r2, n12 / (double)combinedSize, precision);
            var x2 = r1 + d12;
            var y2 = r1;
            var d13 = FindDistanceBetweenTwoCircles(r1, r3, n13 / (double)combinedSize, precision);
            var d23 = FindDistanceBetweenTwoCircles(r2, r3, n23 / (double)combinedSize, precision);
            // The three distances form a triangle with circle 1 at the corner between d12 and d13;
            // Acos yields 0 to pi, so the sine is never negative and y3 is never below y1.
            var cos = CosOfAngleFromTriangleSides(d12, d13, d23);
            var angle = Math.Acos(cos);
            var x3 = x1 + (d13 * cos);
            var y3 = y1 + (d13 * Math.Sin(angle));
            var c1 = new VennCircle<T>(x1, y1, r1, set1);
            var c2 = new VennCircle<T>(x2, y2, r2, set2);
            var c3 = new VennCircle<T>(x3, y3, r3, set3);
            // With 30 in set1, n12 = 10, n13 = 8 and n123 = 3, the count is 30 - 10 - 8 + 3 = 15,
            // since the 3 shared by all were subtracted twice.
            var r1Only = new VennRegion<T>(x1, y1, [set1], set1.Count - n12 - n13 + n123, set1.Objects.Where(t => !overlap12.Contains(t) && !overlap13.Contains(t)));
            var r2Only = new VennRegion<T>(x2, y2, [set2], set2.Count - n12 - n23 + n123, set2.Objects.Where(t => !overlap12.Contains(t) && !overlap23.Contains(t)));
            var r3Only = new VennRegion<T>(x3, y3, [set3], set3.Count - n13 - n23 + n123, set3.Objects.Where(t => !overlap13.Contains(t) && !overlap23.Contains(t)));
            var r12Only = new VennRegion<T>((x1 + x2) / 2, (y1 + y2) / 2, [set1, set2], n12 - n123, overlap12.Where(t => !overlap123.Contains(t)));
            var r13Only = new VennRegion<T>((x1 + x3) / 2, (y1 + y3) / 2, [set1, set3], n13 - n123, overlap13.Where(t => !overlap123.Contains(t)));
            var r23Only = new VennRegion<T>((x2 + x3) / 2, (y2 + y3) / 2, [set2, set3], n23 - n123, overlap23.Where(t => !overlap123.Contains(t)));
            var r123 = new VennRegion<T>((x1 + x2 + x3) / 3, (y1 + y2 + y3) / 3, [set1, set2, set3], n123, overlap123);
            return new VennLayout<T>(x2 + r2, Math.Max(y3 + r3, y1 + r1), [c1, c2, c3], [r1Only, r2Only, r3Only, r12Only, r13Only, r23Only, r123]);
        }

        private static IEnumerable<T> FindOverlap(VennSet<T> set1, VennSet<T> set2) => set1.Objects.Intersect(set2.Objects);

        private static IEnumerable<T> FindOverlap(VennSet<T> set1, VennSet<T> set2, VennSet<T> set3) => set1.Objects.Intersect(set2.Objects).Intersect(set3.Objects);

        /// <summary>
        /// Starts at tangency, where the lens is empty, and moves the centers closer by precision
        /// per step until the lens first reaches areaOverlap, overshooting by at most one step; a
        /// zero overlap returns radius1 + radius2.
        /// </summary>
        private static double FindDistanceBetweenTwoCircles(double radius1, double radius2, double areaOverlap, double precision)
        {
            var currentArea = 0d;
            var minDist = radius1 + radius2;
            while (currentArea < areaOverlap)
            {
                minDist -= precision;
                // Doubling the arccos of the angle at each center gives that circle's central
                // angle over the common chord; each segment has area r²(θ - sin θ)/2 and the lens
                // is their sum.
                var cos1 = CosOfAngleFromTriangleSides(minDist, radius1, radius2);
                var cos2 = CosOfAngleFromTriangleSides(minDist, radius2, radius1);
                var theta1 = 2 * Math.Acos(cos1);
                var theta2 = 2 * Math.Acos(cos2);
                var sin1 = Math.Sin(theta1);
                var sin2 = Math.Sin(theta2);
                currentArea = (radius1 * radius1 * (theta1 - sin1) + radius2 * radius2 * (theta2 - sin2)) / 2;
            }

            return minDist;
        }

        /// <summary>
        /// (a/b + b/a - c²/(ab))/2 equals (a² + b² - c²)/(2ab), the law of cosines for the angle
        /// between sides a and b.
        /// </summary>
        private static double CosOfAngleFromTriangleSides(double adjacentSide1, double adjacentSide2, double oppositeSide) => (adjacentSide1 / adjacentSide2 + adjacentSide2 / adjacentSide1 - oppositeSide * oppositeSide / (adjacentSide1 * adjacentSide2)) / 2;
    }
}
