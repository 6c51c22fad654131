using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using BrimerelFisher.CommonCore.Basics.Properties;

namespace BrimerelFisher.CommonCore.Basics
{
    /// <summary>
    /// This class used to save Modification information for DNA/Protein.
    /// </summary>
    public class BioModification
    {
        /// <summary>
        /// The _mod information list
        /// </summary>
        private readonly Hashtable _modInfoList;
        /// <summary>
        /// The _mod index list
        /// </summary>
        private readonly List<int> _modIndexList;
        /// <summary>
        /// The _sequence length
        /// </summary>
        private readonly int _sequenceLength;
        /// <summary>
        /// The _sequence
        /// </summary>
        private readonly string _sequence;

        /// <summary>
        /// Initializes a new instance of BioModification class
        /// </summary>
        /// <param name="sequence">
        /// The bioSequence.
        /// </param>
        /// <param name="modifications">
        /// The modifications as indexes.
        /// </param>
        /// <remarks>
        /// If <paramref name="modifications"/> is null or empty list, then the <see cref="BioModification"/> will have no positions.</remarks>
        public BioModification(string sequence, ReadOnlyCollection<BioModInfo> modifications)
        {
            // For the modification key, -1 is the N-terminus, 0 to Length-1 are residues, and
            // Length is the C-terminus.
            if (sequence == null)
                throw new ArgumentNullException("sequence");

            // With no modifications, both the index list and the table stay null; the queries
            // below handle that by reporting no modification.
            _modIndexList = null;
            _sequence = sequence;
            _sequenceLength = _sequence.Length;

            // If the protein has no modification, then return.
            if (modifications == null || modifications.Count == 0 || 
                sequence.Length == 0)
                return;

            // Initiate modification information
            _modIndexList = new List<int>();
            _modInfoList = new Hashtable(modifications.Count);
            bool commonNTera = false;
            bool commonCTera = false;
            for (int i = 0; i < modifications.Count; i++)
            {
                // Positions outside -1 to Length are rejected.
                if (modifications[i].Position < -1 || modifications[i].Position > _sequenceLength)
                    throw new ArgumentNullException(Resources.InitModificationsWrongPosition);

                // Hashtable.Add throws on a repeated key, so two modifications at the same
                // position fail construction.
                _modInfoList.Add(modifications[i].Position, modifications[i]);

                // The N-terminus (-1) and residue 0 both map to index 0, and only the first of
                // them adds it.
                if (modifications[i].Position == -1 || modifications[i].Position == 0)
                {
                    if (!commonNTera)
                    {
                        _modIndexList.Add(0);
                        commonNTera = true;
                    }
                    continue;
                }

                // The same applies at the C-terminal end: Length and Length-1 both map to Length-1
                // only once. Example: length 5, positions 4 and 5 give 4 once.
                if (modifications[i].Position == _sequenceLength || modifications[i].Position == _sequenceLength - 1)
                {
                    if (!commonCTera)
                    {
                        _modIndexList.Add(_sequenceLength - 1);
                        commonCTera = true;
                    }
                    continue;
                }

                _modIndexList.Add(modifications[i].Position);
            }
        }

        /// <summary>
        /// Gets the index value of the position where the 
        /// amino acid has a modification site.
        /// </summary>
        /// <value>Integer value of the index.</value>
        public ReadOnlyCollection<int> ModIndexList
        {
            get
            {
                // A copy of the list is wrapped on each call, and an empty list is returned when
                // there are no modifications.
                return new ReadOnlyCollection<int>(_modIndexList ?? new List<int>()); 
            }
        }

        /// <summary>
        /// Get modification information of indicated position.
        /// </summary>
        /// <param name="index">the index.</param>
        /// <returns><see cref="BioModInfo" /> collection, or null when the position is not modified.</returns>
        /// <exception cref="System.ArgumentNullException">wrong index</exception>
        public ReadOnlyCollection<BioModInfo> GetModInfoByPosition(int index)
        {
            if (index < 0 || index > _sequenceLength-1)
            {
                throw new ArgumentNullException(Resources.WrongIndex);
            }

            //If this position is not modified, then will return null
            if (!IsPositionModified(index))
            {
                return null;
            }

            var score = new List<BioModInfo>();

            if (index == 0)
            {
                // Index 0 gathers the N-terminal entry (key -1) together with the residue-0 entry.
                if (_modInfoList[-1] != null)
                {
                    ((BioModInfo)_modInfoList[-1]).AASingleName = _sequence[index].ToString();
                    score.Add((BioModInfo)_modInfoList[-1]);
                }
            } else if (index == _sequenceLength-1 && _modInfoList[_sequenceLength] != null)
            {
                ((BioModInfo) _modInfoList[_sequenceLength]).AASingleName = _sequence[_sequenceLength - 1].ToString();
                score.Add((BioModInfo) _modInfoList[_sequenceLength]);
            }

            if (_modInfoList[index] != null)
            {
                ((BioModInfo) _modInfoList[index]).AASingleName = _sequence[index].ToString();
                score.Add((BioModInfo) _modInfoList[index]);
            }

            return new ReadOnlyCollection<BioModInfo>(score);
        }

        /// <summary>
        /// Determines if the position is modified.
        /// </summary>
        /// <param name="index">The indexes for the whole position.</param>
        /// <returns><c>true</c> if [position is modified] [the specified index]; otherwise, <c>false</c>.</returns>
        public bool IsPositionModified(int index)
        {
            bool isIn = false;
            if (_modInfoList != null)
            {
                // Hashtable returns null for a missing key, so an unmodified index gives false and
                // does not throw.
                if (_modInfoList[index] != null || 
                    (index == 0 && _modInfoList[-1] != null) || 
                    (index == _sequenceLength-1 && _modInfoList[_sequenceLength] != null))
                {
                    isIn = true;
                }
            }
            return isIn;
        }

        /// <summary>
        /// Gets the delta mass change by position - for N-to C-term order.
        /// </summary>
        /// <param name="index">index of position.</param>
        /// <returns>Return 0 when no value.</returns>
        public double GetModDeltaMassByPosition(int index)
        {
            double change = 0.0;

            if (!IsPositionModified(index))
            {
                return change;
            }

            // The terminal delta is added on top of any residue delta at the same index, so both
            // count toward the mass.
            if (index == 0)
            {
                if (_modInfoList[-1] != null)
                {
                    change += ((BioModInfo)_modInfoList[-1]).DeltaMassChange;
                }
            }
            else if (index == _sequenceLength - 1 && _modInfoList[_sequenceLength] != null)
            {
                change += ((BioModInfo)_modInfoList[_sequenceLength]).DeltaMassChange;
            }

            if (_modInfoList[index] != null)
            {
                change += ((BioModInfo)_modInfoList[index]).DeltaMassChange;
            }

            return change;
        }
    }

    /// <summary>
    /// This class is used to save modification information.
    /// </summary>
    public class BioModInfo
    {
        /// <summary>
        /// The amino acid single
        /// </summary>
        private string _aminoAcidSingle;
        /// <summary>
        /// The interim name of the site.
        /// </summary>
        private string _interimName;
        /// <summary>
        /// The amino acid full name
        /// </summary>
        private string _aminoAcidFullName;
        /// <summary>
        /// The accession number of the site.
        /// </summary>
        private long _accessionNumber;
        /// <summary>
        /// The delta mass change
        /// </summary>
        private double _deltaMassChange;
        /// <summary>
        /// The chemical formula of this variable modification.
        /// </summary>
        private string _formula; //abbreviation
        /// <summary>
        /// The position this modification site in the sequence.
        /// </summary>
        private int _position;
        /// <summary>
        /// The mono mass change
        /// </summary>
        private double _monoMassChange;
        /// <summary>
        /// The average mass change
        /// </summary>
        private double _averageMassChange;
        /// <summary>
        /// The unifed modification.
        /// </summary>
        private bool _unimod;
        /// <summary>
        /// The exp mass
        /// </summary>
        private double _expMass;

        /// <summary>
        /// Initializes a new instance of the <see cref="BioModInfo"/> class.
        /// </summary>
        public BioModInfo()
        {
        }

        /// <summary>
        /// Gets or sets the name of the AA single.
        /// </summary>
        /// <value>The name of the AA single.</value>
        public string AASingleName
        {
            get { return _aminoAcidSingle; }
            set { _aminoAcidSingle = value; }
        }

        /// <summary>
        /// Gets or sets the name of the AA full.
        /// </summary>
        /// <value>The name of the AA full.</value>
        public string AAFullName
        {
            get { return _aminoAcidFullName; }
            set { _aminoAcidFullName = value; }
        }

        /// <summary>
        /// Gets or sets the accession number.
        /// </summary>
        /// <value>The accession.</value>
        public long AccessionNumber
        {
            get { return _accessionNumber; }
            set { _accessionNumber = value; }
        }

        /// <summary>
        /// Gets or sets the mono mass change.
        /// </summary>
        /// <value>The mono mass change.</value>
        public double MonoMassChange
        {
            get { return _monoMassChange; }
            set { _monoMassChange = value; }
        }

        /// <summary>
        /// Gets or sets the average mass change.
        /// </summary>
        /// <value>The average mass change.</value>
        public double AverageMassChange
        {
            get { return _averageMassChange; }
            set { _averageMassChange = value; }
        }

        /// <summary>
        /// Gets the delta mass change which calculated from 'NewExpMass - ReferenceMass'.
        /// </summary>
        /// <value>The delta mass change.</value>
        public double DeltaMassChange
        {
            get { return _deltaMassChange; }
            set { _deltaMassChange = value; }
        }

        /// <summary>
        /// Gets or sets the exp mass.
        /// </summary>
        /// <value>The exp mass.</value>
        public double ExpMass
        {
            get { return _expMass; }
            set { _expMass = value; }
        }

        /// <summary>
        /// Gets or sets the formula.
        /// </summary>
        /// <value>The formula.</value>
        public string Formula
        {
            get { return _formula; }
            set { _formula = value; }
        }

        /// <summary>
        /// Gets or sets the name of the interim.
        /// </summary>
        /// <value>The name of the interim.</value>
        public string InterimName
        {
            get { return _interimName; }
            set { _interimName = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether ModInfo UnifiedModification.
        /// </summary>
        /// <value><c>true</c> if [unified modification]; otherwise, <c>false</c>.</value>
        public bool UnifiedModification
        {
            get { return _unimod; }
            set { _unimod = value; }
        }

        /// <summary>
        /// Gets or sets the position.
        /// </summary>
        /// <value>The position.</value>
        public int Position
        {
            get { return _position; }
            set { _position = value; }
        }
    }
}
