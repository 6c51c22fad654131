using BrimerelFisher.CommonCore.Basics.Properties;

namespace BrimerelFisher.CommonCore.Basics
{
	using System;
	using System.Runtime.CompilerServices;

	/// <summary>
	/// Class providing tools for scientific calculations on mass spectra
	/// </summary>
	public sealed class Science
	{
		#region Statistic methods

		/// <summary>
		/// The x - x1 term assumes y1 and y2 are one sample apart. This holds because x1 is always
		/// the truncated sample index of x.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static double InterpolatePatterson(double x, double x1, double y1, double y2)
		{
			return ((x - x1) * (y2 - y1)) + y1;
		}

		/// <summary>
		/// Calculates Patterson charge of a spectrum.
		/// </summary>
		/// <param name="inputData">A spectrum profile</param>
		/// <param name="inputNumber">Number of data points in the spectrum.</param>
		/// <param name="maximumCharge">The maximum charge to search for.</param>
		/// <param name="outputData">Output array containing peak values for all searched charges.</param>
		/// <param name="outputNumber">Number of output values.</param>
		/// <param name="amuPerSample">The resolution of the profile in amu per unit. Typical would be 0.1.</param>
		public static double PattersonCharge(double[] inputData, int inputNumber, int maximumCharge, ref double[] outputData, ref int outputNumber, double amuPerSample)
		{
			var second = 0.0;
			return PattersonCharge(inputData, inputNumber, maximumCharge, 6, ref outputData, ref outputNumber, amuPerSample, ref second);
		}

		/// <summary>
		/// This method calculates Patterson charge for a given spectrum.
		/// </summary>
		/// <param name="inputData">A spectrum profile</param>
		/// <param name="inputNumber">Number of data points in the input spectrum.</param>
		/// <param name="maximumCharge">The maximum charge to search for.</param>
		/// <param name="chargeDensity">The spacing between the charges.</param>
		/// <param name="outputData">Output array containing peak values for all searched charges.</param>
		/// <param name="outputNumber">Number of output values.</param>
		/// <param name="amuPerSample">The resolution of the profile in amu per unit. Typical would be 0.1.</param>
		/// <param name="secondCharge">The second charge state.</param>
		/// <returns>The determined Patterson charge</returns>
		/// <remarks>
		/// <see href="http://www.pnas.orgcgidoi10.1073pnas.0437937100">An Intelligent Algorithm for the Detection of Charge States of High-Resolution Signals</see>
		/// </remarks>
		public static double PattersonCharge(double[] inputData, int inputNumber, int maximumCharge, int chargeDensity, ref double[] outputData, ref int outputNumber, double amuPerSample, ref double secondCharge)
		{
			// Each output slot i stands for the charge (i + 1) / chargeDensity. The score sums
			// products of the intensity at j and the intensity one isotope spacing later, divided
			// by the intensity half a spacing later. A real charge gives high values at both
			// full-spacing ends and a low value in the middle.
			float amu;                              // value of array at certain index
			float alpha;                            // shifted input data
			float threshold;                        // threshold for commonAmu
			float commonAmu;                        // interpolated value at the half step
			float amuPerCharge = (float)amuPerSample;
			var minAmu = 1.0;
			// Example: amuPerSample 0.1 gives amu0 = 5, which is then capped at maximumCharge.
			// With chargeDensity 6 this makes 30 slots, at charges 1/6, 2/6, … 5.
			var amu0 = 1f / (2 * amuPerCharge);     // number of data points per MZ
			if (amu0 > maximumCharge)
			{
				amu0 = maximumCharge;
			}

			// A result of zero or less happens when amu0 is below 1 or chargeDensity is not
			// positive. The method then returns charge 0 and leaves outputData unchanged.
			outputNumber = (int)amu0 * chargeDensity;
			if (outputNumber <= 0)
				return 0;

			outputData = new double[outputNumber];

			for (var i = 0; i < outputNumber; i++)
			{
				double charge = (float)(i + 1) / (float)chargeDensity;
				// index is the number of samples in one isotope spacing at this charge. Example:
				// charge 2 at 0.1 amu per sample gives 1 / 0.2 = 5 samples. index0 is half that
				// spacing.
				var index = 1 / (charge * amuPerCharge);
				var index0 = index / 2;
				outputData[i] = 0;
				// Charges below 1 keep a score of zero, so they can never win unless every score
				// is zero.
				if (charge < minAmu)
					continue;

				// The limit keeps j + index + 1 inside the array, so reading stepi + 1 stays in
				// bounds. If count is 0 or negative, the loop is skipped and the score stays zero.
				var count = inputNumber - (int)index - 1;

				for (var j = 0; j < count; j++)
				{
					amu = (float)inputData[j];
					if (amu <= 0)
						continue;

					var stepj = j + index;
					var stepi = (int)stepj;
					if (inputData[stepi] == 0 && inputData[stepi + 1] == 0)
						continue;

					alpha = (float)InterpolatePatterson(stepj, stepi, inputData[stepi], inputData[stepi + 1]);

					if (alpha <= 0)
						continue;

					stepj = j + index0;
					stepi = (int)stepj;
					if (inputData[stepi] == 0 && inputData[stepi + 1] == 0)
					{
						// When the midpoint is zero, the divisor becomes 2% of the larger end
						// intensity. This rewards a clean gap without dividing by zero.
						if (amu > alpha)
						{
							outputData[i] += amu * alpha / (amu * 0.02f);
						}
						else
						{
							outputData[i] += amu * alpha / (alpha * 0.02f);
						}

						continue;
					}

					// NOTE these two lines (and the if statement below) produce an effective "max" call
					if (amu > alpha)
						threshold = amu * 0.02f;
					else
						threshold = alpha * 0.02f;

					commonAmu = (float)InterpolatePatterson(stepj, stepi, inputData[stepi], inputData[stepi + 1]);
					// The divisor has a floor of 2% of the larger end intensity. This stops a
					// near-empty midpoint from producing a huge term.
					if (threshold > commonAmu)
						commonAmu = threshold;
					if (commonAmu <= 0.0)
						continue;
					outputData[i] += amu * alpha / commonAmu;
				}
				// Dividing by the number of positions tried keeps scores for different charges
				// comparable.
				if (count > 0)
					outputData[i] /= count;
			}

			var maxindex = 0;
			Calculator.Maximum(outputData, outputNumber, ref maxindex);
			var outputCharge = (float)(maxindex + 1) / (float)chargeDensity;

			// On entry, secondCharge acts as a request flag: zero skips the search for a second
			// charge. The short overload always passes zero.
			if (secondCharge == 0)
				return outputCharge;

			secondCharge = 0;
			var secondValue = 0.0;
			var secondIndex = -1;
			var localMaxIndex = -1;
			var wasChange = false;
			var localMax = outputData[maxindex];
			if (maxindex > 0)
			{
				// The scan walks away from the main peak. While it is still descending, localMax
				// follows any value more than 10% below it. After that, the first value that rises
				// above localMax marks a separate local peak, and the highest such value is kept.
				for (var i = maxindex - 1; i >= 0; i--)
				{
					if (wasChange == false && outputData[i] < localMax - (0.1 * localMax))
						localMax = outputData[i];
					if (outputData[i] > localMax)
					{
						wasChange = true;
						localMax = outputData[i];
						localMaxIndex = i;
					}
				}

				secondValue = localMax;
				secondIndex = localMaxIndex;
			}

			wasChange = false;
			localMaxIndex = -1;
			localMax = outputData[maxindex];
			// The same scan runs upward. The higher of the two side peaks becomes the candidate.
			if (maxindex + 1 < outputNumber)
			{
				for (var i = maxindex + 1; i < outputNumber; i++)
				{
					if (wasChange == false && outputData[i] < localMax - (0.1 * localMax))
						localMax = outputData[i];
					if (outputData[i] > localMax)
					{
						wasChange = true;
						localMax = outputData[i];
						localMaxIndex = i;
					}
				}
				if (localMaxIndex >= 0 && localMax > secondValue)
				{
					secondValue = localMax;
					secondIndex = localMaxIndex;
				}
			}

			// A second charge is reported only if its score is above 60% of the main peak.
			// Otherwise secondCharge stays 0.
			if (secondIndex >= 0 && secondValue / outputData[maxindex] > 0.6)
				secondCharge = (float)(secondIndex + 1) / (float)chargeDensity;

			return outputCharge;
		}

		/// <summary>
		/// Calculates normalization factor as described in J. Ind. Soc. Mass Spectrom. 27:335-338, 1999 and
		/// fit factor for spectrum.
		/// </summary>
		/// <param name="traditional">True for tradition style calls (B)</param>
		/// <param name="measuredIntensities">Experimental spectrum</param>
		/// <param name="theoreticalIntensities">Theoretical spectrum</param>
		/// <param name="errorPercent">Allowed error percent</param>
		/// <param name="fitFactor">Calculated fit factor</param>
		/// <param name="normFactor">Calculated normalization factor</param>
		public static void GetNormalizationAndFitFactors(bool traditional, double[] measuredIntensities,
			double[] theoreticalIntensities, double errorPercent, out double fitFactor, out double normFactor)
		{
			double ratioSum = 0;
			double diffSum = 0;
			double diffSumSqr = 0;
			double defaultIntensitySum = 0;
			double normMeasSum = 0;
			double normTheorSum = 0;
			double defaultIntensitySumSqr = 0;
			double nomInstMeasSumSqr = 0;
			double normSum = 0;

			if (measuredIntensities == null || theoreticalIntensities == null)
				throw new ArgumentNullException("measuredIntensities or theoreticalIntensities", "The input array must not be null");
			if (measuredIntensities.Length == 0 || theoreticalIntensities.Length == 0)
				throw new ArgumentOutOfRangeException("measuredIntensities or theoreticalIntensities",
					"The input arrays must not be of zero length");
			if (measuredIntensities.Length != theoreticalIntensities.Length)
				throw new ArgumentOutOfRangeException("measuredIntensities and theoreticalIntensities",
					"The input arrays measuredIntensities and theoreticalIntensities must be of same length");
			// The tolerance band is never narrower than ±10% of the average ratio.
			if (errorPercent < 10.0)
				errorPercent = 10.0;
			int length = measuredIntensities.Length;
			double[] ratio = new double[length];
			double[] ratioForSort = new double[length];
			int ratioNum = 0;
			for (var i = 0; i < length; i++)
			{
				if (measuredIntensities[i] > 0.0 && theoreticalIntensities[i] > 0.0)
				{
					ratioNum++;
					// Points where either intensity is zero or negative keep ratio 0. The later
					// loops skip them through that zero or the positive-intensity test.
					ratioForSort[i] = ratio[i] = measuredIntensities[i] / theoreticalIntensities[i];
					ratioSum += ratio[i];
				}
				defaultIntensitySum += theoreticalIntensities[i] * theoreticalIntensities[i];
				nomInstMeasSumSqr += measuredIntensities[i] * theoreticalIntensities[i];
			}
			if (ratioNum == 0)
			{
				fitFactor = 0;
				normFactor = 0;
				return;
			}
			var averageRatio = ratioSum / ratioNum;
			// The deviation comes from the first pass only. The two trimming passes below reuse it
			// with a recomputed average.
			var standardDeviation = CalcualteStdDev(length, ratioNum, ratio, averageRatio);
			var standardDeviationPlusAverageRatio = averageRatio + standardDeviation;
			ratioNum = 0;
			ratioSum = 0;
			// First trim: ratios above average + deviation are dropped. Only high ratios (spikes)
			// are removed; low ratios are kept.
			for (var i = 0; i < length; i++)
			{
				if (measuredIntensities[i] > 0.0 && theoreticalIntensities[i] > 0.0)
				{
					if (ratio[i] <= standardDeviationPlusAverageRatio)
					{
						ratioNum++;
						ratioSum += ratio[i];
					}
					else
					{
						ratioForSort[i] = 0;
					}
				}
			}
			averageRatio = ratioSum / ratioNum;
			standardDeviationPlusAverageRatio = averageRatio + standardDeviation;
			ratioNum = 0;
			ratioSum = 0;
			for (var i = 0; i < length; i++)
			{
				if (measuredIntensities[i] > 0.0 && theoreticalIntensities[i] > 0.0)
				{
					if (ratio[i] <= standardDeviationPlusAverageRatio)
					{
						ratioNum++;
						ratioSum += ratio[i];
					}
					else
					{
						ratioForSort[i] = 0;
					}
				}
			}
			averageRatio = ratioSum / ratioNum;
			if (ratioNum == 0)
			{
				throw new ArgumentOutOfRangeException("measuredIntensities and theoreticalIntensities", "There were no ratio values within average +- STDDEV");
			}
			Array.Sort(ratioForSort);
			// The lower bound is clamped at 0 so the band never admits negative ratios.
			var ratioLower = Math.Max(0.0, averageRatio - (errorPercent / 100 * averageRatio));
			var ratioUpper = averageRatio + (errorPercent / 100 * averageRatio);
			for (var i = 0; i < length; i++)
			{
				if (theoreticalIntensities[i] > 0.0)
				{
					if (ratio[i] >= ratioLower && ratio[i] <= ratioUpper)
					{
						normMeasSum += measuredIntensities[i];
						normTheorSum += theoreticalIntensities[i];
					}
				}
			}
			// normFactorCalc is the ratio of summed measured to summed theoretical intensity
			// inside the band. normFactorBad is the least-squares factor Σm·t / Σt² over all
			// points.
			var normFactorCalc = normMeasSum / normTheorSum;
			var normFactorBad = nomInstMeasSumSqr / defaultIntensitySum;
			for (var i = 0; i < length; i++)
			{
				if (ratio[i] > 0.0 && ratio[i] <= ratioUpper)
				{
					diffSumSqr += ((theoreticalIntensities[i] * normFactorCalc) - measuredIntensities[i]) *
									((theoreticalIntensities[i] * normFactorCalc) - measuredIntensities[i]);
					normSum += theoreticalIntensities[i] * normFactorCalc;
				}
				diffSum += ((theoreticalIntensities[i] * normFactorBad) - measuredIntensities[i]) *
							((theoreticalIntensities[i] * normFactorBad) - measuredIntensities[i]);
				defaultIntensitySumSqr += theoreticalIntensities[i] * normFactorBad;
			}
			// Fit is 100 minus the root of the summed squared residuals as a percentage of the
			// summed predicted intensity, clamped at 0. Example: residual root 5 over predicted
			// sum 100 gives 95.
			var fitFactorCalc = Math.Max(0.0, 100.0 - ((Math.Sqrt(diffSumSqr) * 100.0) / normSum));
			var fitFactorBad = Math.Max(0.0, 100.0 - ((Math.Sqrt(diffSum) * 100.0) / defaultIntensitySumSqr));
			if (traditional)
			{
				normFactor = normFactorBad;
				fitFactor = fitFactorBad;
				return;
			}
			normFactor = normFactorCalc;
			fitFactor = fitFactorCalc;
		}

		private static double CalcualteStdDev(int iLenArr, int iRealLen, double[] ratio, double averageRatio)
		{
			var i = 0;
			double dev = 0;
			double maxRatio = 0;
			for (; i < iLenArr; i++)
			{
				// maxRatio stays 0, so only positive ratios contribute. The divisor is their
				// count, iRealLen.
				if (ratio[i] > maxRatio)
					dev += (averageRatio - ratio[i]) * (averageRatio - ratio[i]);
			}
			return Math.Sqrt(dev / iRealLen);
		}

		/// <summary>
		/// Interpolates two spectra.
		/// </summary>
		/// <param name="massMeasured">Measured masses</param>
		/// <param name="intensityMeasured">Measured intensities</param>
		/// <param name="massTheory">Theoretical masses</param>
		/// <param name="intensityTheory">Theoretical intensities</param>
		/// <param name="intensityInterpolated">Interpolated theoretical intensities</param>
		/// <param name="intensityCommon">Common intensities</param>
		public static void InterpolateSpectrum(double[] massMeasured, double[] intensityMeasured, double[] massTheory,
			double[] intensityTheory, ref double[] intensityInterpolated, ref double[] intensityCommon)
		{
			double measInt;
			double intDiff;
			double massDiff;
			double theoryInt;
			double intLeft;
			double intRight;
			double massLeft;
			double massRight;
			double massTh;
			var arrayMeasIndex = 0;
			var arrayTheoryIndex = 0;

			if (massMeasured == null)
				throw new ArgumentNullException(nameof(massMeasured), Resources.ArgumentMustNotBeNull);
			if (intensityMeasured == null)
				throw new ArgumentNullException(nameof(intensityMeasured), Resources.ArgumentMustNotBeNull);
			if (massTheory == null)
				throw new ArgumentNullException(nameof(massTheory), Resources.ArgumentMustNotBeNull);
			if (intensityTheory == null)
				throw new ArgumentNullException(nameof(intensityTheory), Resources.ArgumentMustNotBeNull);
			if (intensityInterpolated == null)
				throw new ArgumentNullException(nameof(intensityInterpolated), Resources.ArgumentMustNotBeNull);
			if (intensityCommon == null)
				throw new ArgumentNullException(nameof(intensityCommon), Resources.ArgumentMustNotBeNull);

			// At least two measured points are needed, because the right point is read before the
			// loop. Both mass lists are walked forward only, so they must be ascending.
			var measLength = massMeasured.Length;
			var theoryLength = massTheory.Length;

			/* left point */
			massLeft = massMeasured[arrayMeasIndex];
			intLeft = intensityMeasured[arrayMeasIndex++];

			/* right point */
			massRight = massMeasured[arrayMeasIndex];
			intRight = intensityMeasured[arrayMeasIndex];

			/* theory list */
			massTh = massTheory[arrayTheoryIndex];
			theoryInt = intensityTheory[arrayTheoryIndex];

			while (arrayMeasIndex < measLength && arrayTheoryIndex < theoryLength)
			{
				// Theoretical masses below the current measured interval are skipped. Their common
				// intensity is set to 0.
				if (massTh < massLeft)
				{
					arrayTheoryIndex++;
					if (arrayTheoryIndex >= theoryLength)
						break;

					intensityCommon[arrayTheoryIndex] = 0;
					massTh = massTheory[arrayTheoryIndex];
					theoryInt = intensityTheory[arrayTheoryIndex];
					continue;
				}
				if (massTh > massRight)
				{
					if (arrayMeasIndex >= measLength)
						break;

					/* left point */
					massLeft = massMeasured[arrayMeasIndex];
					intLeft = intensityMeasured[arrayMeasIndex++];

					if (arrayMeasIndex >= measLength)
						break;

					/*right point */
					massRight = massMeasured[arrayMeasIndex];
					intRight = intensityMeasured[arrayMeasIndex];
				}

				if (massLeft <= massTh && massTh <= massRight)
				{
					intDiff = intLeft - intRight;
					massDiff = massLeft - massRight;
					// This is the straight line through (massLeft, intLeft) and (massRight,
					// intRight) evaluated at massTh. Negative results are clamped to 0.
					measInt = ((massTh * intDiff) / massDiff) + intLeft - (intDiff / massDiff * massLeft);
					if (measInt < 0)
					{
						measInt = 0;
					}
					intensityInterpolated[arrayTheoryIndex] = measInt;
					// The common intensity is the overlap of the theoretical and measured values:
					// the smaller of the two, never below 0.
					intensityCommon[arrayTheoryIndex] = Math.Max(Math.Min(theoryInt, measInt), 0);
					arrayTheoryIndex++;
					if (arrayTheoryIndex >= theoryLength)
					{
						break;
					}
					massTh = massTheory[arrayTheoryIndex];
					theoryInt = intensityTheory[arrayTheoryIndex];
				}
			}
		}

		/// <summary>
		/// This function returns the normalization factor for the given field.
		/// For full details on the normalization and fit factors used please read "An Explanation of Theoretical Isotope Distributions
		/// Use and Presentation" (doc # XM60051). This function will properly normalized to the expected intensity.
		/// </summary>
		/// <param name="mode">The field and arguments to control the normalization</param>
		/// <param name="measuredIntensity">The measured intensity masses</param>
		/// <param name="theoreticalIntensity">The theoretical intensity masses</param>
		/// <param name="standardDeviationFactor">The consistency factor which is used when omitting outliers.</param>
		/// <param name="weightFactor">The void area factor</param>
		/// <returns>The normalization factor</returns>
		public static double GetNormalizationFactor(NormAndFitModes mode, double[] measuredIntensity, double[] theoreticalIntensity, double standardDeviationFactor, double weightFactor)
		{
			double normFactor;
			double sum = 0;
			double tempSum = 0;
			var countLoop = 0;
			double biggestTheoInt = 0;

			// Each flag test is true when every bit of that flag is set in mode, the same as (mode
			// & flag) == flag.
			var normAbdunWeight = ((uint)mode) == (((uint)mode) | ((uint)NormAndFitModes.NormalizationModeAbundanceWeighted));
			var normOmitOutliers = ((uint)mode) == (((uint)mode) | ((uint)NormAndFitModes.NormalizationModeRemoveOutliers));
			var normDef = ((uint)mode) == (((uint)mode) | ((uint)NormAndFitModes.NormalizationModeDropTolerant));
			var normWeighted = ((uint)mode) == (((uint)mode) | ((uint)NormAndFitModes.NormalizationModeSpikeTolerant));
			var normBase = ((uint)mode) == (((uint)mode) | ((uint)NormAndFitModes.NormalizationModeBasePeak));
			var normLinear = ((uint)mode) == (((uint)mode) | ((uint)NormAndFitModes.NormalizationModeLinear));

			// Drop and spike tolerance both reweight points relative to normFactor, so they cannot
			// be combined.
			if (normDef & normWeighted)
				throw new ArgumentException(Resources.ExceptionMessageDropAndSpike, nameof(mode));
			if (measuredIntensity == null || theoreticalIntensity == null)
				throw new ArgumentException(Resources.ExceptionMessageNullData, nameof(mode));
			var i = measuredIntensity.Length;
			var res = new double[i];
			// Both arrays are assumed to have the same length. The loop reads theoreticalIntensity
			// by the measured length.
			for (var j = 0; j < i; j++)
			{
				res[j] = measuredIntensity[j] / theoreticalIntensity[j];
				if (theoreticalIntensity[j] > biggestTheoInt)
					biggestTheoInt = theoreticalIntensity[j];
			}
			for (var j = 0; j < i; j++)
			{
				if (normAbdunWeight)
				{
					sum += res[j] * theoreticalIntensity[j];
					tempSum += theoreticalIntensity[j];
				}
				else
				{
					sum += res[j];
					tempSum++;
				}
			}
			normFactor = sum / tempSum;
			if (normOmitOutliers)
			{
				double sumOfSquares = 0;
				double avgDeviation = 0;
				for (var j = 0; j < i; j++)
				{
					sumOfSquares += res[j] * res[j];
					avgDeviation += res[j];
				}

				// The population standard deviation of the ratios is computed as sqrt((Σr² −
				// (Σr)²/n) / n).
				var deviation = Math.Sqrt((sumOfSquares - ((avgDeviation * avgDeviation) / i)) / i);
				var lowerBoundIntensity = normFactor - (standardDeviationFactor * deviation);
				var upperBoundIntensity = normFactor + (standardDeviationFactor * deviation);
				for (var j = 0; j < i; j++)
				{
					if (res[j] < lowerBoundIntensity || res[j] > upperBoundIntensity)
					{
						if (normAbdunWeight)
						{
							sum -= res[j] * theoreticalIntensity[j];
							tempSum -= theoreticalIntensity[j];
						}
						else
						{
							sum -= res[j];
							tempSum--;
						}
						// Marking a ratio as -1 excludes that point from the weighted sums below.
						res[j] = -1;
					}
				}
				normFactor = sum / tempSum;
			}
			if (normBase)
			{
				var iBase = 0.0;
				for (var j = 0; j < i; j++)
				{
					if (theoreticalIntensity[j] > 0 && theoreticalIntensity[j] > iBase)
					{
						iBase = theoreticalIntensity[j];
						countLoop = j;
					}
				}
				// Base-peak mode uses only the ratio at the largest theoretical intensity, so
				// outlier removal has no effect on its result.
				normFactor = measuredIntensity[countLoop] / theoreticalIntensity[countLoop];
			}
			else
			{
				var weightInt = 1.0;
				double theoSum = 0;
				double measSum = 0;
				double crossSum = 0;
				double theoSquareSum = 0;
				for (var j = 0; j < i; j++)
				{
					if (res[j] < 0)
						continue;

					var starDef = normDef && (res[j] < normFactor);
					var starStar = normWeighted && (res[j] > normFactor);
					var normDefStar = starDef ? weightFactor : 1.0;
					var normWeightedStar = starStar ? weightFactor : 1.0;
					if (normAbdunWeight)
					{
						weightInt = theoreticalIntensity[j] / biggestTheoInt;
					}
					var weight = normDefStar * normWeightedStar * weightInt;
					theoSum += theoreticalIntensity[j] * weight;
					measSum += measuredIntensity[j] * weight;
					crossSum += measuredIntensity[j] * theoreticalIntensity[j] * weight;
					theoSquareSum += theoreticalIntensity[j] * theoreticalIntensity[j] * weight;
				}
				// Linear mode gives Σw·m / Σw·t. Otherwise the result is the weighted
				// least-squares scale Σw·m·t / Σw·t². Example: t = [1, 2], m = [2, 4] gives 10 / 5
				// = 2 either way.
				if (normLinear)
					normFactor = measSum / theoSum;
				else
					normFactor = crossSum / theoSquareSum;
			}
			return normFactor;
		}

		/// <summary>
		/// The fit factor describes how well the theoretical spectrum fits the measured spectrum (0 - no fit, 100 - perfect).
		/// This method is used to quantify how well the isotopic abundance distribution agree with the observed data. 
		/// </summary>
		/// <param name="mode">Field and argument for calculation</param>
		/// <param name="measuredIntensity">Measured mass intensities</param>
		/// <param name="theoreticalIntensity">Theoretical mass intensities</param>
		/// <param name="standardDeviationFactor">The "aggressiveness" factor for outliers, 1 is the default</param>
		/// <param name="weightFactor">Void fit factor</param>
		/// <returns>The fit factor</returns>
		public static double GetFitFactor(NormAndFitModes mode, double[] measuredIntensity, double[] theoreticalIntensity, double standardDeviationFactor, double weightFactor)
		{
			bool fitOmitOutliers = ((uint)mode) == (((uint)mode) | ((uint)NormAndFitModes.FitModeRemoveOutliers));
			bool fitAbdunWeighted = ((uint)mode) == (((uint)mode) | ((uint)NormAndFitModes.FitModeAbundanceWeighted));
			bool fitDefTolerante = ((uint)mode) == (((uint)mode) | ((uint)NormAndFitModes.FitModeDropTolerant));
			bool fitWeightedTolerant = ((uint)mode) == (((uint)mode) | ((uint)NormAndFitModes.FitModeSpikeTolerant));
			bool fitQuad = ((uint)mode) == (((uint)mode) | ((uint)NormAndFitModes.FitModeQuadratic));
			if (fitDefTolerante & fitWeightedTolerant)
				throw new ArgumentException(Resources.ExceptionMessageDropAndSpike, nameof(mode));
			if (measuredIntensity == null || theoreticalIntensity == null)
				throw new ArgumentException(Resources.ExceptionMessageNullData, nameof(mode));
			var length = measuredIntensity.Length;
			var res = new double[length];
			double biggestTheoInt = 0,
				sum = 0,
				tempSum = 0;

			for (var i = 0; i < length; i++)
			{
				res[i] = measuredIntensity[i] / theoreticalIntensity[i];
				if (theoreticalIntensity[i] > biggestTheoInt)
				{
					biggestTheoInt = theoreticalIntensity[i];
				}
			}
			if (fitAbdunWeighted)
			{
				// Abundance weighting scales the ratios before the outlier test. Points are
				// therefore judged on weighted ratios.
				for (var i = 0; i < length; i++)
					res[i] *= theoreticalIntensity[i] / biggestTheoInt;
			}
			var ff0 = 0.0;
			if (fitOmitOutliers)
			{
				double sumOfSquares = 0;
				double sumOfRatios = 0;
				for (var i = 0; i < length; i++)
				{
					sumOfSquares += res[i] * res[i];
					sumOfRatios += res[i];
				}
				var standardDeviation = Math.Sqrt((sumOfSquares - ((sumOfRatios * sumOfRatios) / length)) / length);
				var avgDeviation = sumOfRatios / length;
				var lowerBoundIntensity = avgDeviation - (standardDeviationFactor * standardDeviation);
				var upperBoundIntensity = avgDeviation + (standardDeviationFactor * standardDeviation);
				for (var i = 0; i < length; i++)
				{
					if (res[i] >= lowerBoundIntensity && res[i] <= upperBoundIntensity)
						continue;

					// Negating marks an outlier without losing its magnitude; a zero ratio is marked
					// as -1. The loop below skips negative values.
					res[i] = res[i] == 0 ? -1 : -res[i];
				}
			}
			for (var i = 0; i < length; i++)
			{
				if (res[i] < 0)
					continue;

				// Points where measured is below theoretical (drops) or above it (spikes) get
				// weightFactor instead of 1.
				var fitDefStar = fitDefTolerante && (measuredIntensity[i] < theoreticalIntensity[i]);
				var fitStarStar = fitWeightedTolerant && (measuredIntensity[i] > theoreticalIntensity[i]);
				var normDefStar = fitDefStar ? weightFactor : 1.0;
				var normWeightedStar = fitStarStar ? weightFactor : 1.0;
				double weightInt = fitAbdunWeighted ? (theoreticalIntensity[i] / biggestTheoInt) : 1.0;
				var weightedSum = normDefStar * normWeightedStar * weightInt;
				var diffIntensity = Math.Abs(measuredIntensity[i] - theoreticalIntensity[i]);
				var weightedDiff = weightedSum * diffIntensity;
				tempSum += weightedDiff;
				sum += weightedDiff * weightedDiff;
				ff0 += weightedSum * theoreticalIntensity[i];
			}
			// Fit is (1 − Σw·|m − t| / Σw·t) × 100, clamped at 0. Quadratic mode uses squared
			// weighted differences over the same denominator. Example: t = [10, 10], m = [9, 11]
			// gives (1 − 2/20) × 100 = 90.
			return Math.Max(0.0, (1 - (fitQuad ? sum : tempSum) / ff0) * 100);
		}
		#endregion

		/// <summary>
		/// This enumeration describes the different types of methods for calculating normalization factor and fit factor
		/// </summary>
		[Flags]
		public enum NormAndFitModes
		{
			/// <summary>
			/// Normalize to the largest theoretical intensity (the base peak) 
			/// </summary>
			NormalizationModeBasePeak = 1,

			/// <summary>
			/// Use all available points for normalization 
			/// </summary>
			NormalizationModeLinear = 2,

			/// <summary>
			/// Use a quadratic system for normalization
			/// </summary>
			NormalizationModeQuadratic = 4,

			/// <summary>
			/// Weight normalization by abundance 
			/// </summary>
			NormalizationModeAbundanceWeighted = 8,

			/// <summary>
			/// Remove outliers while normalizing
			/// </summary>
			NormalizationModeRemoveOutliers = 16,

			/// <summary>
			/// Ignore weighting of spikes while normalizing
			/// </summary>
			NormalizationModeSpikeTolerant = 32,

			/// <summary>
			/// Ignore weighting of dropped peaks while normalizing 
			/// </summary>
			NormalizationModeDropTolerant = 64,


			/// <summary>
			/// Weight fitting by abundance 
			/// </summary>
			FitModeAbundanceWeighted = 128,

			/// <summary>
			/// Ignore weighting of spikes while fitting 
			/// </summary>
			FitModeSpikeTolerant = 256,

			/// <summary>
			/// Ignore weighting of dropped peaks while fitting 
			/// </summary>
			FitModeDropTolerant = 512,

			/// <summary>
			/// Remove outliers while fitting
			/// </summary>
			FitModeRemoveOutliers = 1024,


			/// <summary>
			/// Use squared differences for fitting
			/// </summary>
			FitModeQuadratic = 2048,
		}
	}
}
