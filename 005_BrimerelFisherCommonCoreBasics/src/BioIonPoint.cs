namespace BrimerelFisher.CommonCore.Basics
{
    /// <summary>
    /// This class is used to save the information of an ion point.
    /// </summary>
    public class BioIonPoint
    {
        /// <summary>
        /// A plain holder for one fragment point; nothing checks Mass, Index or AminoAcid for
        /// consistency with each other.
        /// </summary>
        private double _mass;
        private bool _inRange;
        private string _aminoAcid;
        private int _index;
        /// <summary>
        /// The value type
        /// </summary>
        private DisplayValueType _valueType;

        /// <summary>
        /// Initializes a new instance of the <see cref="BioIonPoint"/> class.
        /// </summary>
        public BioIonPoint()
        {
        }

        /// <summary>
        /// Mass of this ion point
        /// </summary>
        /// <value>The mass.</value>
        public double Mass
        {
            get { return _mass; }
            set { _mass = value; }
        }

        /// <summary>
        /// Check whether this point's mass is in the range of view
        /// </summary>
        /// <value><c>true</c> if [in range]; otherwise, <c>false</c>.</value>
        public bool InRange
        {
            get { return _inRange; }
            set { _inRange = value; }
        }

        /// <summary>
        /// Get amino acid of this point
        /// </summary>
        /// <value>The amino acid.</value>
        public string AminoAcid
        {
            get { return _aminoAcid; }
            set { _aminoAcid = value; }
        }

        /// <summary>
        /// Position of this point
        /// </summary>
        /// <value>The index.</value>
        public int Index
        {
            get { return _index; }
            set { _index = value; }
        }

        /// <summary>
        /// Get the value type of this point (m/z or Mass)
        /// </summary>
        /// <value>The type of the value.</value>
        public DisplayValueType ValueType
        {
            get { return _valueType; }
            set { _valueType = value; }
        }
    }

}
