/*
 * Wraps a fragment's chemical formula, answers mass queries by passing them to that formula, and
 * holds a modifiable collection of named fragments attached to it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TopDownProteomics.Chemistry;

namespace Welveza.MassSpectrometry;
public class TheoreticalChemicalFragment
{
    #region Public Constructors

    public TheoreticalChemicalFragment(ChemicalFormula chemicalFormula)
    {
        ChemicalFormula = chemicalFormula;
        // An ObservableCollection lets callers add named fragments after construction and raises
        // change notifications when they do.
        NamedFragments = new ObservableCollection<TheoreticalNamedFragment>();
    }

    #endregion Public Constructors

    #region Public Methods

    public double GetMass(MassType massType)
        => ChemicalFormula.GetMass(massType);

    #endregion Public Methods

    #region Public Properties

    public ChemicalFormula ChemicalFormula { get; }

    public ICollection<TheoreticalNamedFragment> NamedFragments { get; }

    /// <summary>
    /// string.Join uses each item's ToString with a comma and space between items, and an empty
    /// collection gives an empty string.
    /// </summary>
    public string NamedFragmentsNames => string.Join(", ", NamedFragments);

    #endregion Public Properties
}
