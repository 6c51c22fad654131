using System;
using System.Collections.Generic;
using System.Linq;
using Welveza.MassSpectrometry;
using Welveza.Tools;
using TopDownProteomics.MassSpectrometry;

namespace Welveza.SpectralProcessing
{
  /// <summary>
  /// Centroids mz-intensity data.
  /// </summary>
  public class Centroider : ICentroider
  {
    /// <summary>
    /// Find centroid of the mz-intensity data.
    /// </summary>
    /// <param name="mzIntensityData">
    /// The mz-intensity data.
    /// </param>
    /// <param name="mzTolerance">
    /// Optional.  If given, points in the profile spectrum that are too far will be broken into a new grouping,
    /// thus they will be counted as separate outputs in the resulting centroid spectrum.
    /// </param>
    /// <returns>
    /// The <see cref="ICentroidSpectrum"/>.
    /// </returns>
    public ICentroidSpectrum CalculateCentroidData(IProfileSpectrum mzIntensityData, ITolerance mzTolerance = null)
    {
      // Defaults to peak-height intensity rather than summed intensity.
      return this.CalculateCentroidData(mzIntensityData, false, mzTolerance);
    }

    /// <summary>
    /// Find centroid of the mz-intensity data.
    /// </summary>
    /// <param name="mzIntensityData">
    /// The mz-intensity data.
    /// </param>
    /// <param name="sumCentroidIntensities">True to include the sum of all intensities of data points in the 
    /// centroided result.  If false, <see cref="FindCentroid"/> result's Intensity value will be that of the max 
    /// value in the profile data.</param>
    /// <param name="mzTolerance">
    /// Optional.  If given, points in the profile spectrum that are too far will be broken into a new grouping,
    /// thus they will be counted as separate outputs in the resulting centroid spectrum.
    /// </param>
    /// <returns>
    /// The <see cref="ICentroidSpectrum"/>.
    /// </returns>
    public ICentroidSpectrum CalculateCentroidData(IProfileSpectrum mzIntensityData, bool sumCentroidIntensities, ITolerance mzTolerance = null)
    {
      var mz = mzIntensityData.GetMz();
      var intensity = mzIntensityData.GetIntensity();

      // Each group is an inclusive index range of one peak; the output holds exactly one centroid
      // per group, in ascending order.
      var groupings = GroupPeaks(mz, intensity, mzTolerance);

      var mzReturn = new double[groupings.Count];
      var intensityReturn = new double[groupings.Count];
      var resolutionReturn = new double[groupings.Count];

      for (int i = 0; i < groupings.Count; i++)
      {
        PopulateCentroid(i, groupings[i], mz, intensity, mzReturn, intensityReturn, resolutionReturn, sumCentroidIntensities);
      }

      // Sampled noise is copied from the profile so the centroided result keeps the same noise
      // estimate.
      return new CentroidSpectrum(mzReturn, intensityReturn, resolutionReturn, mzIntensityData.SampledNoise);
    }

    /// <summary>
    /// Groups the peaks of mz-intensity data.
    /// </summary>
    /// <param name="mzIntensityData">
    /// The mz-intensity data.
    /// </param>
    /// <param name="tolerance">
    /// Optional.  If given, points in the profile spectrum that are too far will be broken into a new grouping,
    /// thus they will be counted as separate outputs in the resulting centroid spectrum.
    /// </param>
    /// <returns>
    /// An enumerable of new <see cref="ProfileSpectrum"/>.
    /// </returns>
    public virtual IEnumerable<IProfileSpectrum> GroupPeaks(IProfileSpectrum mzIntensityData, ITolerance tolerance = null)
    {
      var mz = mzIntensityData.GetMz();
      var intensity = mzIntensityData.GetIntensity();

      // Each group becomes its own profile spectrum with copied arrays, so changing a group leaves
      // the source spectrum unchanged.
      return this.GroupPeaks(mz, intensity, tolerance).Select(x => new ProfileSpectrum(
        mz: this.GetArray(mz, x.StartIndex, x.EndIndex - x.StartIndex + 1),
        intensity: this.GetArray(intensity, x.StartIndex, x.EndIndex - x.StartIndex + 1)
     ));
    }

    /// <summary>
    /// Finds "groupings" of profile spectrum points that represent peaks.
    /// </summary>
    /// <param name="mz">
    /// The mzs from each data point to be grouped.
    /// </param>
    /// <param name="intensity">
    /// The intensities of each data point to be grouped.
    /// </param>
    /// <param name="tolerance">
    /// Optional.  If given, points in the profile spectrum that are too far will be broken into a new grouping,
    /// thus they will be counted as separate outputs in the resulting centroid spectrum.
    /// </param>
    /// <returns>
    /// A list of indicies to where each grouping starts and ends.
    /// </returns>
    private IList<PeakGroup> GroupPeaks(double[] mz, double[] intensity, ITolerance tolerance = null)
    {
      // A lone point is a peak by itself; the scan below would also produce it unless its
      // intensity is zero.
      if (mz.Length == 1) return new PeakGroup[] { new PeakGroup(0, 0) };

      int i = 0;
      List<PeakGroup> listReturn = new List<PeakGroup>();
      while (i < mz.Length)
      {
        var firstIndexThisPeak = i;
        // Zero-intensity points start no group and are skipped one at a time.
        if (intensity[i] == 0) i++; else
        {
          //We are going to go forwards until the intensity of the current peak is no longer less than the one following it.
          //This check is there for top of distribution, where we want the top possible point to find the mz to report for the peak.
          for (++i; (i < mz.Length) && (intensity[i - 1] < intensity[i]) && WithinTolerance(tolerance, mz[i - 1], mz[i]); i++) { }

          //We are going to go forwards until the intensity of the current peak is equal to zero, or
          for (; (i < mz.Length) && (intensity[i - 1] >= intensity[i]) && (intensity[i] != 0) && WithinTolerance(tolerance, mz[i - 1], mz[i]); i++) { }

          // The group ends at the last point taken by the rising or falling run, inclusive.
          listReturn.Add(new PeakGroup(firstIndexThisPeak, i - 1));

          if (i < mz.Length)
          {
            // When the fall stops on a nonzero point that begins a new rise, step back so that
            // valley point is shared by both neighbouring peaks; groups under three points don't
            // share, so a short run cannot be revisited over and over.
            if (intensity[i] != 0 && i - firstIndexThisPeak >= 3) i--;
          }
        }
      }

      return listReturn;
    }

    private double[] GetArray(double[] source, int startIndex, int length)
    {
      var returnArray = new double[length];
      Array.Copy(source, startIndex, returnArray, 0, length);
      return returnArray;
    }

    /// <summary>
    /// A tolerance result of 0 means in range; with no tolerance every neighbouring pair counts as
    /// joined.
    /// </summary>
    private bool WithinTolerance(ITolerance tolerance, double mzLow, double mzHigh) => tolerance == null || tolerance.IsWithinTolerance(mzLow, mzHigh) == 0;

    /// <summary>
    /// Find centroid from a single peak of mz-intensity data.
    /// </summary>
    /// <param name="mzIntensityData">
    /// The mz-intensity data.
    /// </param>
    /// <returns>
    /// The <see cref="ICentroidPeak"/>.
    /// </returns>
    public virtual ICentroidPeak FindCentroid(IMzSpectrum mzIntensityData)
    {
      var mzReturn = new double[1];
      var intensityReturn = new double[1];
      var resolutionReturn = new double[1];

      // The whole input is treated as a single peak group, and the intensity is always peak
      // height.
      this.PopulateCentroid(0, new PeakGroup(0, mzIntensityData.Length - 1), mzIntensityData.GetMz(), mzIntensityData.GetIntensity(), mzReturn, intensityReturn, resolutionReturn);

      return new CentroidPeak(mzReturn[0], intensityReturn[0], 0, 0, resolutionReturn[0], score: -1, numPointsMerged: mzIntensityData.Length);
    }

    /// <summary>
    /// Populates a centroid from a spectrum's peak.
    /// </summary>
    /// <param name="centroidIndex">
    /// The 0-based index where this centroid should be output.
    /// </param>
    /// <param name="group">
    /// The group start and end index of the peak of interest.
    /// </param>
    /// <param name="mz">
    /// The source m/z values.
    /// </param>
    /// <param name="intensity">
    /// The source intensity values.
    /// </param>
    /// <param name="outputMz">
    /// The m/z centroid return value.
    /// </param>
    /// <param name="outputIntensity">
    /// The intensity centroid return value.
    /// </param>
    /// <param name="outputResolution">
    /// The resolution centroid return value.
    /// </param>
    /// <param name="sumCentroidIntensities">
    /// True to return the sum of all intensities of data points in the 
    /// centroided result.  If false, Intensity value will be that of the max
    /// value in the profile data.
    /// </param>
    private void PopulateCentroid(int centroidIndex, PeakGroup group, double[] mz, double[] intensity, double[] outputMz, double[] outputIntensity, double[] outputResolution, bool sumCentroidIntensities = false)
    {
      var spectrumMzCopyArraySegment = new ArraySegment<double>(mz, group.StartIndex, (group.EndIndex - group.StartIndex) + 1);
      var spectrumIntensityCopyArraySegment = new ArraySegment<double>(intensity, group.StartIndex, (group.EndIndex - group.StartIndex) + 1);

      // One point: reported as-is, with resolution 0 since no width can be measured.
      if (group.StartIndex == group.EndIndex)
      {
        outputMz[centroidIndex] = mz[group.StartIndex];
        outputIntensity[centroidIndex] = intensity[group.StartIndex];
        outputResolution[centroidIndex] = 0;
        return;
      }
      else if (group.StartIndex == group.EndIndex - 1)
      {
        var finalStartIndexMz = group.StartIndex;
        if (intensity[group.StartIndex] < intensity[group.StartIndex + 1]) finalStartIndexMz = group.StartIndex + 1;

        outputMz[centroidIndex] = mz[finalStartIndexMz];
        outputIntensity[centroidIndex] = intensity[finalStartIndexMz];
        outputResolution[centroidIndex] = 0;
        return;
      }

      //Means center of area (triangle formed under the peak) will be the centroid.
      FindTopThreePoints(group, mz, intensity, out var leftNoise, out var maximumMz, out var rightNoise, out var leftNoiseIntensity, out var maxIntensity, out var rightNoiseIntensity);

      //Fit the intensity highest value and two points around it into a parabola, find the centroid of that parabola.
      double realMx = maximumMz, realMaxIntensity = maxIntensity;
      // The fit is skipped only when all three intensities are equal, because a flat parabola has
      // no vertex.
      if (leftNoiseIntensity != maxIntensity || leftNoiseIntensity != rightNoiseIntensity)
      {
        MathUtility.QuadraticFit fit = MathUtility.FitQuadraticAndFindVertex(leftNoise, maximumMz, rightNoise, leftNoiseIntensity, maxIntensity, rightNoiseIntensity);
        realMx = fit.vertexX;
        realMaxIntensity = fit.vertexY;
      }
      // Fails on a negative or NaN vertex instead of writing a bad centroid; the message lists the
      // inputs used.
      if (realMaxIntensity < 0 || Double.IsNaN(realMaxIntensity))
      {
        throw new TopDownException(
            $"Negative or NaN value calculated in centroiding!  m/zs used: {leftNoise}, {maximumMz}, {rightNoise}.  Intensities used: {leftNoiseIntensity}, {maxIntensity}, {rightNoiseIntensity}.  Final m/z: {realMx}.  Final intensity: {realMaxIntensity}.");
      }

      var halfIntensity = realMaxIntensity / 2;

      FindHalfHeightPoints(group, mz, intensity, halfIntensity, out var leftOfWidth, out var foundLeft, out var rightOfWidth);

      var resolution = 0.0;
      if (foundLeft)
      {
        var widthAtHalfMax = rightOfWidth - leftOfWidth;
        // Resolution is m/z over full width at half maximum; e.g. m/z 1000 with width 0.02 gives
        // 50000. It stays 0 when no left edge is found.
        resolution = realMx / widthAtHalfMax;
      }

      outputMz[centroidIndex] = realMx;
      // Subclasses may replace the fitted height here, as AreaCentroider does.
      var intensityReturn = CalculateIntensity(group, mz, intensity, sumCentroidIntensities, realMaxIntensity);
      outputIntensity[centroidIndex] = intensityReturn;
      outputResolution[centroidIndex] = resolution;
    }

    protected virtual double CalculateIntensity(PeakGroup group, double[] mz, double[] intensity,  bool sumCentroidIntensities, double intensityPeak)
    {
      double intensityReturn;

      if (!sumCentroidIntensities)
        intensityReturn = intensityPeak;
      else
      {
        double totalIntensity = 0;
        for (int i = group.StartIndex; i <= group.EndIndex; i++)
        {
          totalIntensity += intensity[i];
        }
        intensityReturn = totalIntensity;
      }
      return intensityReturn;
    }

    /// <summary>
    /// Finds the m/z where the peak crosses half its height on each side by linear interpolation.
    /// If the first point is already over half, a zero point one spacing to its left is assumed; if
    /// the right side never drops, a zero point one spacing past the end is assumed.
    /// </summary>
    private static void FindHalfHeightPoints(PeakGroup group, double[] mz, double[] intensity, double halfIntensity, out double leftOfWidth, out bool foundLeft, out double rightOfWidth)
    {
      leftOfWidth = 0;
      var i = group.StartIndex;
      foundLeft = false;
      while (i <= group.EndIndex)
      {
        if (intensity[i] >= halfIntensity)
        {
          if (i > group.StartIndex)
          {
            leftOfWidth = MathUtility.LinearInterpolationToFindX(halfIntensity, mz[i - 1], intensity[i - 1], mz[i], intensity[i]);

            foundLeft = true;
            break;
          }
          else
          {
            var prevMz = mz[group.StartIndex + 1] - mz[group.StartIndex];
            leftOfWidth = MathUtility.LinearInterpolationToFindX(halfIntensity, (mz[group.StartIndex] - prevMz), 0, mz[group.StartIndex], intensity[group.StartIndex]);
            foundLeft = true;
            break;
          }
        }
        i++;
      }

      // The right-hand search begins one past the left crossing, so the same rising pair is not
      // used again.
      i++;
      rightOfWidth = 0;
      if (foundLeft && i > group.EndIndex)
      {
        var endDif = mz[group.EndIndex] - mz[group.EndIndex - 1];
        rightOfWidth = MathUtility.LinearInterpolationToFindX(halfIntensity, mz[group.EndIndex], intensity[group.EndIndex], mz[group.EndIndex] + endDif, 0);
      }
      while (i <= group.EndIndex)
      {
        if (intensity[i] <= halfIntensity)
        {
          rightOfWidth = MathUtility.LinearInterpolationToFindX(halfIntensity, mz[i - 1], intensity[i - 1], mz[i], intensity[i]);
          break;
        }
        else if (i >= group.EndIndex)
        {
          var dif = mz[i] - mz[i - 1];
          rightOfWidth = MathUtility.LinearInterpolationToFindX(halfIntensity, mz[i], intensity[i], mz[i] + dif, 0);
          break;
        }
        i++;
      }
    }

    /// <summary>
    /// Find the top three points for the curve to fit a centroid to.
    /// </summary>
    /// <param name="group">
    /// The group start and end index of the peak of interest.
    /// </param>
    /// <param name="mz">
    /// The mz-intensity data.
    /// </param>
    /// <param name="intensity">
    /// The intensity.
    /// </param>
    /// <param name="mz1">
    /// The mz1.
    /// </param>
    /// <param name="mz2">
    /// The mz2.
    /// </param>
    /// <param name="mz3">
    /// The mz3.
    /// </param>
    /// <param name="intensity1">
    /// The intensity1.
    /// </param>
    /// <param name="intensity2">
    /// The intensity2.
    /// </param>
    /// <param name="intensity3">
    /// The intensity3.
    /// </param>
    private static void FindTopThreePoints(PeakGroup group, double[] mz, double[] intensity, out double mz1, out double mz2, out double mz3, out double intensity1, out double intensity2, out double intensity3)
    {
      mz1 = 0;
      mz2 = 0;
      mz3 = 0;
      intensity1 = 0;
      intensity2 = 0;
      intensity3 = 0;
      var found = false;

      int i = group.StartIndex;

      // Looks for the first strict local maximum; a two-point plateau is resolved by taking the
      // triple leaning toward the higher outer neighbour.
      while (i <= group.EndIndex - 2)
      {
        if (intensity[i] >= intensity[i + 1])
        {
          i++;
          continue;
        }

        if (intensity[i + 1] > intensity[i + 2])
        {
          mz1 = mz[i];
          mz2 = mz[i + 1];
          mz3 = mz[i + 2];
          intensity1 = intensity[i];
          intensity2 = intensity[i + 1];
          intensity3 = intensity[i + 2];
          found = true;
          break;
        }


        if (intensity[i + 1] == intensity[i + 2] && i <= group.EndIndex - 3)
        {
          if (intensity[i] < intensity[i + 3])
          {
            mz1 = mz[i + 1];
            mz2 = mz[i + 2];
            mz3 = mz[i + 3];
            intensity1 = intensity[i + 1];
            intensity2 = intensity[i + 2];
            intensity3 = intensity[i + 3];
            found = true;
            break;
          }
          else
          {
            mz1 = mz[i];
            mz2 = mz[i + 1];
            mz3 = mz[i + 2];
            intensity1 = intensity[i];
            intensity2 = intensity[i + 1];
            intensity3 = intensity[i + 2];
            found = true;
            break;
          }
        }
        i++;
      }

      // No interior maximum, so the data only rises or only falls; the higher end is the apex and
      // a zero-intensity point is placed one spacing outside it.
      if (!found)
      {
        if (intensity[group.StartIndex] > intensity[group.EndIndex])
        {
          mz2 = mz[group.StartIndex];
          mz3 = mz[group.StartIndex + 1];
          // At the start of the array the missing left m/z is mirrored: mz2 - (mz3 - mz2).
          if (group.StartIndex - 1 < 0) mz1 = mz2 - mz3 + mz2; else mz1 = mz[group.StartIndex - 1];
          intensity1 = 0;
          intensity2 = intensity[group.StartIndex];
          intensity3 = intensity[group.StartIndex + 1];
        }
        else
        {
          mz1 = mz[group.EndIndex - 1];
          mz2 = mz[group.EndIndex];
          // At the end of the array the missing right m/z is mirrored the same way.
          if (group.EndIndex + 1 >= mz.Length) mz3 = mz2 + mz2 - mz1; else mz3 = mz[group.EndIndex + 1];
          intensity1 = intensity[group.EndIndex - 1];
          intensity2 = intensity[group.EndIndex];
          intensity3 = 0;
        }
      }
    }

    /// <summary>
    /// Inclusive start and end indexes into the source arrays; StartIndex is never greater than
    /// EndIndex.
    /// </summary>
    protected struct PeakGroup
    {
      public readonly int StartIndex;
      public readonly int EndIndex;

      public PeakGroup(int startIndex, int endIndex)
      {
        this.StartIndex = startIndex;
        this.EndIndex = endIndex;
      }
    }
  }
}
