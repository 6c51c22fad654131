/*
 * Cross-reference from a protein entry to an identifier in another database, with equality built
 * on the owning entry and the identifier.
 */
using System.Diagnostics;

namespace Welveza.Proteomics
{
    [DebuggerDisplay("{Abbreviation} {Identifier}")] 
    public class ProteinDatabaseCrossReference : IProteinDatabaseCrossReference
    {
        public IProteinEntry ProteinEntry { get; set; }
        public string Abbreviation { get; set; }
        public string Identifier { get; set; }

        public ProteinDatabaseCrossReference(IProteinEntry entry, string abbreviation, string identifier)
        {
            Abbreviation = abbreviation;
            Identifier = identifier;
            ProteinEntry = entry;
        }

        /// <summary>
        /// Equal only when both point to the same entry object (reference comparison on the
        /// interface) and have the same identifier; Abbreviation is ignored.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is ProteinDatabaseCrossReference dbRef)
            {
                return ProteinEntry == dbRef.ProteinEntry && Identifier == dbRef.Identifier;
            }

            return false;
        }

        /// <summary>
        /// Hashes the same two members Equals compares; both must be non-null or this throws.
        /// </summary>
        public override int GetHashCode()
        {
            return ProteinEntry.GetHashCode() ^ Identifier.GetHashCode();
        }
    }
}
