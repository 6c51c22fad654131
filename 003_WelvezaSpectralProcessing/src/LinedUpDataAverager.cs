using Welveza.MassSpectrometry;
using Welveza.Tools;

namespace Welveza.SpectralProcessing;

public class LinedUpDataAverager : IProfileAverager
{
    private readonly int _trimmingSize;

    public LinedUpDataAverager(
        int trimmingSize = 1)
    {
        _trimmingSize = trimmingSize;
    }

    public IProfileSpectrum Average(IEnumerable<IProfileSpectrum> spectra, CancellationToken cancellationToken = default)
    {
        // Empty spectra take no part, and they do not count towards the divisor n.
        var spectraList = spectra.Where(x => x.Length > 0).ToList();
        if (spectraList.Count == 0)
        {
            throw new ArgumentException("All spectra are empty.");
        }
        
        var n = spectraList.Count;
        // A single spectrum is trimmed and returned as it is, without interpolation.
        if (n == 1)
        {
            var singleMz = spectraList[0].GetMz();
            var singleIntensity = spectraList[0].GetIntensity();
            return SpectrumUtility.TrimMzSpectrum(singleMz,singleIntensity,spectraList[0].Length,
                _trimmingSize, spectraList[0].SampledNoise);
        }
        
        foreach (var spectrum in spectraList)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var intensities = spectrum.GetIntensity();
            // A spectrum is rejected only when both ends are non-zero and no interior point is
            // zero.
            if (intensities[0] != 0 && intensities[^1] != 0)
            {
                bool nonZeroFound = false;
                for (int i = 1; i < intensities.Length - 1; i++)
                {
                    if (intensities[i] == 0)
                    {
                        nonZeroFound = true;
                    }
                }

                if (!nonZeroFound)
                {
                    throw new ArgumentException("One or more spectra is not zero-padded.");
                }
            }
        }
         
        // Each interpolator keeps a forward-only cursor, so it must be queried with rising m/z.
        var mzSpectra = spectraList.Select(m=>new InterpolatedSpectrum(m)).ToArray();

        //Time to determine mz spacing.
        //Basically what this does is that it finds the spectrum with the smallest spacing constant, calculates the mz global mz spacing function for it,
        //and finds the last data point to make the return array appropriately sized.
        var spacingCalculator = spectraList
            .Where(m=>m.Length>2)
            .Select(m=>new MzSpacingCalculator(m)).FirstWithMin(s=>s.Constant);
        
        //Find first and last data points to initialize the arrays to their appropriate size.
        var first = spectraList.Min(m => m.FirstMz);
        // The grid runs over the union of all spectra, so where a spectrum has no coverage its
        // edge intensity is used.
        var last = spectraList.Max(m => m.LastMz);
        
        //important because the last data point might be slightly different m/z than the first.
        last += spacingCalculator.GetSpacingAtMz(last);


        //If the mz spacing is logarithmic (as is the case with orbitrap) then we want the minimum spacing because the first mz has the smallest spacing
        var spacing = Math.Min(spacingCalculator.GetSpacingAtMz(first),
            spacingCalculator.GetSpacingAtMz(last));
        // With a first m/z of 500, a last of 1500 and a spacing of 0.01, this gives 100001 points.
        // The arrays are then doubled in size.
        var arrayLength = (int)((last - first) / spacing + 1); //+1 for safety
        var mz = new double[arrayLength * 2];
        var intensity = new double[arrayLength * 2]; //Added hocus pocus to solve trimming issues

        //Looping through the spectra and interpolating the intensities
        var dataPoints = 0;
        // The step follows the spacing function at each m/z, so it can change across the range.
        for (var mzValue = first; mzValue < last; mzValue += spacingCalculator.GetSpacingAtMz(mzValue))
        {
            cancellationToken.ThrowIfCancellationRequested();
            double meanIntensities = 0;
            for (var j = 0; j < mzSpectra.Length; j++)
            {
                var currentValue = mzSpectra[j].GetIntensity(mzValue);
                // Only positive interpolated values are added, but the total is still divided by
                // every spectrum.
                if (currentValue > 0)
                    meanIntensities += currentValue;
            }

            mz[dataPoints] = mzValue;
            intensity[dataPoints] = meanIntensities / n;
            dataPoints++;
        }

        ISampledNoise? averageSampledNoise = null;

        List<ISampledNoise> noiseProfiles = [];
        foreach (var spectrum in spectraList)
        {
            // A noise average is built only when every spectrum has a noise profile; otherwise the
            // result carries none.
            if (spectrum.SampledNoise == null)
            {
                break;
            }
            noiseProfiles.Add(spectrum.SampledNoise);
        }

        if (noiseProfiles.Count == spectraList.Count)
        {
            averageSampledNoise = new SampledNoiseAverager().Average(noiseProfiles);
        }
        
        return SpectrumUtility.TrimMzSpectrum(mz, intensity, dataPoints, _trimmingSize, averageSampledNoise);
    }

    private class InterpolatedSpectrum
    {
        private readonly double[] _mz;
        private readonly double[] _intensity;
        private int _currentIndex = 0;

        public InterpolatedSpectrum(IMzSpectrum mzSpectrum)
        {
            _mz = mzSpectrum.GetMz();
            _intensity = mzSpectrum.GetIntensity();
        }

        public double GetIntensity(double mz)
        {
            // Moves the cursor to the last point that lies at or below the requested m/z.
            while (_currentIndex < _mz.Length - 1 && _mz[_currentIndex + 1] < mz)
            {
                _currentIndex++;
            }

            // Before the first point, the first intensity is held constant.
            if (mz < _mz[0])
            {
                return _intensity[0];
            }

            // Past the last point, the last intensity is held constant.
            if (_currentIndex == _mz.Length - 1)
            {
                return _intensity[_currentIndex];
            }

            return MathUtility.LinearInterpolationToFindY(mz, _mz[_currentIndex], _intensity[_currentIndex],
                _mz[_currentIndex + 1], _intensity[_currentIndex + 1]);
        }
    }

    public async Task<IProfileSpectrum> Average(IAsyncEnumerable<IProfileSpectrum> scanData, CancellationToken cancellationToken = default)
    {
        // Collects the whole stream first, because the averaging needs every spectrum to fix the
        // m/z range.
        var spectraList = await scanData.ToListAsync();
        return Average(spectraList, cancellationToken);
    }
}
