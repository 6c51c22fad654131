/*
 * Wraps a chemical proteoform and forwards its sequence and modifications, pairing it with a
 * biological proteoform and with two masses fixed at construction rather than computed from the
 * wrapped value.
 */
using System.Collections.Generic;
using Welveza.Biochemistry;
using Welveza.Proteomics;

namespace Welveza.Search;

public class ResultChemicalProteoform : IResultChemicalProteoform
{
    private IChemicalProteoform _chemicalProteoform;
    /// <summary>
    /// The masses are supplied by the caller, and nothing here checks them against the sequence.
    /// </summary>
    private double _monoMass;
    private double _avMass;

    public ResultChemicalProteoform(IChemicalProteoform chemicalProteoform, double monoMass,
        double avMass, IBiologicalProteoform biologicalProteoform)
    {
        _chemicalProteoform = chemicalProteoform;
        _monoMass = monoMass;
        _avMass = avMass;
        BiologicalProteoform = biologicalProteoform;
    }

    public string Sequence => _chemicalProteoform.Sequence;
    public IModificationIdentifier NTerminalModification => _chemicalProteoform.NTerminalModification;
    public IModificationIdentifier CTerminalModification => _chemicalProteoform.CTerminalModification;
    public ICollection<IIndexedModificationIdentifier> Modifications => _chemicalProteoform.Modifications;
    public IBiologicalProteoform BiologicalProteoform { get; }
    
    /// <summary>
    /// Any mass type other than Monoisotopic returns the stored average mass.
    /// </summary>
    public double GetMass(TopDownProteomics.Chemistry.MassType massType)
    {
        return massType == TopDownProteomics.Chemistry.MassType.Monoisotopic ? _monoMass : _avMass;
    }
}
