/*
 * Mutable protein isoform record whose sequence, accession, description and owning entry are fixed
 * at construction, while the flags, weight, candidate sequences and feature list can be set.
 * Features starts null and is created on the first AddFeature call. That call builds a private
 * list and exposes it through a read-only wrapper, so later additions show up through Features.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Welveza.Biochemistry;
using Welveza.Proteomics;

namespace Welveza.Proteomics
{
    public class ProteinIsoform : IProteinIsoform, IProteinIsoformSummary
    {
        private List<IProteinFeature> _features;

        public ProteinIsoform(string accessionNumber, IProteinEntry proteinEntry, string description, string sequence)
        {
            AccessionNumber = accessionNumber;
            ProteinEntry = proteinEntry;
            Description = description;
            Sequence = sequence;

            // A new isoform is taken to span both termini and to carry a neutral prior weight of
            // 1.0 until told otherwise.
            ContainsNTerminus = true;
            ContainsCTerminus = true;
            PriorWeight = 1.0;
        }

        public int Id { get; set; }

        public string AccessionNumber { get; }

        IProteinEntrySummary IProteinIsoformSummary.ProteinEntry => ProteinEntry;

        public IProteinEntry ProteinEntry { get; }

        public string Description { get; }

        public string Sequence { get; }

        /// <summary>
        /// Features can be replaced from outside; AddFeature only reaches what this property shows
        /// while it still holds the wrapper built in EnsureFeatureCollections.
        /// </summary>
        public IReadOnlyCollection<IProteinFeature> Features { get; set; }
        public bool IsAlternateIsoform { get; set; }
        public double PriorWeight { get; set; }

        public ICollection<ICandidateIsoformSequence> CandidateIsoformSequences { get; set; }
        public bool ContainsNTerminus { get; set; }
        public bool ContainsCTerminus { get; set; }
        public bool IsModified { get; set; }
        public bool IsSubsequence { get; set; }
        public bool IsCanonical { get; set; }


        public void AddFeature(int index, IModificationIdentifier modification)
        {
            AddFeature(index, modification.ModificationSetId, modification.ModificationId);
        }

        public void AddFeature(int index, string modificationSetId, int modificationId)
        {
            EnsureFeatureCollections();

            _features.Add(ProteinFeature.CreatePtm(index, modificationSetId, modificationId));
        }

        public void AddFeature(IProteinFeature feature)
        {
            EnsureFeatureCollections();

            _features.Add(feature);
        }

        public void AddFeature(int index, string modificationSetId, int modificationId, double priorWeight)
        {
            EnsureFeatureCollections();

            _features.Add(ProteinFeature.CreatePtm(index, modificationSetId, modificationId, priorWeight));
        }

        /// <summary>
        /// Creates the backing list only once. If Features was assigned before any AddFeature call,
        /// this replaces it with a wrapper over a new empty list, and the assigned features are
        /// dropped.
        /// </summary>
        private void EnsureFeatureCollections()
        {
            if (_features == null)
            {
                _features = new List<IProteinFeature>();
                Features = new ReadOnlyCollection<IProteinFeature>(_features);
            }
        }
    }
}
