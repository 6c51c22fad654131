using BrimerelFisher.CommonCore.Data;

namespace BrimerelFisher.CommonCore.Element;

/// <summary>
/// Contract for the element tables. Weights, Abundances, AverageMasses, ChemicalSymbol and
/// ElementRdb are parallel arrays, so one index from FindElement selects the same element in each;
/// any implementation must keep their lengths and order in step.
/// </summary>
public interface IElementTable
{
    /// <summary>
    /// If GENERIC is generating an element, atom, or other molecular entity that has zero
    /// abundance for an isotope (e.g., carbon (0-12-1), with its 100% abundance of C-13 and
    /// 0% abundance of C-12), then normally GENERIC will change the C-12 abundance to 
    /// 0.000001; this preserves the elemental composition, but does allow mass spectrometry 
    /// to see it.  However, if PermitZeroAbundanceIsotopes is set to TRUE, then GENERIC 
    /// will leave such things alone and allow the zero abundances to be returned.  Older 
    /// GENERIC versions always preserved zero-abundance isotopes.
    /// </summary>
    public bool PermitZeroAbundanceIsotopes { get; set; }

    /// <summary>
    /// Returns an ElementIsotopes (c.f.) class, containing isotopes for the element
    /// whose symbol is given.
    /// </summary>
    /// <param name="symbol">chemical symbol for element.  NOT case sensitive.  Returns null if element not recognized</param>
    /// <returns>ElementIsotopes class containing all isotopes in GENERIC for the element</returns>
    ElementIsotopes? FindIsotopes(string symbol);

    /// <summary>
    /// Gets array of average atomic masses of all naturally occurring elements represented in GENERIC.  
    /// This array is parallel to the element arrays (c.f.) Weights, ChemicalSymbol, etc.
    /// Averages are weighted over isotope abundances. The elements that have no naturally occurring
    /// isotopes are given average masses of -1.    
    /// </summary>
    double[] AverageMasses { get; }

    /// <summary>
    /// Gets array of element symbols for all chemical elements represented in the GENERIC tables,
    /// packaged as atomic numbers in ascending order.
    /// </summary>
    string[] ChemicalSymbol { get; }

    /// <summary>
    /// Function to find table index of desired element
    /// </summary>
    /// <param name="chemicalSymbol">user's requested element, specified as a chemical symbol</param>
    /// <returns>element table index of requested element; -1 if chemical symbol not found</returns>
    int FindElement(string chemicalSymbol);

    /// <summary>
    /// Gets the elemental isotopic arrays, sorted in ascending order by mass.
    /// </summary>
    /// <param name="index">index to element table of desired element</param>
    /// <param name="isotopeMasses">return variable of isotopic masses, sorted
    /// in ascending order </param>
    /// <param name="isotopeAbundances">return variable of isotopic abundances </param>
    int SortedIsotopeAbundances(int index, out double[] isotopeMasses, out double[] isotopeAbundances);

    /// <summary>
    /// Gets index of element by its first character; useful for abbreviated element symbol searches.
    /// </summary>
    /// <param name="firstChar">search element starts with this character</param>
    /// <returns>1st table index to element whose symbol begins with specified character</returns>
    int FindElement(char firstChar);

    /// <summary>
    /// Gets index of element by its first two characters; useful for abbreviated element symbol searches.
    /// </summary>
    /// <param name="firstChar">search element begins with this character</param>
    /// <param name="secondChar">search element has this as its second character</param>
    /// <returns>1st table index to element whose symbol begins with two specified characters;
    /// if no match, returns index to element whose symbol begins with first character</returns> 
    int FindElement(char firstChar, char secondChar);

    /// <summary>
    /// Gets array of isotopic masses for each element represented in the GENERIC tables,
    /// in ascending order by atomic number.
    /// </summary>
    double[][] Weights { get; }

    /// <summary>
    /// Gets array of fractional abundances of naturally occurring isotopes for GENERIC 
    /// elements, in ascending order by atomic number.  Elements with no naturally occurring 
    /// isotopes are represented as having a single isotope with abundance 0.
    /// </summary>
    double[][] Abundances { get; }

    /// <summary>
    /// Gets array of ring plus double bond values (rdb) for each element represented in the
    /// GENERIC tables; this array is parallel to the weight and abundance arrays, so
    /// ElementRdb[i] is the ring-double bond count of the element whose isotopes are given by
    /// Weights[i].
    /// </summary>
    double[] ElementRdb { get; }


    /// <summary>
    /// Gets the elemental isotopic weights, sorted in ascending order using the elemental indexer
    /// provided by GENERIC.
    /// </summary>
    double[][] SortedMasses { get; }

    /// <summary>
    /// Gets a table of booleans indicating whether the first isotopic mass is the primary 
    /// isotope of an element.
    /// </summary>
    bool[] ShowFirstIsotope { get; }
}
