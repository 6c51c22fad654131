/*
 * Represents a contiguous slice of another candidate proteoform, from leftIndex to rightIndex
 * inclusive, with a mass supplied by the caller and not computed from the slice.
 */
using System;
using System.Collections.Generic;
using Welveza.Proteomics;
using Welveza.Scoring;
using Welveza.Scoring.Lambda;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;
using IResidue = TopDownProteomics.Biochemistry.IResidue;

namespace Welveza.Search;

public class SubCandidateProteoform : ICandidateProteoform
{
    public SubCandidateProteoform(ICandidateProteoform original, int leftIndex, int rightIndex, IDualMass mass)
    {
        _original = original;
        _leftIndex = leftIndex;
        _rightIndex = rightIndex;
        _chemicalProteoform = new SubChemicalProteoform(original.Proteoform, leftIndex, rightIndex, mass);
        // Must run after the original and index fields are set, since the slice reads them.
        Residues = CreateSubSequenceArray();
        _mass = mass;
    }

    private ICandidateProteoform _original;

    private int _leftIndex;
    private int _rightIndex;

    private IResultChemicalProteoform _chemicalProteoform;

    public IResultChemicalProteoform Proteoform => _chemicalProteoform;

    public Memory<IResidue> Residues { get; }

    private IDualMass _mass;

    public IDictionary<string, IUnitArea> UnitAreasByFragmentationMethod { get; set; }

    public double GetMass(MassType massType)
    {
        return _mass.GetMass(massType);
    }

    private Memory<IResidue> CreateSubSequenceArray()
    {
        // The range is inclusive, so leftIndex 2 and rightIndex 5 give four residues; Memory.Slice
        // shares the original's buffer without copying and throws if the range falls outside it.
        return _original.Residues.Slice( _leftIndex, _rightIndex - _leftIndex + 1 );
    }
}
