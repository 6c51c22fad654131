/*
 * Presents a contiguous slice of a chemical proteoform, inclusive of both given indexes, as a
 * proteoform of its own. The sequence, terminal modifications and residue modifications are read
 * from the full proteoform and re-expressed in slice coordinates. The mass is supplied by the
 * caller and returned unchanged. A nested biological proteoform maps the slice back to isoform
 * positions, and a nested identifier wrapper shifts each kept modification index so it counts from
 * the slice start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welveza.Biochemistry;
using Welveza.Proteomics;
using Welveza.Search;

namespace Welveza.Proteomics
{
    public class SubChemicalProteoform : IResultChemicalProteoform
    {
        private IResultChemicalProteoform _fullChemicalProteoform;
        private int _leftIndex;
        private int _rightIndex;
        private IDualMass _mass;

        public SubChemicalProteoform(IResultChemicalProteoform fullChemicalProteoform, int leftIndex, int rightIndex, IDualMass mass)
        {
            _fullChemicalProteoform = fullChemicalProteoform;
            _leftIndex = leftIndex;
            _rightIndex = rightIndex;
            _mass = mass;
            BiologicalProteoform = new SubBiologicalProteoform(fullChemicalProteoform.BiologicalProteoform, this);

            // Modifications are copied once here, and if the full proteoform has none the property
            // stays null. Only modifications inside leftIndex..rightIndex are kept: with slice
            // 2..5, a modification at 4 is kept as index 2 and one at 6 is dropped.
            if (fullChemicalProteoform.Modifications != null)
            {
                var mods = new List<IIndexedModificationIdentifier>();

                foreach (var mod in fullChemicalProteoform.Modifications)
                {
                    if (mod.Index >= leftIndex && mod.Index <= rightIndex)
                        mods.Add(new ShiftedModificationIdentifier(mod, leftIndex));
                }

                Modifications = mods;
            }
        }

        #region Implementation of IChemicalProteoform

        /// <summary>
        /// The length is right minus left plus one, so slice 2..5 yields four residues.
        /// </summary>
        public string Sequence => _fullChemicalProteoform.Sequence.Substring(_leftIndex, (_rightIndex - _leftIndex) + 1);


        /// <summary>
        /// A terminal modification is kept only when the slice reaches that terminus of the full
        /// sequence.
        /// </summary>
        public IModificationIdentifier NTerminalModification => _leftIndex == 0 ? _fullChemicalProteoform.NTerminalModification : null;

        public IModificationIdentifier CTerminalModification => _rightIndex == _fullChemicalProteoform.Sequence.Length - 1 ? _fullChemicalProteoform.CTerminalModification : null;

        public ICollection<IIndexedModificationIdentifier> Modifications { get; private set; }
        public IBiologicalProteoform BiologicalProteoform { get; }
        #endregion

        #region Implementation of IDualMass

        /// <summary>
        /// The mass is not recomputed from the slice; it is whatever was passed to the constructor.
        /// </summary>
        public double GetMass(TopDownProteomics.Chemistry.MassType massType)
        {
            return _mass.GetMass(massType);
        }
        #endregion


        class SubBiologicalProteoform : IBiologicalProteoform
        {
            private IBiologicalProteoform _original;
            private SubChemicalProteoform _subChemicalProteoform;


            public SubBiologicalProteoform(IBiologicalProteoform original, SubChemicalProteoform chemicalProteoform)
            {
                _original = original;
                _subChemicalProteoform = chemicalProteoform;
            }

            public IProteinIsoformSummary Isoform => _original.Isoform;

            public IChemicalProteoform ChemicalProteoform => _subChemicalProteoform;

            /// <summary>
            /// Converts slice positions to isoform positions by adding the original start: an
            /// original start of 10 with slice 2..5 gives 12..15.
            /// </summary>
            public int StartIndex => _subChemicalProteoform._leftIndex + _original.StartIndex;

            public int EndIndex => _subChemicalProteoform._rightIndex + _original.StartIndex;

            public string Description => _original?.Description;

            public ICollection<IProteinFeature> AppliedSequenceFeatures => _original.AppliedSequenceFeatures;
        }

        class ShiftedModificationIdentifier : IIndexedModificationIdentifier
        {
            private IIndexedModificationIdentifier _original;
            private int _shift;
            public ShiftedModificationIdentifier(IIndexedModificationIdentifier original, int shift)
            {
                _original = original;
                _shift = shift;
            }
            #region Implementation of IIndexedModificationIdentifier

            public int Index => _original.Index - _shift;
            #endregion
            #region Implementation of IModificationIdentifier

            public string ModificationSetId => _original.ModificationSetId;

            public int ModificationId => _original.ModificationId;

            public bool TryGetModification(out IModification modification)
            {
                return _original.TryGetModification(out modification);
            }
            #endregion
            #region Implementation of IComparable

            /// <summary>
            /// Comparisons go to the wrapped identifier, so they do not take the shift into
            /// account.
            /// </summary>
            public int CompareTo(object obj)
            {
                return ((IComparable)_original).CompareTo(obj);
            }

            public int CompareTo(IIndexedModificationIdentifier other)
            {
                return _original.CompareTo(other);
            }
            #endregion
        }
    }
}
