/*
 * Protein entry that owns its isoforms and database cross-references and creates both itself, so
 * each child points back to this entry. The constructor starts both collections empty and sets
 * PriorWeight to 1.0; Id stays 0 until assigned, and ClearId sets it back to 0.
 */
using System;
using System.Collections.Generic;

namespace Welveza.Proteomics
{
    public class ProteinEntry : IProteinEntry
    {
        /// <summary>
        /// Never null: the constructor sets a list, and the protected setter swaps a null value for
        /// an empty list.
        /// </summary>
        private ICollection<IProteinDatabaseCrossReference> _crossReferences;
        
        public ProteinEntry(string accessionNumber, string geneName, string description, int? taxonId = null)
        {
            AccessionNumber = accessionNumber;
            GeneName = geneName;
            Description = description;
            TaxonId = taxonId;

            _crossReferences = new List<IProteinDatabaseCrossReference>();
            Isoforms = new List<IProteinIsoform>();

            PriorWeight = 1.0;
        }

        /// <summary>
        /// Placeholder entry with empty strings and TaxonId 0 rather than null, told apart only by
        /// the given id.
        /// </summary>
        public static ProteinEntry CreateDummyEntry(int id)
        {
            return new ProteinEntry(string.Empty, string.Empty, string.Empty, 0)
            {
                Id = id
            };
        }

        public void ClearId()
        {
            Id = 0;
        }

        public int Id { get; set; } 
        public string AccessionNumber { get; }
        public string GeneName { get; set; }
        public string Description { get; }
        public int? TaxonId { get; }
        public double PriorWeight { get; set; }

        public ICollection<IProteinIsoform> Isoforms { get; set; }
        public ICollection<IProteinDatabaseCrossReference> CrossReferences
        {
            get => _crossReferences;
            protected set
            {
                if (value != null)
                {
                    _crossReferences = value;
                }
                else
                {
                    _crossReferences = new List<IProteinDatabaseCrossReference>();
                }
            }
        }

        /// <summary>
        /// Appends without checking for duplicates; the new reference is tied to this entry, which
        /// its Equals compares together with the identifier.
        /// </summary>
        public void AddCrossReference(string abbreviation, string identifier)
        {
            var dbRefType = new ProteinDatabaseCrossReference(this, abbreviation, identifier);
            _crossReferences.Add(dbRefType);
        }

        /// <summary>
        /// The isoform is created with this entry as its parent and added to Isoforms before it is
        /// returned, so callers must not add it again.
        /// </summary>
        public IProteinIsoform CreateIsoform(string accession, string description, string sequence)
        {
            ProteinIsoform isoform = new ProteinIsoform(accession, this, description, sequence);
            Isoforms.Add(isoform);
            return isoform;
        }

        public ProteinEntry CreateDecoyEntry() 
        {
            ProteinEntry entry = (ProteinEntry)MemberwiseClone();
            entry.Isoforms = new List<IProteinIsoform>();

            foreach (var isoform in Isoforms)
            {
                ProteinIsoform proteinIsoform = (ProteinIsoform)isoform;
                throw new Exception("Should this be fixed?");
            }

            return entry;
        }
    }
}
