using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace BrimerelFisher.CommonCore.XtractResult
{
/// <summary>
///     A class containing the data associated with one mass spectrum,
///     held as parallel arrays of masses and intensities together with
///     per-peak complementary information (peak weight, remainder
///     intensity and noise ratio).
/// </summary>
[Serializable]
public class ResultSpectrum
{
    /// <summary>
    ///     Parallel array of scan masses
    /// </summary>
    private double[] m_masses;
    /// <summary>
    ///     Parallel array of scan intensities
    /// </summary>
    private double[] m_intensities;
    /// <summary>
    ///     Parallel array of peak weights
    /// </summary>
    private short[] m_peakWeight;
    /// <summary>
    ///     Parallel array of remainder (residual) intensities
    /// </summary>
    private short[] m_remainingIntensities;
    /// <summary>
    ///     Parallel array of peak noise ratios
    /// </summary>
    private short[] m_noiseRatio;

    /// <summary>
    ///     Set or get the masses as a byte array, for XML serialization.
    /// </summary>
    [XmlElement("Masses")]
    public byte[] MassAsBytes
    {
        get
        {
            byte[] bytes = null;
            if (m_masses != null)
            {
                // Raw in-memory bytes in the platform's byte order; the setter reverses this copy.
                var byteLength = sizeof(Double) * m_masses.Length;
                bytes = new byte[byteLength];
                Buffer.BlockCopy(m_masses, 0, bytes, 0, byteLength);
            }
            return bytes;
        }

        set
        {
            if (value != null)
            {
                using (var memstream = new System.IO.MemoryStream(value))
                {
                    byte[] bytes = memstream.ToArray();
                    // Rounds up so that a byte count that is not a multiple of 8 still gets a
                    // final, partly filled element. BlockCopy copies bytes.Length bytes, so every
                    // input byte lands in the array.
                    var length = bytes.Length / sizeof(Double);
                    if (length < bytes.Length / (double)sizeof(Double))
                    {
                        length++;
                    }

                    m_masses = new double[length];
                    Buffer.BlockCopy(bytes, 0, m_masses, 0, bytes.Length);
                }
            }
            else
            {
                m_masses = null;
            }
        }
    }

    /// <summary>
    ///     Set or get the intensities as a byte array, for XML serialization.
    /// </summary>
    [XmlElement("Intensities")]
    public byte[] IntensitiesAsBytes
    {
        get
        {
            byte[] bytes = null;
            if (m_intensities != null)
            {
                var byteLength = sizeof(Double) * m_intensities.Length;
                bytes = new byte[byteLength];
                Buffer.BlockCopy(m_intensities, 0, bytes, 0, byteLength);
            }
            return bytes;
        }

        set
        {
            if (value != null)
            {
                using (var memstream = new System.IO.MemoryStream(value))
                {
                    byte[] bytes = memstream.ToArray();
                    var length = bytes.Length / sizeof(Double);
                    if (length < bytes.Length / (double)sizeof(Double))
                    {
                        length++;
                    }

                    m_intensities = new double[length];
                    Buffer.BlockCopy(bytes, 0, m_intensities, 0, bytes.Length);
                }
            }
            else
            {
                m_intensities = null;
            }
        }
    }

    /// <summary>
    ///     Set or get the peak weights as a byte array, for XML serialization.
    /// </summary>
    [XmlElement("PeakWeight")]
    public byte[] PeakWeightAsBytes
    {
        get
        {
            byte[] bytes = null;
            if (m_peakWeight != null)
            {
                // Two bytes per short, so this is half the size per element of the double arrays.
                var byteLength = sizeof(short) * m_peakWeight.Length;
                bytes = new byte[byteLength];
                Buffer.BlockCopy(m_peakWeight, 0, bytes, 0, byteLength);
            }
            return bytes;
        }

        set
        {
            if (value != null)
            {
                using (var memstream = new System.IO.MemoryStream(value))
                {
                    byte[] bytes = memstream.ToArray();
                    // Same rounding up as the mass setter, but per 2-byte short, so an odd byte
                    // count adds one element.
                    var length = bytes.Length / sizeof(short);
                    if (length < bytes.Length / (double)sizeof(short))
                    {
                        length++;
                    }

                    m_peakWeight = new short[length];
                    Buffer.BlockCopy(bytes, 0, m_peakWeight, 0, bytes.Length);
                }
            }
            else
            {
                m_peakWeight = null;
            }
        }
    }

    /// <summary>
    ///     Set or get the remainder intensities as a byte array, for XML serialization.
    /// </summary>
    [XmlElement("Remainder")]
    public byte[] RemainderAsBytes
    {
        get
        {
            byte[] bytes = null;
            if (m_remainingIntensities != null)
            {
                var byteLength = sizeof(short) * m_remainingIntensities.Length;
                bytes = new byte[byteLength];
                Buffer.BlockCopy(m_remainingIntensities, 0, bytes, 0, byteLength);
            }
            return bytes;
        }

        set
        {
            if (value != null)
            {
                using (var memstream = new System.IO.MemoryStream(value))
                {
                    byte[] bytes = memstream.ToArray();
                    var length = bytes.Length / sizeof(short);
                    if (length < bytes.Length / (double)sizeof(short))
                    {
                        length++;
                    }

                    m_remainingIntensities = new short[length];
                    Buffer.BlockCopy(bytes, 0, m_remainingIntensities, 0, bytes.Length);
                }
            }
            else
            {
                m_remainingIntensities = null;
            }
        }
    }

    /// <summary>
    ///     Set or get the noise ratios as a byte array, for XML serialization.
    /// </summary>
    [XmlElement("NoiseRatio")]
    public byte[] NoiseRatioAsBytes
    {
        get
        {
            byte[] bytes = null;
            if (m_noiseRatio != null)
            {
                var byteLength = sizeof(short) * m_noiseRatio.Length;
                bytes = new byte[byteLength];
                Buffer.BlockCopy(m_noiseRatio, 0, bytes, 0, byteLength);
            }
            return bytes;
        }
        set
        {
            if (value != null)
            {
                using (var memstream = new System.IO.MemoryStream(value))
                {
                    byte[] bytes = memstream.ToArray();
                    var length = bytes.Length / sizeof(short);
                    if (length < bytes.Length / (double)sizeof(short))
                    {
                        length++;
                    }

                    m_noiseRatio = new short[length];
                    Buffer.BlockCopy(bytes, 0, m_noiseRatio, 0, bytes.Length);
                }
            }
            else
            {
                m_noiseRatio = null;
            }
        }
    }

    /// <summary>
    ///     Constructor for the ResultSpectrum
    /// </summary>
    public ResultSpectrum()
    {
        // Each array starts with one zero element rather than null, so the lookups that read
        // .Length or enumerate work on a fresh instance.
        m_masses = new double[1];
        m_intensities = new double[1];
        m_noiseRatio = new short[1];
        m_remainingIntensities = new short[1];
        m_peakWeight = new short[1];
    }

    /// <summary>
    ///     Clear method
    /// </summary>
    public void Clear()
    {
        // Afterwards masses are null, so GetMass, GetResolution, GetPeakIndex and
        // AddRemainderPeaks throw until masses are set again. The other arrays keep their
        // contents.
        m_masses = null;
        m_remainingIntensities = new short[1];
    }

    /// <summary>
    ///     Peak intensity with the highest value
    /// </summary>
    /// <param name="index">index of the peak</param>
    public double GetMaxIntensity(ref int index)
    {
        // Starts the maximum at 0, so when all intensities are zero or negative it returns 0 with
        // index 0.
        int i = 0, maxIndex = 0;
        double maxIntensity = 0;
        foreach (var intensity in m_intensities)
        {
            if (intensity > maxIntensity)
            {
                maxIntensity = intensity;
                maxIndex = i;
            }
            i++;
        }

        // On ties the first peak with the highest intensity wins, because the comparison is
        // strict.
        index = maxIndex;
        return maxIntensity;
    }

    /// <summary>
    ///     Get a specific Mass value at the specified index
    /// </summary>
    public double GetMass(int index)
    {
        return index >= 0 && index < m_masses.Length ? m_masses[index] : 0;
    }

    /// <summary>
    ///     Get a specific Intensity value at the specified index
    /// </summary>
    public double GetIntensity(int index)
    {
        return index >= 0 && index < m_intensities.Length ? m_intensities[index] : 0;
    }

    /// <summary>
    ///     Return the noise level for the peak at the index provided.
    ///     If there is no Noise info for the peak index provided this
    ///     function will return 0.
    /// </summary>
    public double GetNoise(int index)
    {
        // Noise is the intensity scaled by a percentage ratio; for example intensity 2000 with
        // ratio 5 gives 100. Returns 0 when the index falls outside either array, so the two
        // arrays may differ in length.
        return index >= 0
            && index < m_intensities.Length
            && index < m_noiseRatio.Length
            ? m_intensities[index] * (m_noiseRatio[index] / (double)100) : 0;
    }

    /// <summary>
    ///     Return the resolution for a certain peak in the spectrum using the formula:
    ///     resolution at 400 times 400 divided by the peak mass,
    ///     divided by the peak weight as a fraction when that weight is above 100 percent
    /// </summary>
    public double GetResolution(int index, double resolutionAt400)
    {
        if (index >= 0 && index < m_masses.Length)
        {
            return index < m_peakWeight.Length && m_peakWeight[index] > 100
                ? resolutionAt400 * 400 / m_masses[index]
                    / (m_peakWeight[index] / (double)100)
                : resolutionAt400 * 400 / m_masses[index];
        }
        return 0;
    }

    /// <summary>
    ///     Perform a lookup of the peak that is the closest to the mass provided.
    /// </summary>
    /// <param name="mass">mass of the peak</param>
    /// <param name="takeNearest">
    ///     take the nearest peak, even if out of delta
    ///     otherwise take the in delta one
    /// </param>
    /// <param name="getLast">Get the last peak in delta</param>
    /// <param name="delta">delta in which the peak MUST be in</param>
    public int GetPeakIndex(double mass, bool takeNearest, bool getLast, double delta)
    {
        int i = 0, resultIndex = -1;
        var resultMass = 0.0;

        foreach (var m in m_masses)
        {
            // Tracks the last mass below the target that lies within delta. Masses are taken to be
            // ascending, so the last such hit is the closest one from below.
            if (delta > 0 && mass - m > 0 && mass - m <= delta)
            {
                // save index of last mass below the provided one
                resultIndex = i;
                resultMass = m;
            }
            if (m > mass)
            {
                if (takeNearest)
                {
                    if (i > 0 && delta <= 0)
                    {
                        resultMass = m_masses[i - 1];
                    }

                    // points to the closest peak to what was provided
                    if (i > 0 && Math.Abs(m - mass) > Math.Abs(mass - resultMass))
                    {
                        resultIndex = i - 1;
                    }
                    else
                    {
                        resultIndex = i;
                        resultMass = m;
                    }

                    // If the chosen peak lies outside delta, it is kept only when getLast is set;
                    // otherwise the method reports no match with -1.
                    if (delta > 0 && (Math.Abs(mass - resultMass) > delta))
                    {
                        if (!getLast)
                        {
                            resultIndex = -1;
                        }
                    }
                    break;
                }
                {
                    if (delta > 0)
                    {
                        // make sure we have the right peak (within delta)
                        if (Math.Abs(mass - m) <= delta)
                        {
                            // points to the closest peak to what was provided
                            return i;
                        }
                        if (i > 0 && Math.Abs(mass - resultMass) <= delta)
                        {
                            // points to the lower closest peak to what was provided
                            return i - 1;
                        }
                        if (getLast)
                        {
                            // last peak inside delta window
                            resultIndex = i;
                        }
                    }
                    else
                    {
                        // points to the closest peak to what was provided
                        return i;
                    }
                    break;
                }
            }
            ++i;
        }

        // With getLast and no hit, falls back to the last peak, including when every mass lies
        // below the target. An empty mass array returns -1 either way.
        if (resultIndex < 0)
        {
            if (getLast)
            {
                resultIndex = m_masses.Length - 1;
            }
        }

        return resultIndex;
    }

    /// <summary>
    ///     Get the mass array from the object
    /// </summary>
    public double[] MassArray()
    {
        // Returns the internal array itself, so changes made by the caller affect this spectrum.
        return m_masses;
    }

    /// <summary>
    ///     Set the mass array from the object
    /// </summary>
    public void MassArray(double[] masses)
    {
        // Stores the caller's array itself with no length check against the other parallel arrays.
        m_masses = masses;
    }

    /// <summary>
    ///     Get the intensity array
    /// </summary>
    public double[] IntensityArray()
    {
        return m_intensities;
    }

    /// <summary>
    ///     Set the intensity array
    /// </summary>
    public void IntensityArray(double[] intensities)
    {
        m_intensities = intensities;
    }

    /// <summary>
    ///     Get the remainder (residual) intensities array
    /// </summary>
    public short[] RemainderArray()
    {
        return m_remainingIntensities;
    }

    /// <summary>
    ///     Set the remainder (residual) intensities array
    /// </summary>
    public void RemainderArray(short[] remainingIntensities)
    {
        m_remainingIntensities = remainingIntensities;
    }

    /// <summary>
    ///     Get the peak weights array
    /// </summary>
    public short[] PeakWeightArray()
    {
        return m_peakWeight;
    }

    /// <summary>
    ///     Set the peak weights array
    /// </summary>
    public void PeakWeightArray(short[] peakWeights)
    {
        m_peakWeight = peakWeights;
    }

    /// <summary>
    ///     Get the peak noise ratios array
    /// </summary>
    public short[] NoiseRatioArray()
    {
        return m_noiseRatio;
    }

    /// <summary>
    ///     Set the peak noise ratios array
    /// </summary>
    public void NoiseRatioArray(short[] noiseRatio)
    {
        m_noiseRatio = noiseRatio;
    }

    /// <summary>
    ///     transform remainder peaks list into scan array
    /// </summary>
    /// <param name="remainder">remainder array</param>
    /// <param name="ppmWindow">ppm window size for masses</param>
    public void AddRemainderPeaks(ArrayList remainder, double ppmWindow)
    {
        var resumeIndex = 0;

        if (remainder == null)
        {
            return;
        }

        // Sized to the current mass array, which must already be filled, so the remainder array
        // lines up index for index with the masses.
        m_remainingIntensities = new short[m_masses.GetLength(0)];

        for (var spectrumIdx = 0; spectrumIdx < m_masses.GetLength(0); spectrumIdx++)
        {
            for (var remainderIndex = resumeIndex; remainderIndex < remainder.Count; remainderIndex++)
            {
                var remainderArray = (double[])remainder[remainderIndex];

                // The window is relative to the spectrum mass: a ppmWindow of 0.00001 at mass 500
                // accepts entries within 0.005. Both lists are walked in ascending mass order, and
                // the search resumes after the last matched remainder entry, so each remainder
                // entry matches at most one peak.
                if (Math.Abs(m_masses[spectrumIdx] - remainderArray[0]) < ppmWindow * m_masses[spectrumIdx])
                {
                    // this is the peak!
                    m_remainingIntensities[spectrumIdx] = (short)(((remainderArray[1] / m_intensities[spectrumIdx]) * 100) + 0.5);
                    resumeIndex = remainderIndex + 1;
                    break;
                }

                // Once a remainder mass passes the current peak mass, no later entry can match it,
                // so that peak keeps 0.
                if (remainderArray[0] > m_masses[spectrumIdx])
                {
                    // this peak is not in the remainder list!
                    break;
                }
            }
        }
    }

    /// <summary>
    ///     Allocate and fill the array starting a the proper pos from the data in the list
    /// </summary>
    public void SpectrumArray(double startMass, double endMass, ArrayList spectrumList, double resolutionAt400,
        bool withResolution, bool withNoise)
    {
        var amount = 0;
        var start = -1;

        if (spectrumList == null)
        {
            return;
        }

        // A range where endMass is not above startMass takes the whole list. Otherwise the list
        // must be sorted by mass, since the scan stops at the first mass past endMass.
        if (endMass > startMass)
        {
            var i = 0;
            for (; i < spectrumList.Count; i++)
            {
                if (((double[])spectrumList[i])[0] < startMass)
                {
                    continue;
                }
                if (((double[])spectrumList[i])[0] > endMass)
                {
                    break;
                }

                if (start < 0)
                {
                    start = i;
                }

                amount++;
            }
        }
        else
        {
            start = 0;
            amount = spectrumList.Count;
        }

        // If no peaks fall in the range, the existing arrays are left untouched.
        if (amount <= 0)
        {
            return;
        }

        // initialize an array with the appropriate values
        m_intensities = new double[amount];
        m_masses = new double[amount];

        // The weight and noise arrays are only replaced when requested, so otherwise they keep
        // their earlier length and may not match the new masses.
        if (withResolution)
        {
            m_peakWeight = new short[amount];
        }
        if (withNoise)
        {
            m_noiseRatio = new short[amount];
        }

        for (var index = start; index < start + amount; index++)
        {
            short col = 0;
            m_masses[index - start] = ((double[])spectrumList[index])[col++];
            m_intensities[index - start] = ((double[])spectrumList[index])[col++];
            if (withResolution)
            {
                if (((double[])spectrumList[index])[col] > 0)
                {
                    // Stores the theoretical resolution over the measured one, as a percentage
                    // rounded by adding 0.5 before truncation. For example R400 = 60000 at mass
                    // 800 gives 30000, and a measured 20000 gives 150. The column index moves
                    // past the resolution column in both branches.
                    m_peakWeight[index - start] =
                        (short)((resolutionAt400 * 400 / m_masses[index - start])
                               / ((double[])spectrumList[index])[col++] * 100 + 0.5);
                }
                else
                {
                    m_peakWeight[index - start] = 100;
                    col++;
                }
            }
            if (withNoise)
            {
                if (m_intensities[index - start] > 0)
                {
                    // Noise as a percentage of intensity, rounded; for example noise 50 over
                    // intensity 1000 gives 5. A zero or negative intensity stores 1 instead of
                    // dividing by zero.
                    m_noiseRatio[index - start] = (short)(((double[])spectrumList[index])[col++]
                                                          / m_intensities[index - start] * 100 + 0.5);
                }
                else
                {
                    m_noiseRatio[index - start] = 1;
                }
            }
        }
    }

    /// <summary>
    ///     Allocate and fill the array starting a the proper pos from the data in the list
    /// </summary>
    public void SpectrumArray(double startMass, double endMass, ArrayList spectrumList)
    {
        var amount = 0;
        var start = -1;

        if (spectrumList == null)
        {
            return;
        }

        // Same range rule as the overload above: the list must be sorted by mass, and a
        // non-increasing range takes every entry.
        if (endMass > startMass)
        {
            var i = 0;
            for (; i < spectrumList.Count; i++)
            {
                if (((double[])spectrumList[i])[0] < startMass)
                {
                    continue;
                }
                if (((double[])spectrumList[i])[0] > endMass)
                {
                    break;
                }

                if (start < 0)
                {
                    start = i;
                }

                amount++;
            }
        }
        else
        {
            start = 0;
            amount = spectrumList.Count;
        }

        if (amount <= 0)
        {
            return;
        }

        // initialize an array with the appropriate values
        m_intensities = new double[amount];
        m_masses = new double[amount];

        // Only masses and intensities are replaced, so the weight, remainder and noise arrays keep
        // their earlier contents and length.
        for (var index = start; index < start + amount; index++)
        {
            m_masses[index - start] = ((double[])spectrumList[index])[0];
            m_intensities[index - start] = ((double[])spectrumList[index])[1];
        }
    }
}

/// <summary>
/// Values are powers of two, so states can be combined as bit flags.
/// </summary>
public enum ResultItemState
{
    None = 0,

    Original = 1,
    Removed = 2,
    Added = 4,
    Moved = 8,
    Changed = 16,
    Rextract = 32
}
}
