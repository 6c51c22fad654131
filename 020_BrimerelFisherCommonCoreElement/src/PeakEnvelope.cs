using System;
using BrimerelFisher.CommonCore.Data.Business;

namespace BrimerelFisher.CommonCore.Element
{
    /// <summary>
    /// This class has tables of points defining different types of peak shape
    /// which it produces in methods similar to the algortihms of closests approach.
    /// </summary>
    internal class PeakEnvelope
    {
        /// <summary>
        /// Cutoff values below this are replaced by a safe minimum.
        /// </summary>
        private const double PeakShapeCutoffLimit = 9e-10;

        /// <summary>
        /// number of points in base shape tables
        /// </summary>
        private const int PointsInEnvelope = 20000;

        /// <summary>
        /// Width of the lorentz curve
        /// </summary>
        private const double LorentzianWidth = 1.0d / 10.0d;

        /// <summary>
        /// The peak shape the tables are made for.
        /// </summary>
        private PeakShape peakShapeShapeFor;

        /// <summary>
        /// Peak shape cutoff value use when creating a new table, from the profile builder.
        /// </summary>
        private double peakShapeCutoff;

        #region Setters

        /// <summary>
        /// Gets or sets the peak shape cutoff.
        /// </summary>
        ///
        /// <value>
        /// The peak shape cutoff.
        /// </value>
        public double PeakShapeCutoff
        {
            get
            {
                return peakShapeCutoff;
            }

            set
            {
                peakShapeCutoff = value;
            }
        }

        /// <summary>
        /// Sets the simulated peak shape.
        /// </summary>
        ///
        /// <value>
        /// The simulated peak shape.
        /// </value>
        public PeakShape SimulatedPeakShape
        {
            set
            {
                peakShapeShapeFor = value;
            }
        }
        #endregion

        #region IndexCalculattion

        /// <summary>
        /// The cosine above uses the transcendental cos function, insted of a linear function to build.
        /// </summary>
        /// <param name="intensity">
        /// The intensity.
        /// </param>
        /// <returns>
        /// The index in the cosine table.
        /// </returns>
        private static int ComputeCosineIndexTable(double intensity)
        {
            // Inverts the cosine table: index = acos(intensity) divided by the table step;
            // intensity must be within -1 to 1.
            int cosIndex = (int)((Math.Acos(intensity)) / (Math.PI / (2 * PointsInEnvelope)));
            return cosIndex;
        }

        private static int ComputeTriangularTableIndex(double intensity)
        {
            double scale = -1.0d / PointsInEnvelope;
            // Inverts the triangular table 1 - i/20000; e.g. intensity 0.5 gives index 10000.
            int triIndex = (int)((intensity - 1.0d) / scale);
            return triIndex;
        }

        /// <summary>
        /// Deternimes the index in this class tables of envelope for a Lorenz envelope.
        /// </summary>
        ///
        /// <param name="intensity">
        /// The intensity.
        /// </param>
        ///
        /// <returns>
        /// The index in the Lorentzian table.
        /// </returns>
        private static int ComputeLorentzianTableIndex(double intensity)
        {
            // Inverts the Lorentzian 1/(4k^2+1) with k = i/2000; e.g. intensity 0.5 gives
            // sqrt(0.25)*2000 = 1000. A zero intensity gives infinity, and the cast result is not
            // defined.
            int ndx = (int)((Math.Sqrt((1 / (4 * intensity)) - 0.25) * 2000) + 0);

            // keep the index within the table
            if (ndx >= PointsInEnvelope)
            {
                ndx = PointsInEnvelope - 1;
            }

            return ndx;
        }
        #endregion

        /// <summary>
        /// Creates a envelope for cosine peak shape
        /// </summary>
        private static double[] ComputeCosineTable()
        {
            double[] cosineTable = new double[PointsInEnvelope];
            double step = Math.PI / (2 * PointsInEnvelope);
            for (int i = 0; i < PointsInEnvelope; i++)
            {
                double temp = i * step;
                cosineTable[i] = Math.Cos(temp);
            }

            return cosineTable;
        }

        private static double[] ComputeTriangularTable()
        {
            double[] cosineTable = new double[PointsInEnvelope];

            double step = 1.0d / PointsInEnvelope;
            for (int i = 0; i < PointsInEnvelope; i++)
            {
                cosineTable[i] = (-1.0d * i * step) + 1;
            }

            return cosineTable;
        }

        /// <summary>
        /// Creates a Lorenz envelope table
        /// </summary>
        ///
        /// <returns>
        /// The Lorentzian table.
        /// </returns>
        private static double[] ComputeLorentzianTable()
        {
            double[] lorentzianTable = new double[PointsInEnvelope];

            // This seed sets the baseline subtracted from every entry, so the values drop to about
            // zero near the table end.
            double seed = (99.99000025);

            double wall = 1 / (4 * seed + 1);

            for (int i = 0; i < PointsInEnvelope; i++)
            {
                double kay = (i - 0.0d) / 2000.0d;
                seed = kay * kay;
                double pyku = 1 / (4 * seed + 1);
                lorentzianTable[i] = pyku - wall;
            }

            return lorentzianTable;
        }

        /// <summary>
        /// Computes the profile tables for peak shape in properties and this method.
        /// </summary>
        ///
        /// <param name="intensityAtValley">
        /// The intensity at valley data for the user for its zero points.
        /// </param>
        ///
        /// <returns>
        /// The envelope, its deltas, and the valley and cutoff indices.
        /// </returns>
        public ProfilePeakEnvelope ComputeProfileTablesForPeakShape(double intensityAtValley)
        {
            double[] c;
            double[] cd;
            int valleyCnt;
            int lastCnt;
            double loCut = this.peakShapeCutoff;

            // A very small cutoff makes the cutoff index reach or pass the table end, so it is
            // raised to 1e-8.
            if (loCut < PeakShapeCutoffLimit)
            {
                // prevent division by value so small as to cause "infinite" fill into the
                // table which would cause an indexing point off buffer or an infinite loop.
                loCut = 1.0e-8d;
            }

            switch (this.peakShapeShapeFor)
            {
                case PeakShape.Cosine:
                    c = ComputeCosineTable();
                    cd = this.MakeDeltas(c);
                    valleyCnt = ComputeCosineIndexTable(intensityAtValley);
                    lastCnt = ComputeCosineIndexTable(loCut);
                    break;
                case PeakShape.Triangular:
                    c = ComputeTriangularTable();
                    cd = this.MakeDeltas(c);
                    valleyCnt = ComputeTriangularTableIndex(intensityAtValley);
                    lastCnt = ComputeTriangularTableIndex(loCut);
                    break;
                case PeakShape.Lorentzian:
                    c = ComputeLorentzianTable();
                    cd = this.MakeDeltas(c);
                    valleyCnt = ComputeLorentzianTableIndex(intensityAtValley);
                    lastCnt = ComputeLorentzianTableIndex(loCut);
                    break;
                case PeakShape.Gaussian:
                    c = GaussianTable.GaussianPeakShape;
                    cd = GaussianTable.GaussianDelta;
                    valleyCnt = GaussianTable.ComputeGaussianTableIndex(intensityAtValley);
                    lastCnt = GaussianTable.ComputeGaussianTableIndex(loCut);
                    break;

                // Any shape not listed above uses the newer Gaussian tables.
                default:
                    c = GaussianTableNew.GaussianPeakShapeNew;
                    cd = GaussianTableNew.GaussianDeltaNew;
                    valleyCnt = GaussianTableNew.ComputeGaussianTableIndex(intensityAtValley);
                    lastCnt = GaussianTableNew.ComputeGaussianTableIndex(loCut);

                    break;
            }

            return new ProfilePeakEnvelope()
            {
                Envelope = c,
                EnvelopeDeltas = cd,
                CutoffIndex = lastCnt,
                ValleyIndex = valleyCnt
            };
        }

        private double[] MakeDeltas(double[] envelope)
        {
            int n = envelope.Length;

            double[] peakShapeDelta = new double[n];
            // Entry i is the step to entry i+1; the last entry stays 0.
            for (int i = 1; i < n; i++)
            {
                peakShapeDelta[i - 1] = envelope[i] - envelope[i - 1];
            }

            return peakShapeDelta;
        }
    }
}
