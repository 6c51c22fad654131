/*
 * Wraps another ICoreInformationProvider so that residues can carry fixed modifications, while
 * every other lookup passes straight through to the wrapped provider. The constructor copies the
 * wrapped provider's residues once into a 26-slot array indexed by letter. WrapResidue and
 * WrapResidues then replace slots in that array with ModifiedResidue wrappers, and GetResidue and
 * GetResidues read from the same array. As a result, only wrapping done before a residue lookup
 * affects that lookup's result. Changes to the wrapped provider's residues after construction are
 * not seen here.
 */
using Welveza.Biochemistry;
using Welveza.Digestion;
using Welveza.MassSpectrometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welveza
{
    /// <summary>
    /// Adds the ability to add fixed modifications to another <see cref="ICoreInformationProvider"/>.
    /// </summary>
    public class FixedModificationCoreInformationProvider : ICoreInformationProvider
    {
        /// <summary>
        /// Every member in the delegated region forwards to this provider unchanged; only residue
        /// lookups are answered locally.
        /// </summary>
        private readonly ICoreInformationProvider _provider;

        /// <summary>
        /// The slot index is the symbol minus 'A', so 'A' maps to 0 and 'Z' to 25. A null slot
        /// means the wrapped provider supplied no residue for that letter, and both lookup and
        /// wrapping reject such a letter.
        /// </summary>
        private TopDownProteomics.Biochemistry.IResidue[] _aminoAcids;

        /// <summary>
        /// Takes the core information provider and wraps the residues in modifications.
        /// </summary>
        /// <param name="provider"></param>
        public FixedModificationCoreInformationProvider(ICoreInformationProvider provider)
        {
            _provider = provider;

            // Create a cache of amino acids
            _aminoAcids = FillCache(provider);
        }


        /// <summary>
        /// Fills the amnio acid cache.
        /// </summary>
        /// <param name="aminoAcidProvider"></param>
        /// <returns></returns>
        private TopDownProteomics.Biochemistry.IResidue[] FillCache(TopDownProteomics.Biochemistry.IResidueProvider aminoAcidProvider)
        {
            // There is one slot per uppercase letter, and slots stay null until a residue with
            // that symbol is found.
            var array = new TopDownProteomics.Biochemistry.IResidue[26];

            foreach (var a in aminoAcidProvider.GetResidues())
            {
                // For example, symbol 'K' gives 'K' - 'A' = 10. If two residues share a symbol,
                // the later one in enumeration order overwrites the earlier one.
                array[a.Symbol - 'A'] = a;
            }

            return array;
        }

        public void WrapResidue(IModification modification)
        {
            if (modification == null)
            {
                throw new ArgumentNullException(nameof(modification));
            }

            // Rejects a modification that names no residues before any slot is touched, so this
            // check leaves the cache unchanged.
            if (modification.AllowedResidueSymbols == null || modification.AllowedResidueSymbols.Count == 0)
            {
                throw new InvalidOperationException("Modification must specify allowed residue symbols");
            }

            // Every allowed symbol is wrapped with the same modification instance. If a later
            // symbol is unknown, the symbols before it stay wrapped, because nothing is rolled
            // back.
            WrapResidues(modification.AllowedResidueSymbols.ToArray(),modification);
        }

        /// <summary>
        /// Wraps the specified residue in a modification.
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="modification"></param>
        public void WrapResidue(char symbol, IModification modification)
        {
            // Single-symbol case, routed through the array version so that validation and wrapping
            // stay in one place.
            WrapResidues(new char[] { symbol }, modification);
        }

        /// <summary>
        /// Wraps specified residues in a modification.
        /// </summary>
        /// <param name="symbols"></param>
        /// <param name="modification"></param>
        public void WrapResidues(char[] symbols, IModification modification)
        {
            if (symbols == null)
            {
                throw new ArgumentNullException(nameof(symbols));
            }
            if (modification == null)
            {
                throw new ArgumentNullException(nameof(modification));
            }

            // Symbols are processed in order, so a failure partway through leaves the earlier
            // entries already modified.
            for (int i = 0; i < symbols.Length; i++)
            {
                // Lowercase letters and non-letters are rejected, matching the uppercase-only
                // indexing used by the cache and by GetResidue.
                if (char.IsUpper(symbols[i]))
                {
                    var index = symbols[i] - 'A';

                    if (_aminoAcids[index] == null)
                    {
                        throw new ArgumentException($"Unknown amino acid character: {symbols[i]}", nameof(symbols));
                    }

                    // The new wrapper is built around the slot's current entry. Calling this twice
                    // for 'C' therefore stacks a second modification on the already-modified
                    // residue instead of replacing the first one.
                    _aminoAcids[index] = new ModifiedResidue(_aminoAcids[index], modification);
                }
                else
                {
                    throw new ArgumentException($"Unknown amino acid character: {symbols[i]}", nameof(symbols));
                }
            }
        }


        /// <summary>
        /// Gets an amino acid by symbol.
        /// </summary>
        /// <param name="symbol"></param>
        /// <returns></returns>
        public TopDownProteomics.Biochemistry.IResidue GetResidue(char symbol)
        {
            // Lookup applies the same rule as wrapping: a non-uppercase symbol, or a letter with
            // an empty slot, falls through to the ArgumentException below.
            if (char.IsUpper(symbol))
            {
                var aa = _aminoAcids[symbol - 'A'];

                if (aa != null)
                {
                    return aa;
                }
            }

            throw new ArgumentException($"Unknown amino acid character: {symbol}", nameof(symbol));
        }

        /// <summary>
        /// Gets all amino acids.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<TopDownProteomics.Biochemistry.IResidue> GetResidues()
        {
            // Yields residues in alphabetical slot order, skipping empty slots. The filter reads
            // the array lazily, so wrapping done before the sequence is enumerated shows up in it.
            return _aminoAcids.Where(a => a != null);
        }

        #region DELEGATED

        public IEnumerable<ICleavageRule> GetCleavageRules()
        {
            return _provider.GetCleavageRules();
        }

        public double GetElectronMass()
        {
            return _provider.GetElectronMass();
        }

        public TopDownProteomics.Chemistry.IElement GetElement(int atomicNumber)
        {
            // Convenience overload that asks the wrapped provider for the element with no fixed
            // isotope number.
            return _provider.GetElement(atomicNumber, null);
        }

        public TopDownProteomics.Chemistry.IElement GetElement(string symbol)
        {
            // Converts the string to a span so it can reach the span-based overload of the wrapped
            // provider, again with no fixed isotope number.
            return _provider.GetElement(symbol.AsSpan(), null);
        }

        public IEnumerable<TopDownProteomics.Chemistry.IElement> GetElements()
        {
            return _provider.GetElements();
        }

        public IFragmentationMethod GetFragmentationMethod(string id)
        {
            return _provider.GetFragmentationMethod(id);
        }

        public IEnumerable<IFragmentationMethod> GetFragmentationMethods()
        {
            return _provider.GetFragmentationMethods();
        }

        public double GetHydrogenMass(TopDownProteomics.Chemistry.MassType massType)
        {
            return _provider.GetHydrogenMass(massType);
        }

        public IIonType GetIonType(IonPair pair, TopDownProteomics.Proteomics.Terminus terminus)
        {
            return _provider.GetIonType(pair, terminus);
        }

        public IEnumerable<IIonType> GetIonTypes()
        {
            return _provider.GetIonTypes();
        }

        public IEnumerable<IIonType> GetIonTypesByFragmentationMethodId(string fragmentationMethodId)
        {
            return _provider.GetIonTypesByFragmentationMethodId(fragmentationMethodId);
        }

        public double GetIsotopeDifferenceMass()
        {
            return _provider.GetIsotopeDifferenceMass();
        }

        public IModification GetModification(IModificationIdentifier modification)
        {
            return _provider.GetModification(modification);
        }

        public IEnumerable<IModificationGroup> GetModificationGroups()
        {
            return _provider.GetModificationGroups();
        }

        public IEnumerable<IModification> GetModifications()
        {
            return _provider.GetModifications();
        }

        public IEnumerable<IModification> GetModificationsByGroup(IModificationGroup group)
        {
            return _provider.GetModificationsByGroup(group);
        }

        public IEnumerable<IModificationSet> GetModificationSets()
        {
            return _provider.GetModificationSets();
        }

        public double GetNeutronMass()
        {
            return _provider.GetNeutronMass();
        }

        public double GetProtonMass()
        {
            return _provider.GetProtonMass();
        }

        public double GetWaterMass(TopDownProteomics.Chemistry.MassType massType)
        {
            return _provider.GetWaterMass(massType);
        }

        /// <summary>
        /// A call with a single argument binds to the one-parameter overload above. Either path
        /// forwards null as the fixed isotope number, so both return the same element.
        /// </summary>
        public TopDownProteomics.Chemistry.IElement GetElement(int atomicNumber, int? fixedIsotopeNumber = null)
        {
            return _provider.GetElement(atomicNumber, fixedIsotopeNumber);
        }

        /// <summary>
        /// Passes the span and the optional isotope number through untouched; symbol parsing and
        /// any error for an unknown symbol come from the wrapped provider.
        /// </summary>
        public TopDownProteomics.Chemistry.IElement GetElement(ReadOnlySpan<char> symbol, int? fixedIsotopeNumber = null)
        {
            return _provider.GetElement(symbol, fixedIsotopeNumber);
        }

        #endregion
    }
}
