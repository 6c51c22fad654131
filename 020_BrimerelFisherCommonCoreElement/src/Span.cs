using System;
using System.Xml;
using System.Xml.Serialization;

using BrimerelFisher.CommonCore.Data.Interfaces;

namespace BrimerelFisher.CommonCore.Element {
    /// <summary>
    /// This is the span limit, which has a high end and a low end.
    /// </summary>
    [Serializable]
    public class Span
    {
        #region Private Fields
        /// <summary>
        /// The low limit for the span.
        /// </summary>
        private double _lowLimit;

        /// <summary>
        /// The high limit for the span.
        /// </summary>
        private double _highLimit;
        #endregion Private Fields

        #region Constructors
        /// <summary>
        /// This initializes a new instance of the Span class.
        /// </summary>
        public Span() {
            // An empty span has both limits at zero. Nothing here requires LowLimit to be at most
            // HighLimit.
            this._lowLimit = 0;
            this._highLimit = 0;
        }

        /// <summary>
        /// This initializes a new instance of the Span class.
        /// </summary>
        /// <param name="low">
        /// The low limit for the span.
        /// </param>
        /// <param name="high">
        /// The high limit for the span.
        /// </param>
        public Span(double low, double high) {
            this._lowLimit = low;
            this._highLimit = high;
        }
        #endregion Constructors

        #region Public Properties
        /// <summary>
        /// This is the Span low limit, which is put in an attribute
        /// "Low" for serialization.
        /// </summary>
        [XmlAttribute("Low")]
        public double LowLimit
        {
            get {
                return this._lowLimit;
            }
            set {
                this._lowLimit = value;
            }
        }

        /// <summary>
        /// This is the Span high limit, which is put in an attribute
        /// "High" for serialization.
        /// </summary>
        [XmlAttribute("High")]
        public double HighLimit
        {
            get {
                return this._highLimit;
            }
            set {
                this._highLimit = value;
            }
        }
        #endregion Public Properties
    }
}
