/*
 * Picks peaks from spectra and weeds out harmonic deconvolution results. Spectra are two-row
 * arrays, with m/z in row 0 and intensity in row 1. Noise is cut against either an exponential
 * moving average of intensity or sampled noise levels. QuickerHullSearch wraps the in-range points
 * in a convex hull, keeps its vertices and prunes points just below them before the next pass.
 * DeconInferredMass turns a DeconResult's MSPeakCollection into a weighted neutral mass with one
 * DeconChargeState per peak. Masses whose charge states coincide in m/z with multiple-charge
 * states of other masses are later dropped from the caller's list.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using TopDownProteomics.MassSpectrometry;
using System.Collections.Generic;
using System.Linq;
using Welveza.MassSpectrometry;
using Welveza.Tools;
using TopDownProteomics.Chemistry;

// ReSharper disable once CheckNamespace
namespace Welveza.SpectralProcessing
{
    public partial class DeconEma : IAnalysisToInferMass
    {
        /// <summary>
        /// Compares every charge state of every mass with every other by most abundant m/z. A pair
        /// closer than massTolerance whose charges differ, with one charge a multiple of the other,
        /// can give one strike to one of the two masses. The list is edited in place: a mass with
        /// at least harmonicMasterScoreCutoff strikes is removed, and nothing is returned.
        /// </summary>
        private void CheckForHarmonicsInFinalResults(List<IInferredNeutralMass> neutralMasses)
        {
            // One entry per charge state, holding its most abundant m/z, its charge and the mass
            // that owns it, so a mass with five charge states appears five times.
            List<Tuple<double, int, IInferredNeutralMass>> observedParentsAndChargeStates = new List<Tuple<double, int, IInferredNeutralMass>>();
            //double mostAbundantMz, int charge, IInferredNeutralMass neutralMass
            foreach (var neutralMass in neutralMasses)
            {
                foreach (var chargeState in neutralMass.ChargeStates)
                {
                    observedParentsAndChargeStates.Add(new Tuple<double, int, IInferredNeutralMass>(GetMostAbundantMz(chargeState),
                        chargeState.Charge,neutralMass));
                }
            }
            // Applied to m/z, not to neutral mass; the window is open, so two entries exactly 1.0
            // apart do not match.
            double massTolerance = 1.0;
            // Descending order lets the inner loop stop at the first j more than massTolerance
            // below i, since every later j is lower still.
            observedParentsAndChargeStates = observedParentsAndChargeStates.OrderByDescending(x => x.Item1).ToList();
            // Strike count per mass; removeCharges records which charge earned each strike.
            Dictionary<IInferredNeutralMass, int> removeCount = new Dictionary<IInferredNeutralMass, int>();
            Dictionary<IInferredNeutralMass, List<int>> removeCharges = new Dictionary<IInferredNeutralMass, List<int>>();
            for (int i = 0; i < observedParentsAndChargeStates.Count; i++)
            {
                for (int j = i + 1; j < observedParentsAndChargeStates.Count; j++)
                {
                    // Example: i at 1000.40 and j at 999.60 differ by 0.80 and go on to the charge
                    // test; j at 999.30 falls to the break below.
                    if (observedParentsAndChargeStates[i].Item1 + massTolerance > observedParentsAndChargeStates[j].Item1
                        && observedParentsAndChargeStates[i].Item1 - massTolerance < observedParentsAndChargeStates[j].Item1)
                    {
                        // First case: i's charge is a multiple of j's, such as 20 and 10. The
                        // reverse, 10 and 20, goes to the else-if; 15 and 10, or equal charges, go
                        // to neither.
                        if (observedParentsAndChargeStates[i].Item2 % observedParentsAndChargeStates[j].Item2 == 0
                            && observedParentsAndChargeStates[i].Item2 != observedParentsAndChargeStates[j].Item2)
                        {
                            double iLowHits = lowHits(observedParentsAndChargeStates[i].Item3.ChargeStates, 0.5);
                            double jLowHits = lowHits(observedParentsAndChargeStates[j].Item3.ChargeStates, 0.5);

                            // The higher-charge mass i takes the strike when its lowHits value
                            // beats j's and reaches 0.25; otherwise the lower-charge mass j takes
                            // it if i has the larger SumIntensity, and if neither holds no strike
                            // is given.
                            if (iLowHits > jLowHits && iLowHits >= 0.25)
                            {
                                if (removeCount.ContainsKey(observedParentsAndChargeStates[i].Item3))
                                {
                                    removeCount[observedParentsAndChargeStates[i].Item3] += 1;
                                    removeCharges[observedParentsAndChargeStates[i].Item3].Add(observedParentsAndChargeStates[i].Item2);
                                }
                                else
                                {
                                    removeCount.Add(observedParentsAndChargeStates[i].Item3, 1);
                                    removeCharges.Add(observedParentsAndChargeStates[i].Item3, new List<int>() { observedParentsAndChargeStates[i].Item2 });
                                }
                            }
                            else if (observedParentsAndChargeStates[i].Item3.SumIntensity > observedParentsAndChargeStates[j].Item3.SumIntensity)
                            {
                                if (removeCount.ContainsKey(observedParentsAndChargeStates[j].Item3))
                                {
                                    removeCount[observedParentsAndChargeStates[j].Item3] += 1;
                                    removeCharges[observedParentsAndChargeStates[j].Item3].Add(observedParentsAndChargeStates[j].Item2);
                                }
                                else if (observedParentsAndChargeStates[i].Item3.SumIntensity > observedParentsAndChargeStates[j].Item3.SumIntensity)
                                {
                                    removeCount.Add(observedParentsAndChargeStates[j].Item3, 1);
                                    removeCharges.Add(observedParentsAndChargeStates[j].Item3, new List<int>() { observedParentsAndChargeStates[j].Item2 });
                                }
                            }

                        }
                        else if (observedParentsAndChargeStates[j].Item2 % observedParentsAndChargeStates[i].Item2 == 0
                            && observedParentsAndChargeStates[i].Item2 != observedParentsAndChargeStates[j].Item2)
                        {
                            double iLowHits = lowHits(observedParentsAndChargeStates[i].Item3.ChargeStates, 0.5);
                            double jLowHits = lowHits(observedParentsAndChargeStates[j].Item3.ChargeStates, 0.5);

                            // Mirror of the case above with j as the higher charge; here the
                            // fallback compares Intensity rather than SumIntensity before striking
                            // i.
                            if (jLowHits > iLowHits && jLowHits >= 0.25)
                            {
                                if (removeCount.ContainsKey(observedParentsAndChargeStates[j].Item3))
                                {
                                    removeCount[observedParentsAndChargeStates[j].Item3] += 1;
                                    removeCharges[observedParentsAndChargeStates[j].Item3].Add(observedParentsAndChargeStates[j].Item2);
                                }
                                else
                                {
                                    removeCount.Add(observedParentsAndChargeStates[j].Item3, 1);
                                    removeCharges.Add(observedParentsAndChargeStates[j].Item3, new List<int>() { observedParentsAndChargeStates[j].Item2 });
                                }
                            }
                            else if (observedParentsAndChargeStates[j].Item3.Intensity > observedParentsAndChargeStates[i].Item3.Intensity)
                            {
                                if (removeCount.ContainsKey(observedParentsAndChargeStates[i].Item3))
                                {
                                    removeCount[observedParentsAndChargeStates[i].Item3] += 1;
                                    removeCharges[observedParentsAndChargeStates[i].Item3].Add(observedParentsAndChargeStates[i].Item2);
                                }
                                else if (observedParentsAndChargeStates[j].Item3.Intensity > observedParentsAndChargeStates[i].Item3.Intensity)
                                {
                                    removeCount.Add(observedParentsAndChargeStates[i].Item3, 1);
                                    removeCharges.Add(observedParentsAndChargeStates[i].Item3, new List<int>() { observedParentsAndChargeStates[i].Item2 });
                                }
                            }
                        }

                    }
                    else if (observedParentsAndChargeStates[i].Item1 - massTolerance > observedParentsAndChargeStates[j].Item1)
                    {
                        break;
                    }
                }
            }
            // A mass must lose at least three pairwise comparisons to be dropped; one or two
            // strikes leave it in place.
            int harmonicMasterScoreCutoff = 3;
            foreach (KeyValuePair<IInferredNeutralMass, int> kvp in removeCount)
            {
                if (kvp.Value >= harmonicMasterScoreCutoff)
                {
                    // Removal changes neutralMasses, not removeCount, so enumerating the
                    // dictionary stays valid.
                    neutralMasses.Remove(kvp.Key);
                }
            }
        }

        /// <summary>
        /// harmonics holds indices into dr.PeakList and must not be empty, since harmonics[0] is
        /// read first. If the indexed peaks do not all share one charge parity, dr itself is marked
        /// LegPeak false and returned. Otherwise a new result is built without the peaks of that
        /// parity, with charges and AverageMass halved and LegPeak set true.
        /// </summary>
        private DeconResult recalculateDeconResult(DeconResult dr, List<int> harmonics)
        {
            int firstPeakParity = dr.PeakList[harmonics[0]].Charge % 2;
            for (int i = 0; i < harmonics.Count; i++)
            {
                if (dr.PeakList[harmonics[i]].Charge % 2 != firstPeakParity)
                {
                    dr.LegPeak = false;
                    return dr;
                }
            }
            // Example: harmonics at charges 11 and 13 give parity 1, so every odd-charge peak is
            // removed; peaks at 10 and 12 remain and become 5 and 6 below.
            DeconResult newDeconResult = new DeconResult(dr, false);
            // After a removal the index steps back, so the element that shifts into slot i is
            // checked as well.
            for (int i = 0; i < newDeconResult.PeakList.Count; i++)
            {
                if (newDeconResult.PeakList[i].Charge % 2 == firstPeakParity)
                {
                    // Remove matches this exact instance, because MSPeak inherits
                    // MzIntensityPair.Equals(object), which rejects any object whose type is not
                    // exactly MzIntensityPair unless it is the same reference.
                    newDeconResult.PeakList.Remove(newDeconResult.PeakList[i]);
                    i--;
                }
            }
            List<double> harmonicPeaks = new List<double>();
            for (int i = 0; i < newDeconResult.PeakList.Count - 1; i++)
            {
                double parentMass = (newDeconResult.PeakList[i + 1].Mz - 1.0078) * (newDeconResult.PeakList[i].Mz -
                    1.0078);
                parentMass = parentMass / (newDeconResult.PeakList[i + 1].Mz - newDeconResult.PeakList[i].Mz);
                harmonicPeaks.Add(parentMass);
            }
            // Halved from the incoming dr's AverageMass, not recomputed from the peaks that
            // remain.
            newDeconResult.AverageMass = dr.AverageMass / 2.0;
            foreach (var peak in newDeconResult.PeakList)
            {
                // Integer division truncates, so a charge of 11 would become 5.
                peak.Charge = peak.Charge / 2;
            }
            newDeconResult.LegPeak = true;
            return newDeconResult;
        }

        /// <summary>
        /// Picks peaks by repeated convex hulls over the points with m/z strictly between
        /// rangeStart and rangeEnd. Each pass adds the hull vertices to the result and drops from
        /// the working set every point whose m/z lies within tolerance below a vertex; numOfPasses
        /// caps the passes. Cancellation ends the loop early and returns the peaks found so far
        /// instead of throwing.
        /// </summary>
        private double[,] QuickerHullSearch(
            double[,] spectrum,
            int numOfPasses,
            double rangeStart,
            double rangeEnd,
            double tolerance,
            System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            // Result peaks keyed by exact m/z; the first intensity stored for an m/z is kept when
            // a later pass finds it again.
            Dictionary<double, double> isotopePeaks = new Dictionary<double, double>();
            // Each in-range m/z with the highest intensity seen for it; this is the pruning
            // lookup, while set can still hold several points with one m/z.
            Dictionary<double, double> originalpeaks = new Dictionary<double, double>();
            List<int> positions = new List<int>();

            // Both range bounds are exclusive.
            for (int position = 0; position < spectrum.GetLength(1); position++)
            {
                if (spectrum[0, position] > rangeStart && spectrum[0, position] < rangeEnd)
                {
                    positions.Add(position);
                    if (!originalpeaks.ContainsKey(spectrum[0, position]))
                    {
                        originalpeaks.Add(spectrum[0, position], spectrum[1, position]);
                    }
                    else if (spectrum[1, position] > originalpeaks[spectrum[0, position]])
                    {
                        originalpeaks[spectrum[0, position]] = spectrum[1, position];
                    }
                }
            }

            QuickerHull.Point[] set = new QuickerHull.Point[positions.Count];

            for (int scan = 0; scan < set.Length; scan++)
            {
                set[scan] = new QuickerHull.Point(spectrum[0, positions[scan]], spectrum[1, positions[scan]]);
            }

            // Each pass builds its hull from the set left by the previous pass.
            for (int i = 0; i < numOfPasses; i++)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }
                // After construction the hull holds new Point objects, so pruning matches set by
                // m/z value, not by reference.
                QuickerHull hull = new QuickerHull(set);
                List<double> removePeaks = new List<double>();
                foreach (QuickerHull.Point hullPt in hull.hullPoints)
                {
                    double rs = rangeStart;
                    double re = rangeEnd;

                    if (!isotopePeaks.ContainsKey(hullPt.X))
                    {
                        isotopePeaks.Add(hullPt.X, hullPt.Y);
                    }

                    double t2 = hullPt.X;
                    // Candidates are points of the in-range spectrum that lie strictly left of the
                    // hull point and above hullPt.X minus tolerance. The upper tolerance bound is
                    // looser than the match.Key < t2 test, so that test alone sets the upper edge.
                    IEnumerable<KeyValuePair<double, double>> findLinePeaks = originalpeaks.Where(match => match.Key > (t2 - tolerance) && match.Key < (t2 + tolerance) && match.Key < t2);
                    // Keys come from the same spectrum values that filled set, so UpdatePointArray
                    // can match them by exact equality.
                    removePeaks.AddRange(findLinePeaks.Select(x => x.Key));
                }
                set = UpdatePointArray(set, removePeaks);
            }

            // Columns follow the dictionary's enumeration order; no sort by m/z is applied here.
            double[,] returnSpectrum = new double[2, isotopePeaks.Count];

            int index = 0;
            foreach (KeyValuePair<double, double> peak in isotopePeaks)
            {
                returnSpectrum[0, index] = peak.Key;
                returnSpectrum[1, index] = peak.Value;
                index++;
            }

            return returnSpectrum;
        }

        /// <summary>
        /// Returns a new array without the points whose X is in removePeaks, keeping the order of
        /// the rest. Matching is exact double equality against a list, so each point costs a linear
        /// scan of removePeaks.
        /// </summary>
        private QuickerHull.Point[] UpdatePointArray(QuickerHull.Point[] tp, List<double> removePeaks)
        {
            List<QuickerHull.Point> newPeakList = new List<QuickerHull.Point>();
            // Every entry of the array is checked against the removal keys.
            for (int i = 0; i < tp.Length; i++)
            {
                if (!removePeaks.Contains(tp[i].X))
                {
                    newPeakList.Add(tp[i]);
                }
            }
            return newPeakList.ToArray();
        }

        /// <summary>
        /// Quickhull over intensity-versus-m/z points. Vertices are found by splitting the set at
        /// the lowest and highest x and recursing on each side of a chord, then sorted by angle
        /// around their centroid.
        /// </summary>
        private class QuickerHull
        {
            /// <summary>
            /// Deduplicated by reference in addHullPoint; once the constructor ends it holds
            /// angle-sorted copies of the points found.
            /// </summary>
            public List<Point> hullPoints = new List<Point>();

            public QuickerHull(Point[] originalPoints)
            {
                Point[] points = originalPoints;
                // up of 0 searches both sides of the first chord; step counts recursion depth from
                // 0.
                qhull(points, 0, 0);
                reorderPoints(hullPoints);
            }

            /// <summary>
            /// Sorts v in place by each point's angle around the mean of all points, from 0 up to
            /// 2π, which runs counterclockwise from the positive x direction. The points put back
            /// are copies made by createAngleWrapper. An empty list passes through unchanged, since
            /// the 0/0 mean is never used.
            /// </summary>
            private void reorderPoints(List<Point> v)
            {
                AngleWrapper[] arrayAngle = new AngleWrapper[v.Count];
                double xc = 0.0;
                double yc = 0.0;
                // calc average
                for (int i = 0; i < v.Count; i++)
                {
                    Point pt = v[i];
                    xc += pt.x;
                    yc += pt.y;
                }
                xc /= v.Count;
                yc /= v.Count;
                // create angle wrapper objects
                for (int i = 0; i < arrayAngle.Length; i++)
                {
                    arrayAngle[i] = createAngleWrapper(v[i], xc, yc);
                }
                // sort
                List<AngleWrapper> anglist = arrayAngle.ToList();
                anglist.Sort(new AngleComparator());
                arrayAngle = anglist.ToArray();
                // return
                v.RemoveRange(0, v.Count);
                for (int i = 0; i < arrayAngle.Length; i++)
                {
                    v.Add(arrayAngle[i].pt);
                }
            }

            /// <summary>
            /// dots0 holds Point objects. up chooses which side of a chord is searched: 1 only the
            /// side selectPoints takes with up true, -1 only the other side, and 0 both. Recursion
            /// stops once step passes 15, so hull parts deeper than that are not added.
            /// </summary>
            private void qhull(Object[] dots0, int up, int step)
            {
                if (dots0 == null || dots0.Length < 1) return;
                if (step > 15)
                {
                    return;
                }
                // A lone point is a vertex by itself.
                if (dots0.Length < 2)
                {
                    addHullPoint((Point)dots0[0]);
                }
                else
                {
                    try
                    {
                        // find points with min & max x values. these 2 points must always be part of the hull
                        int idxXMin = 0, idxXMax = 0;
                        // Strict comparisons keep the first point on an x tie; if every x is
                        // equal, both indices stay 0 and only one point is added.
                        for (int i = 1; i < dots0.Length; i++)
                        {
                            if (((Point)dots0[i]).x < ((Point)dots0[idxXMin]).x)
                            {
                                idxXMin = i;
                            }
                            if (((Point)dots0[i]).x > ((Point)dots0[idxXMax]).x)
                            {
                                idxXMax = i;
                            }
                        }
                        Point pXMin = (Point)dots0[idxXMin];
                        Point pXMax = (Point)dots0[idxXMax];
                        addHullPoint(pXMin);
                        addHullPoint(pXMax);
                        // With three points each is a vertex, and the loop picks the index that is
                        // neither extreme; with two points, only the extremes added above are
                        // vertices.
                        if (dots0.Length == 3)
                        {
                            // find the index of the third point
                            int idxFarthest = -1;
                            for (int i = 0; i < dots0.Length; i++)
                            {
                                if (i != idxXMin && i != idxXMax)
                                {
                                    idxFarthest = i;
                                    break;
                                }
                            }
                            addHullPoint((Point)dots0[idxFarthest]);
                        }
                        else if (dots0.Length > 3)
                        {
                            List<Point> vLeft = new List<Point>();
                            List<Point> vRight = new List<Point>();

                            // selectPoints with up true keeps points whose y is below the chord at
                            // their x, because it tests yLine > y.
                            if (up >= 0)
                            {
                                // select all points above line through pXMin & pXMax
                                int idxNextFarthest = selectPoints(dots0, pXMin, pXMax, true, vLeft);
                                // The farthest point from the chord splits it into two sub-chords.
                                // Each recursive call gets the points beyond its sub-chord plus
                                // that sub-chord's two endpoints, which selectPoints appends last.
                                if (idxNextFarthest >= 0 && vLeft.Count > 0)
                                {
                                    Point pNextFarthest = vLeft[idxNextFarthest];
                                    // recursively build hull for points above line through pXMin & pNextFarthest
                                    vRight.RemoveRange(0, vRight.Count);
                                    selectPoints(vLeft, pXMin, pNextFarthest, true, vRight);
                                    Object[] _dots = vRight.ToArray();
                                    qhull(_dots, 1, step + 1);
                                    vRight.RemoveRange(0, vRight.Count);
                                    // recursively build hull for points above line through pNextFarthest & pXMax
                                    selectPoints(vLeft, pNextFarthest, pXMax, true, vRight);
                                    _dots = vRight.ToArray();
                                    qhull(_dots, 1, step + 1);
                                }
                            }
                            // When up is 0 this runs after the branch above, so vLeft is cleared
                            // first because it still holds that branch's points.
                            if (up <= 0)
                            {
                                vLeft.RemoveRange(0, vLeft.Count);
                                // select all points below line through pXMax & pXMin
                                int idxNextFarthest = selectPoints(dots0, pXMax, pXMin, false, vLeft);
                                if (idxNextFarthest >= 0 && vLeft.Count > 0)
                                {
                                    Point pNextFarthest = vLeft[idxNextFarthest];
                                    // recursively build hull for points below line through pXMax & pNextFarthest
                                    vRight.RemoveRange(0, vRight.Count);
                                    selectPoints(vLeft, pXMax, pNextFarthest, false, vRight);
                                    Object[] _dots = vRight.ToArray();
                                    qhull(_dots, -1, step + 1);
                                    vRight.RemoveRange(0, vRight.Count);
                                    // recursively build hull for points below line through pNextFarthest & pXMin
                                    selectPoints(vLeft, pNextFarthest, pXMin, false, vRight);
                                    _dots = vRight.ToArray();
                                    qhull(_dots, -1, step + 1);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // The failure is printed and replaced by a new SystemException that does
                        // not wrap the original exception.
                        Console.WriteLine(e.Message);
                        throw new SystemException();
                    }
                }
            }

            /// <summary>
            /// Contains uses reference equality, since Point does not override Equals, so two
            /// distinct points with the same coordinates are both kept.
            /// </summary>
            private void addHullPoint(Point pt)
            {
                if (!hullPoints.Contains(pt))
                {
                    hullPoints.Add(pt);
                }
            }

            /// <summary>
            /// Appends to vOut each point of pIn strictly on one side of the line through pLeft and
            /// pRight (up true keeps points below it, up false points above it), then appends pLeft
            /// and pRight. Returns the vOut index of the selected point farthest from the line, or
            /// -1 when none is selected or an argument is null.
            /// </summary>
            private int selectPoints(Object[] pIn, Point pLeft, Point pRight, bool up, List<Point> vOut)
            {
                int idxResult = -1;
                if (pIn == null || vOut == null) return idxResult;

                // The slope divides by the x gap, so endpoints with equal x give a non-finite k.
                double k = (pRight.y - pLeft.y) / (pRight.x - pLeft.x);
                // a & b are coefficients of the line equation
                double a = -k; // b = 1
                double b = 1;
                // c is the intercept
                double c = k * pLeft.x - pLeft.y;

                double max = 0;
                for (int i = 0; i < pIn.Length; i++)
                {
                    Point pointOfInterest = (Point)pIn[i];
                    // Only the endpoint objects themselves are skipped, because equality here is
                    // by reference.
                    if (pointOfInterest.Equals(pLeft) || pointOfInterest.Equals(pRight))
                    {
                        continue;
                    }
                    // The side and distance tests use the full coordinates, so m/z fractions are
                    // kept.
                    double x = pointOfInterest.x;
                    double y = pointOfInterest.y;
                    double yLine = pLeft.y + k * (x - pLeft.x);
                    if (!up && yLine < y || up && yLine > y)
                    {
                        vOut.Add(pointOfInterest);
                        // a*x + b*y + c equals y - yLine, the vertical gap to the line; for one
                        // fixed line this ranks points the same as perpendicular distance.
                        // Example: for the line through (0,0) and (2,2) and the point (1,0), yLine
                        // is 1 and the gap is 1.
                        double temp = a * x + b * y + c;
                        if (temp < 0)
                        {
                            temp = -temp;
                        }
                        if (temp > max)
                        {
                            max = temp;
                            idxResult = vOut.Count - 1;
                        }
                    }
                }
                vOut.Add(pLeft);
                vOut.Add(pRight);
                return idxResult;
            }

            /// <summary>
            /// Same selection as the array overload, taking a List as input.
            /// </summary>
            private int selectPoints(List<Point> vIn, Point pLeft, Point pRight, bool up, List<Point> vOut)
            {
                int idxResult = -1;
                if (vIn == null || vOut == null) return idxResult;
                // calc a line through pLeft & pRight
                double k = (pRight.y - pLeft.y) / (pRight.x - pLeft.x);
                // a & b are coefficients of the line equation
                double a = -k; // b = 1
                double b = 1;
                // c is the intercept
                double c = k * pLeft.x - pLeft.y;

                double max = 0;
                for (int i = 0; i < vIn.Count; i++)
                {
                    Point pointOfInterest = vIn[i];
                    if (pointOfInterest.Equals(pLeft) || pointOfInterest.Equals(pRight))
                    {
                        continue;
                    }
                    double x = pointOfInterest.x;
                    double y = pointOfInterest.y;
                    double yLine = pLeft.y + k * (x - pLeft.x);
                    if (!up && yLine < y || up && yLine > y)
                    {
                        vOut.Add(pointOfInterest);
                        double temp = a * x + b * y + c;
                        if (temp < 0)
                        {
                            temp = -temp;
                        }
                        if (temp > max)
                        {
                            max = temp;
                            idxResult = vOut.Count - 1;
                        }
                    }
                }
                vOut.Add(pLeft);
                vOut.Add(pRight);
                return idxResult;
            }

            /// <summary>
            /// Mutable point: X and Y wrap the public x and y fields, and equality is by reference.
            /// </summary>
            public class Point
            {
                public double x;
                public double y;
                public double currentArea;
                public double currentDist;

                public double X
                {
                    get { return this.x; }
                    set { this.x = value; }
                }

                public double Y
                {
                    get { return this.y; }
                    set { this.y = value; }
                }

                public double CurrentArea
                {
                    get { return currentArea; }
                    set { this.currentArea = value; }
                }

                public double CurrentDist
                {
                    get { return currentDist; }
                    set { this.currentDist = value; }
                }

                public Point(double x, double y)
                {
                    this.x = x;
                    this.y = y;
                }

                /// <summary>
                /// Twice the signed area of the triangle (this, p1, p2), positive when the three
                /// points run counterclockwise. Example: this (0,0), p1 (1,0) and p2 (0,1) give 1.
                /// </summary>
                public double getDet(Point p1, Point p2)
                {
                    return p1.X * p2.Y + this.X * p1.Y + p2.X * this.Y - this.X * p2.Y - p2.X * p1.Y - p1.X * this.Y;
                }

                public void calcArea(Point p1, Point p2)
                {
                    // For the example above the area is 0.5.
                    this.currentArea = this.getDet(p1, p2) / 2;
                }

                public void calcDist(Point p1, Point p2)
                {
                    // Perpendicular distance from this point to the line through p1 and p2, as
                    // twice the triangle area over the base length; coincident p1 and p2 make the
                    // base 0.
                    this.currentDist = Math.Abs(this.getDet(p1, p2) / Math.Sqrt((p2.Y - p1.Y) * (p2.Y - p1.Y) + (p2.X - p1.X) * (p2.X - p1.X)));
                }
            }

            /// <summary>
            /// Pairs a point with its polar angle so reorderPoints can sort it.
            /// </summary>
            private class AngleWrapper
            {
                public double angle;
                public Point pt;

                public AngleWrapper(double angle, Point pt)
                {
                    this.angle = angle;
                    this.pt = pt;
                }
            }

            /// <summary>
            /// Returns -1 only when the first angle is strictly smaller; equal angles and null
            /// operands both give 1, so no pair is reported as equal.
            /// </summary>
            private class AngleComparator : IComparer<AngleWrapper>
            {
                // return -1 if ac1 < ac2; otherwise return 1
                public int Compare(AngleWrapper ac1, AngleWrapper ac2)
                {
                    if (ac1?.angle < ac2?.angle)
                    {
                        return -1;
                    }
                    return 1;
                }
            }


            /// <summary>
            /// Angle of pt around (xc, yc), moved from the (-π, π] range of Atan2 into [0, 2π). For
            /// example, a point straight below the centre maps from -π/2 to 3π/2. The wrapper holds
            /// a new Point with pt's coordinates.
            /// </summary>
            private static AngleWrapper createAngleWrapper(Point pt, double xc, double yc)
            {
                double angle = Math.Atan2(pt.y - yc, pt.x - xc);
                if (angle < 0)
                {
                    angle += 2 * Math.PI;
                }
                return new AngleWrapper(angle, new Point(pt.X, pt.Y));
            }
        }

        /// <summary>
        /// Returns spectrumLength - n averages of intensity, or an empty array when n is at least
        /// the point count. Entry 0 is the mean of the first n intensities, and each later entry i
        /// blends in intensity i + n - 1 with weight k = 2/(n + 1). Entry i therefore covers only
        /// points before index i + n. Example: n 3 and intensities 2, 4, 6, 8, 10 give k 0.5 and
        /// entries 4, then 4*0.5 + 8*0.5 = 6.
        /// </summary>
        private static double[] ExponentialMovingAverage(double[,] spectrum, int n)
        {
            int spectrumLength = spectrum.GetLength(1);
            if (n >= spectrumLength)
            {
                return new double[0];
            }
            double[] emaResults = new double[spectrumLength - n];
            emaResults[0] = SMAforEMAstart(spectrum, n);
            double k = (double)2 / (double)(n + 1);
            for (int i = 1; i < spectrumLength - n; i++)
            {
                emaResults[i] = emaResults[i - 1] * (1 - k) + spectrum[1, i + n - 1] * k;
            }
            return emaResults;
        }

        /// <summary>
        /// Mean of the first n intensities; an n of 0 gives 0/0, which is NaN.
        /// </summary>
        private static double SMAforEMAstart(double[,] spectrum, int n)
        {
            double sum = 0;
            for (int i = 0; i < n; i++)
            {
                sum += spectrum[1, i];
            }

            return sum / n;
        }

        /// <summary>
        /// Keeps the point at index i + n when its intensity exceeds ema[i], the average of the
        /// points before it, so the first n points are never kept. ema must come from
        /// ExponentialMovingAverage with the same n, or i + n can run past the spectrum. In that
        /// method's example, 8 &gt; 4 and 10 &gt; 6, so the points at indices 3 and 4 are kept.
        /// </summary>
        private static double[,] EMA_noiseCutoff(double[,] spectrum, double[] ema, int n, double signalToNoise)
        {
            List<int> signalIndexes = new List<int>();
            for (int i = 0; i < ema.Length; i++)
            {
                if (spectrum[1, i + n] > ema[i])
                {
                    signalIndexes.Add(i + n);
                }
            }
            double[,] results = new double[2, signalIndexes.Count];
            for (int i = 0; i < signalIndexes.Count; i++)
            {
                results[0, i] = spectrum[0, signalIndexes[i]];
                results[1, i] = spectrum[1, signalIndexes[i]];
            }
            return results;
        }

        /// <summary>
        /// Keeps points whose intensity exceeds the current sampled noise times signalToNoise. The
        /// spectrum and the noise samples are each walked forward once, so both must be in
        /// ascending m/z. A null or empty sampledNoise returns the input array itself, not a copy.
        /// </summary>
        private static double[,] SampledNoiseSpectralCutoff(double[,] spectrum, ISampledNoise sampledNoise,
            double signalToNoise)
        {
            List<int> dataWithAboveNoiseIntensity = new List<int>();
            if (sampledNoise != null)
            {
                if (sampledNoise.Length > 0)
                {
                    double[] sampledNoiseMzValues = sampledNoise.GetMz();
                    double[] sampledNoiseIntensities = sampledNoise.GetIntensity();
                    int currentNoiseIndex = 0;
                    int spectrumLength = spectrum.GetLength(1);
                    // Until the first advance the threshold is 0, so early points pass with any
                    // positive intensity.
                    double currentNoise = 0;
                    for (int i = 0; i < spectrumLength; i++)
                    {
                        // Advances at most one noise sample per spectrum point, then uses the
                        // intensity of the sample just reached. Example: noise m/z 100, 200, 300
                        // with intensities 5, 6, 7 and a ratio of 3. A point at 150 moves to index
                        // 1 (threshold 18), 160 keeps 18, 250 moves to index 2 (21), and 350 stays
                        // at 21 because the last index has been reached.
                        if (sampledNoiseMzValues[currentNoiseIndex] < spectrum[0, i]
                            && currentNoiseIndex < sampledNoiseMzValues.Length - 1)
                        {
                            currentNoiseIndex++;

                            currentNoise = sampledNoiseIntensities[currentNoiseIndex] * signalToNoise;
                        }
                        if (spectrum[1, i] > currentNoise)
                        {
                            dataWithAboveNoiseIntensity.Add(i);
                        }
                    }
                    double[,] returnData = new double[2, dataWithAboveNoiseIntensity.Count];
                    {
                        int count = dataWithAboveNoiseIntensity.Count;
                        for (int i = 0; i < count; i++)
                        {
                            returnData[0, i] = spectrum[0, dataWithAboveNoiseIntensity[i]];
                            returnData[1, i] = spectrum[1, dataWithAboveNoiseIntensity[i]];
                        }
                    }
                    return returnData;
                }
            }
            return spectrum;
        }

        /// <summary>
        /// Peak list with in-place sorting and tolerance lookups; the lookups that take a ref index
        /// require peaks sorted by ascending Mz.
        /// </summary>
        public class MSPeakCollection : System.Collections.ObjectModel.Collection<MSPeak>
        {
            /// <summary>
            /// The parameterless Collection constructor wraps a List, so the cast holds, and the
            /// sort reorders this collection itself.
            /// </summary>
            public void Sort(IComparer<MSPeak> comparer)
            {
                ((List<MSPeak>)Items).Sort(comparer);
            }

            /// <summary>
            /// Linear scan that returns, in collection order, the peaks whose Mz is strictly closer
            /// to mz than the width massTolerance gives for mz; it does not depend on sort order.
            /// </summary>
            public MSPeakCollection FindAllWithinMassTolerance(double mz, Tolerance massTolerance)
            {
                MSPeakCollection results = new MSPeakCollection();
                double tolerance = massTolerance.GetTolerance(mz);
                foreach (var peak in this)
                {
                    if (Math.Abs(peak.Mz - mz) < tolerance)
                    {
                        results.Add(peak);
                    }
                }
                return results;
            }

            /// <summary>
            /// Scans forward from index, collecting matches and stopping at the first peak above mz
            /// + tolerance, where index is left; peaks below the window are passed over. A caller
            /// can reuse index for a larger mz next, and reaching the end leaves index at Count.
            /// Example: Mz 10, 11, 12, 15 with tolerance 1.5 around 11 from index 0 returns 10, 11
            /// and 12 and leaves index at 3.
            /// </summary>
            public MSPeakCollection FindAllWithinMassTolerance(double mz, Tolerance massTolerance, ref int index)
            {
                MSPeakCollection results = new MSPeakCollection();
                double tolerance = massTolerance.GetTolerance(mz);
                int localCount = Count;
                while (index < localCount)
                {
                    double localMz = this[index].Mz;
                    if (Math.Abs(localMz - mz) < tolerance)
                    {
                        results.Add(this[index]);
                    }
                    else if (localMz > mz + tolerance)
                    {
                        break;
                    }
                    index++;
                }
                return results;
            }

            /// <summary>
            /// Mirror scan downward: index must be below Count on entry. It is left on the first
            /// peak below mz - tolerance, or at -1 once the start is passed.
            /// </summary>
            public MSPeakCollection FindAllWithinMassToleranceDown(double mz, Tolerance massTolerance, ref int index)
            {
                MSPeakCollection results = new MSPeakCollection();
                double tolerance = massTolerance.GetTolerance(mz);
                while (index >= 0)
                {
                    double localMz = this[index].Mz;
                    if (Math.Abs(localMz - mz) < tolerance)
                    {
                        results.Add(this[index]);
                    }
                    else if (localMz < mz - tolerance)
                    {
                        break;
                    }
                    index--;
                }
                return results;
            }
        }

        /// <summary>
        /// The debugger shows a peak by its Mz alone.
        /// </summary>
        [System.Diagnostics.DebuggerDisplay("{" + nameof(Mz) + "}")]
        public class MSPeak : MzIntensityPair
        {
            /// <summary>
            /// MovingAverage stays 0 with this constructor.
            /// </summary>
            public MSPeak(double mz, double intensity, int charge, Noise noise, string scanFilter) : base(mz, intensity)
            {
                Charge = charge;
                Noise = noise;
                ScanFilter = scanFilter;
            }

            public MSPeak(double mz, double intensity, int charge, Noise noise, string scanFilter, double movingAverage) : base(mz, intensity)
            {
                Charge = charge;
                Noise = noise;
                ScanFilter = scanFilter;
                MovingAverage = movingAverage;
            }

            public int Charge { get; set; }

            public Noise Noise { get; set; }

            public string ScanFilter { get; set; }

            public double MovingAverage { get; set; }

            /// <summary>
            /// Returns 0 when no Noise is attached; otherwise the attached Noise computes the ratio
            /// from this peak's Intensity.
            /// </summary>
            public double CalculateSignalToNoise()
            {
                if (Noise == null) return 0;
                return Noise.CalculateSignalToNoise(Intensity, Noise);
            }
        }

        /// <summary>
        /// Immutable pair of m/z and intensity with value equality.
        /// </summary>
        public class MzIntensityPair
        {
            private readonly double _intensity;
            private readonly double _mz;

            public MzIntensityPair(double mz, double intensity)
            {
                this._mz = mz;
                this._intensity = intensity;
            }

            public double Mz => _mz;

            public double Intensity => _intensity;

            /// <summary>
            /// y is typed MzIntensityPair, so x.Equals(y) binds to the typed overload and compares
            /// values even for subclasses, whereas Equals(object) also demands the exact type.
            /// </summary>
            public static bool operator ==(MzIntensityPair x, MzIntensityPair y)
            {
                if (x is null)
                {
                    return y is null;
                }
                return x.Equals(y);
            }

            public static bool operator !=(MzIntensityPair x, MzIntensityPair y) => !(x == y);

            public override bool Equals(object obj)
            {
                if (obj is null)
                {
                    return false;
                }

                if (ReferenceEquals(this, obj))
                {
                    return true;
                }

                // Exact type check, so a subclass instance such as an MSPeak is equal under
                // Equals(object) only to itself.
                if (obj.GetType() != typeof(MzIntensityPair))
                {
                    return false;
                }

                return Equals((MzIntensityPair)obj);
            }

            public bool Equals(MzIntensityPair other)
            {
                if (other is null)
                {
                    return false;
                }

                if (ReferenceEquals(this, other))
                {
                    return true;
                }

                // double.Equals treats NaN as equal to NaN, unlike the == operator on doubles.
                return other._mz.Equals(_mz)
                    && other._intensity.Equals(_intensity);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    // 397 spreads the m/z hash before the XOR, and unchecked lets the
                    // multiplication wrap instead of throwing on overflow.
                    return (_mz.GetHashCode() * 397) ^ _intensity.GetHashCode();
                }
            }
        }

        /// <summary>
        /// Named list of deconvolution results that adds no members to List.
        /// </summary>
        private class DeconResultCollection : List<DeconResult>
        {
        }

        private partial class DeconResult
        {
            private MSPeakCollection _peakList;
            private double _averageMass;
            private double _numberofPeaks;
            private int _totalZeros;
            private List<double> _harmonicPeaks;
            private double _intensity;
            private int _charge;
            private double _noise;
            private bool _legPeak;
            private List<double> _topPeakMZs;
            public MSPeakCollection PeakList
            {
                get { return _peakList; }
                set { _peakList = value; }
            }
            public double AverageMass
            {
                get { return _averageMass; }
                set { _averageMass = value; }
            }

            public double NumberofPeaks
            {
                get { return _numberofPeaks; }
                set { _numberofPeaks = value; }
            }
            public int TotalZeros
            {
                get { return _totalZeros; }
                set { _totalZeros = value; }
            }
            public List<double> HarmonicPeaks
            {
                get { return _harmonicPeaks; }
                set { _harmonicPeaks = value; }
            }
            public double Intensity
            {
                get { return _intensity; }
                set { _intensity = value; }
            }
            public int Charge
            {
                get { return _charge; }
                set { _charge = value; }
            }

            public double Noise
            {
                get { return _noise; }
                set { _noise = value; }
            }

            /// <summary>
            /// recalculateDeconResult sets this false on the incoming result when the harmonic
            /// peaks mix charge parities, and true on the rebuilt half-charge result.
            /// </summary>
            public bool LegPeak
            {
                get { return _legPeak; }
                set { _legPeak = value; }
            }
        }

        /// <summary>
        /// Neutral mass built from one DeconResult, with one DeconChargeState per peak. Intensity
        /// sums intensity divided by charge, and SumIntensity sums raw intensities. Score is never
        /// set in this constructor, so it stays 0.
        /// </summary>
        private class DeconInferredMass : IInferredNeutralMass, IMassIntensityPair
        {
            public DeconInferredMass(DeconResult deconResult)
            {
                DeconResult = deconResult;
                double nonWeightedMass = 0;
                double weightedMass = 0;
                ChargeStates = new List<IInferredChargeState>();
                foreach (var mSPeak in deconResult.PeakList)
                {
                    IInferredChargeState chargeState = new DeconChargeState(mSPeak);
                    ChargeStates.Add(chargeState);
                    SumIntensity += mSPeak.Intensity;
                    double singleChargeIntensity = mSPeak.Intensity / mSPeak.Charge;
                    Intensity += singleChargeIntensity;
                    // Each peak's mass comes from its m/z and charge, with 1.007276466 as the mass
                    // of each charge carrier.
                    double thisMass = ProteomicsUtility.ConvertMzToMass(mSPeak.Mz, mSPeak.Charge, 1.007276466);
                    nonWeightedMass += thisMass;
                    weightedMass += thisMass * singleChargeIntensity;
                }

                // Plain mean of the peak masses; an empty PeakList makes this and Mass 0/0, which
                // is NaN.
                NonWeightedMass = nonWeightedMass / deconResult.PeakList.Count;
                // Weighted by intensity per charge. Example: masses 10000 and 10002 with weights
                // 100 and 300 give 4,000,600 / 400 = 10001.5, against a plain mean of 10001.
                Mass = weightedMass / Intensity;
            }

            /// <summary>
            /// Copies Mass, NonWeightedMass and Score but rebuilds ChargeStates, Intensity and
            /// SumIntensity from the shared DeconResult's current PeakList. GeoMeanSignalToNoise is
            /// not copied and starts at 0.
            /// </summary>
            public DeconInferredMass(DeconInferredMass deconInferredMass)
            {
                DeconResult = deconInferredMass.DeconResult;
                Mass = deconInferredMass.Mass;
                NonWeightedMass = deconInferredMass.NonWeightedMass;
                Score = deconInferredMass.Score;
                ChargeStates = new List<IInferredChargeState>();
                foreach (var mSPeak in DeconResult.PeakList)
                {
                    IInferredChargeState chargeState = new DeconChargeState(mSPeak);
                    ChargeStates.Add(chargeState);
                    SumIntensity += mSPeak.Intensity;
                    Intensity += mSPeak.Intensity / mSPeak.Charge;
                }
            }

            public DeconResult DeconResult { get; }
            public double Mass { get; }
            public double NonWeightedMass { get; }
            public TopDownProteomics.Chemistry.MassType MassType => MassType.Average;
            public double Intensity { get; }
            public double SumIntensity { get; }
            public double Score { get; }
            public double GeoMeanSignalToNoise { get; set; }
            public ICollection<IInferredChargeState> ChargeStates { get; }
        }

        /// <summary>
        /// Read-only view of one MSPeak; every property reads the peak, so later edits such as a
        /// halved Charge show through. MostAbundantMz and AverageMz both report the peak's Mz, and
        /// there is no monoisotopic value.
        /// </summary>
        private class DeconChargeState : IInferredChargeState
        {
            private readonly MSPeak _resultMatch;

            public DeconChargeState(MSPeak resultMatch)
            {
                _resultMatch = resultMatch;
            }

            public int Charge => _resultMatch.Charge;
            public double Intensity => _resultMatch.Intensity;
            public double? MonoisotopicMz => null;
            public double? MostAbundantMz => _resultMatch.Mz;
            public double? AverageMz => _resultMatch.Mz;
            public double Score => 0;
            public double ScalingFactor => _resultMatch.Intensity;
            public double? AppliedPpmShift => null;
        }

        /// <summary>
        /// Charge state whose values are all set by the caller, with no link to any peak.
        /// </summary>
        private class NewChargeState : IInferredChargeState
        {
            public NewChargeState()
            {
            }

            public int Charge { get; set; }
            public double Intensity { get; set; }
            public double? MonoisotopicMz { get; set; }
            public double? MostAbundantMz { get; set; }
            public double? AverageMz { get; set; }
            public double Score { get; set; }
            /// <summary>
            /// The charge state came straight from the raw data, not from deconvolution.
            /// </summary>
            public bool OriginalChargeState { get; set; }
            public double ScalingFactor { get; set; }
            public double? AppliedPpmShift { get; set; }
        }
    }
}
