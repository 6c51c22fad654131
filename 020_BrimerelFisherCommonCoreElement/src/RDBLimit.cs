using System;

namespace BrimerelFisher.CommonCore.Element
{
    /// <summary>
    /// Ring-and-double-bond bounds: each side is either a fixed value or a percentage of the mass,
    /// as set by its own flag.
    /// </summary>
    [Serializable]
    public class RDBLimit : ICloneable
    {
        #region RDB Limit

        /// <summary>
        /// The default (open end) RDB limit
        /// </summary>
        private const double DefaultRdbLimitHigh = 100.0;

        /// <summary>
        /// the default RDB high limit mode false (absolute)
        /// </summary>
        private const bool DefaultRdbLimitHighMode = false;

        /// <summary>
        /// The default high relative limit
        /// </summary>
        private const double DefaultRdbLimitHighRel = 2.0;

        /// <summary>
        /// The default low limit
        /// </summary>
        private const double DefaultRdbLimitLow = -1.0;

        /// <summary>
        /// the default RDB low limit mode false (absolute)
        /// </summary>
        private const bool DefaultRdbLimitLowMode = false;

        /// <summary>
        /// The default low relative limit
        /// </summary>
        private const double DefaultRdbLimitLowRel = -1.0;

        /// <summary>
        /// The high RDB limit
        /// </summary>
        private double _rdbHigh;

        /// <summary>
        /// Is the high RDB limit relative?
        /// </summary>
        private bool _rdbHighIsRelative;

        /// <summary>
        /// The high RDB relative limit
        /// </summary>
        private double _rdbHighRelative;

        /// <summary>
        /// The low RDB limit
        /// </summary>
        private double _rdbLow;

        /// <summary>
        /// Is the RDB low limit relative?
        /// </summary>
        private bool _rdbLowIsRelative;

        /// <summary>
        /// The low RDB relative limit
        /// </summary>
        private double _rdbLowRelative;

        /// <summary>
        /// Both sides start in fixed mode, so the relative values take effect only after a flag is
        /// set.
        /// </summary>
        public RDBLimit()
        {
            _rdbLow = DefaultRdbLimitLow;
            _rdbHigh = DefaultRdbLimitHigh;
            _rdbLowRelative = DefaultRdbLimitLowRel;
            _rdbHighRelative = DefaultRdbLimitHighRel;
            bool useRelativeHighLimit = false;
            _rdbHighIsRelative = useRelativeHighLimit;
            useRelativeHighLimit = false;
            _rdbLowIsRelative = useRelativeHighLimit;
        }

        /// <summary>
        /// Copy the limits from another instance
        /// </summary>
        /// <param name="from">The limits to copy</param>
        public RDBLimit(RDBLimit from)
        {
            if (from != null)
            {
                _rdbLow = from._rdbLow;
                _rdbHigh = from._rdbHigh;
                _rdbLowRelative = from._rdbLowRelative;
                _rdbHighRelative = from._rdbHighRelative;
                _rdbLowIsRelative = from._rdbLowIsRelative;
                _rdbHighIsRelative = from._rdbHighIsRelative;
            }
        }

        /// <summary>
        /// The fixed high RDB limit
        /// </summary>
        public double RDBHigh
        {
            get
            {
                return _rdbHigh;
            }

            set
            {
                _rdbHigh = value;
            }
        }

        /// <summary>
        /// true: high RDB limit is relative (use the rdbHighRel)
        /// </summary>
        public bool RDBHighIsRel
        {
            get
            {
                return _rdbHighIsRelative;
            }

            set
            {
                _rdbHighIsRelative = value;
            }
        }

        /// <summary>
        /// The relative high RDB limit
        /// </summary>
        public double RDBHighRel
        {
            get
            {
                return _rdbHighRelative;
            }

            set
            {
                _rdbHighRelative = value;
            }
        }

        /// <summary>
        /// The fixed low RDB limit
        /// </summary>
        public double RDBLow
        {
            get
            {
                return _rdbLow;
            }

            set
            {
                _rdbLow = value;
            }
        }

        /// <summary>
        /// true: low RDB limit is relative (use the rdbLowRel)
        /// </summary>
        public bool RDBLowIsRel
        {
            get
            {
                return _rdbLowIsRelative;
            }

            set
            {
                _rdbLowIsRelative = value;
            }
        }

        /// <summary>
        /// The relative low RDB limit
        /// </summary>
        public double RDBLowRel
        {
            get
            {
                return _rdbLowRelative;
            }

            set
            {
                _rdbLowRelative = value;
            }
        }

        /// <summary>
        /// Clone the object
        /// </summary>
        /// <returns>The clone</returns>
        public object Clone()
        {
            // A shallow copy is enough since every field is a value type.
            return MemberwiseClone();
        }

        /// <summary>
        /// Get the RDB limit high for a message mass
        /// </summary>
        /// <param name="mass">The monoisotopic mass</param>
        /// <returns>The RDB high limit</returns>
        public double GetRDBLimitHigh(double mass)
        {
            if (_rdbHighIsRelative)
            {
                // The relative value is a percentage of the mass; for example 2.0 at mass 500
                // gives a high limit of 10.
                return RDBHighRel * mass / 100.0;
            }

            return _rdbHigh;
        }

        /// <summary>
        /// Get the RDB limit low for a mass
        /// </summary>
        /// <param name="mass">The monoisotopic mass</param>
        /// <returns>The RDB low limit</returns>
        public double GetRDBLimitLow(double mass)
        {
            if (_rdbLowIsRelative)
            {
                // Same percentage rule as the high limit; -1 at mass 500 gives -5, so a negative
                // relative value lowers the bound as the mass grows.
                return RDBLowRel * mass / 100.0;
            }

            return _rdbLow;
        }

        #endregion
    }
}
