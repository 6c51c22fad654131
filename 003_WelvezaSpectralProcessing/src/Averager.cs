/*
 * Routes spectrum averaging by input type: profile spectra go to one held averager and centroid
 * spectra to another. Each goes through a synchronous or asynchronous overload that passes the
 * cancellation token on unchanged. Both averagers are set once at construction and never replaced,
 * so every call on an instance uses the same pair.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Welveza.MassSpectrometry;

namespace Welveza.SpectralProcessing
{
    public class Averager : IAverager, IProfileAverager, ICentroidAverager
    {
        private readonly IProfileAverager _profileAverager;
        private readonly ICentroidAverager _centroidAverager;

        /// <summary>
        /// Only the profile averager receives trimmingSize; centroid spectra get a
        /// NonLinedUpDataAverager with no settings.
        /// </summary>
        public Averager(int trimmingSize = 1)
        {
            _profileAverager = new LinedUpDataAverager(trimmingSize);
            _centroidAverager = new NonLinedUpDataAverager();
        }

        /// <summary>
        /// The arguments are stored as given, with no null check, so a null averager only throws
        /// when its matching overload is called.
        /// </summary>
        public Averager(IProfileAverager profileAverager, ICentroidAverager centroidAverager)
        {
            _profileAverager = profileAverager;
            _centroidAverager = centroidAverager;
        }

        #region Profile Averaging

        public IProfileSpectrum Average(IEnumerable<IProfileSpectrum> scanData, CancellationToken cancellationToken = default)
        {
            return _profileAverager.Average(scanData, cancellationToken);
        }

        public async Task<IProfileSpectrum> Average(IAsyncEnumerable<IProfileSpectrum> scanData, CancellationToken cancellationToken = default)
        {
            return await _profileAverager.Average(scanData, cancellationToken);
        }

        #endregion

        #region Centroid Averaging

        public ICentroidSpectrum Average(IEnumerable<ICentroidSpectrum> scanData, CancellationToken cancellationToken = default)
        {
            return _centroidAverager.Average(scanData, cancellationToken);
        }

        public async Task<ICentroidSpectrum> Average(IAsyncEnumerable<ICentroidSpectrum> scanData, CancellationToken cancellationToken = default)
        {
            return await _centroidAverager.Average(scanData, cancellationToken);
        }
        #endregion
    }
}
