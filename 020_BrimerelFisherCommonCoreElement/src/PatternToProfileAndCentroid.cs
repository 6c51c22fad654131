using System;
using BrimerelFisher.CommonCore.Data;
using BrimerelFisher.CommonCore.Data.Business;

namespace BrimerelFisher.CommonCore.Element
{
    /// <summary>
    /// Class which supports the production of, profile and centroids for
    /// pattern Simulation sample which uses profile building as a package with
    /// a non-trival lifetime.
    /// </summary>
    public class PatternToProfileAndCentroid : IDisposable
    {
        /// <summary>
        /// Object supporting progile building.
        /// </summary>
        private ProfileBuilder _profileBuilder;

        /// <summary>
        /// Ture if class has had dispose called.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Initializes a new instance of the PatternToProfileAndCentroid class.
        /// </summary>
        public PatternToProfileAndCentroid(Simulation simulation)
        {
            _profileBuilder = new ProfileBuilder();
            // If any setting throws, the builder is disposed before rethrowing so a half-made
            // object does not keep its resources.
            try
            {
                _profileBuilder.NormalizeAbundanceSum = simulation.NormalizeAbundanceSum;
                _profileBuilder.PeakShapeCutoff = simulation.PeakShapeCutoff;
                _profileBuilder.FastCentroidMode = simulation.FastCentroidMode;
                _profileBuilder.PowerSeriesOptimization = simulation.ProfileGenerationPowerSeriesOptimization;
                _profileBuilder.MaxProfileScanPoints = simulation.MaxProfileScanPoints;
                _profileBuilder.UseBufferPooling = simulation.UseBufferPooling;
                _profileBuilder.BinDivisions = simulation.BinDivisions;
                _profileBuilder.DynamicRangeLimit = simulation.PatternOptimizations.DynamicRangeLimit;
                _profileBuilder.ProfileCreator = simulation.ProfileCreator;
            }
            catch
            {
                _profileBuilder.Dispose();
                _profileBuilder = null;
                throw;
            }
        }

        /// <summary>
        /// Initialize and arm this class to produce profiles
        /// </summary>
        public void Initialize(IProfileCreator creator, CentroidAlgorithm centroider, PeakShape shape, int resolution, int numberOfSamples, double startMass, double endMass)
        {
            _profileBuilder.ProfileCreator = creator;

            _profileBuilder.SimulatedPeakShape = shape;
            _profileBuilder.ResolvingPower = resolution;
            _profileBuilder.SamplesPerSimulatedPeak = numberOfSamples;
            _profileBuilder.SetMassLimits(startMass, endMass);
            // The 3 is passed to the centroid algorithm together with the chosen centroider.
            _profileBuilder.Algorithm(centroider, 3d);
            _profileBuilder.ExponentialScan = true;
        }

        /// <summary>
        /// Take a user pattern and make profile data for it defined by the constructor and creates
        /// centroids from the profile.
        /// </summary>
        ///
        /// <exception cref="ArgumentException">
        /// Thrown when one or more arguments have unsupported or illegal values.
        /// </exception>
        ///
        /// <param name="patternSpectrum">
        /// A pattern.
        /// </param>
        /// <param name="noise">
        /// The noise baseline level.
        /// </param>
        /// <param name="profile">
        /// [out] The resulting simulated profile.
        /// </param>
        /// <param name="centroid">
        /// [out] The resulting centroids.
        /// </param>
        public void CreateProfileAndCentroids(SimulationResult[] patternSpectrum, double noise, out SimulationResult[] profile, out SimulationResult[] centroid)
        {
            // A null pattern throws a NullReferenceException here.
            int numberPts = patternSpectrum.Length;
            double threshold = 0.0;

            for (int i = 0; i < numberPts; i++)
            {
                // Finds the largest abundance so the noise can be stated as a percentage of the
                // base peak.
                if (patternSpectrum[i].Abundance > threshold)
                {
                    threshold = patternSpectrum[i].Abundance;
                }
            }

            _profileBuilder.InputData(patternSpectrum, numberPts, true);
            // If no abundance is above zero, threshold stays 0 and the division gives infinity or
            // NaN.
            _profileBuilder.IntensityThresholdPercentTheoryInternal = (noise * 100) / threshold;

            _profileBuilder.CreateProfile();

            int points = _profileBuilder.PointsInProfScan;
            profile = new SimulationResult[points];
            for (int i = 0; i < points; i++)
            {
                profile[i].Abundance = _profileBuilder.ProfileAbundances[i];
                profile[i].Mass = _profileBuilder.ProfileMasses[i];
            }

            // Centroid results must be enabled before CentroidTheData is called.
            _profileBuilder.CentroidResults = true;

            // calibration is irrrelevant
            _profileBuilder.CentroidTheData();
            int centroidCount = _profileBuilder.CentroidedScan.Length;

            centroid = new SimulationResult[centroidCount];
            for (int i = 0; i < centroidCount; i++)
            {
                centroid[i].Abundance = _profileBuilder.CentroidedScan[i].Abundance;
                centroid[i].Mass = _profileBuilder.CentroidedScan[i].Mass;
            }
        }

        /// <summary>
        /// Disposes this instance of profile builder, eliminating memory and other
        /// use of OS resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged resources and may releases managed resources.
        /// </summary>
        /// <param name="disposing">
        /// true to release both managed and unmanaged resources. This method is invoked by
        /// the public Dispose method and the Finalize method.
        /// </param>
        ///
        /// <remarks>
        /// Dispose() calls Dispose(true).  The Finalize method calls Dispose(false).
        /// </remarks>
        protected virtual void Dispose(bool disposing)
        {
            // A second Dispose call does nothing.
            if (this._disposed)
            {
                return;
            }

            if (disposing)
            {
                if (_profileBuilder != null)
                {
                    _profileBuilder.Dispose();
                    _profileBuilder = null;
                }
            }

            this._disposed = true;
        }
    }
}
