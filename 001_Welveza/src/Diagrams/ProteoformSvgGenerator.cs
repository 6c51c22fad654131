/*
 * Builds an SVG sequence diagram of a proteoform. It turns fixed, residue and terminal
 * modifications into a list of highlights and passes that list, with the sequence and fragment
 * matches, to SvgGenerator. Fixed modifications are kept per residue symbol, so they must be added
 * through AddFixedModification before GetSvg is called. Each one gives a blue text background at
 * every position holding that residue. Other modifications get an orange box when they have no
 * modification set id; otherwise the box takes the colour of their resolved modification type.
 */
using System.Collections.Generic;
using System.Linq;
using Welveza.Results;
using TopDownProteomics.Biochemistry;
using Welveza.Biochemistry;
using Welveza.Proteomics;
using Welveza.Diagrams;

namespace Welveza.Diagrams;

public class ProteoformSvgGenerator
{
    private readonly Dictionary<char, IModification> _fixedModifications = [];

    public void AddFixedModification(IResidue aminoAcid, IModification modification)
    {
        // Dictionary.Add throws on a repeated residue symbol, so each residue can carry only one
        // fixed modification.
        _fixedModifications.Add(aminoAcid.Symbol, modification);
    }

    public string GetSvg(IChemicalProteoform proteoform, int aminoAcidsPerRow, IEnumerable<IMatchedTheoreticalFragment> matches, ICoreInformationProvider informationProvider)
    {
        return GetSvg(proteoform.Sequence, proteoform.Modifications, proteoform.NTerminalModification, proteoform.CTerminalModification, aminoAcidsPerRow, matches, informationProvider);
    }

    public string GetSvg(string seq, ICollection<IIndexedModificationIdentifier> modifications, IModificationIdentifier nTerminalModification, IModificationIdentifier cTerminalModification, int aminoAcidsPerRow, IEnumerable<IMatchedTheoreticalFragment> matches, ICoreInformationProvider informationProvider)
    {
        var generator = new SvgGenerator();

        var highlights = new List<SvgHighlight>();

        if (_fixedModifications.Count > 0)
        {
            for (int j = 0; j < seq.Length; j++)
            {
                if (_fixedModifications.ContainsKey(seq[j]))
                {
                    highlights.Add(new SvgHighlight(j, SvgHighlightType.TextBackground, "#00f", 1));
                }
            }
        }

        if (modifications != null)
        {
            // Highlights are appended in ascending index order, and two modifications on the same
            // index each add their own highlight.
            foreach (var mod in modifications.OrderBy(x => x.Index))
            {
                if (mod.ModificationSetId == null)
                {
                    highlights.Add(new SvgHighlight(mod.Index, SvgHighlightType.Box, "#ffa500", 1));
                }
                else
                {
                    var modification = informationProvider.GetModification(mod);

                    // A resolved modification whose type is null makes CreateHighlight throw
                    // TopDownException, which ends the whole GetSvg call.
                    highlights.Add(CreateHighlight(modification, mod.Index));
                }
            }
        }

        if (nTerminalModification != null)
        {
            // Index -1 and index seq.Length sit just outside residue positions 0 to Length-1,
            // which marks these highlights as N- and C-terminal.
            highlights.Add(GetHighlight(nTerminalModification, -1, informationProvider));
        }
        if (cTerminalModification != null)
        {
            highlights.Add(GetHighlight(cTerminalModification, seq.Length, informationProvider));
        }

        return generator.GetSvg(seq, aminoAcidsPerRow, matches, highlights);
    }

    private SvgHighlight GetHighlight(IModificationIdentifier mod, int index, ICoreInformationProvider informationProvider)
    {
        if (mod.ModificationSetId == null)
        {
            return new SvgHighlight(index, SvgHighlightType.Box, "#ffa500", 1);
        }

        var modification = informationProvider.GetModification(mod);
        return CreateHighlight(modification, index);
    }

    private SvgHighlight CreateHighlight(IModification modification, int index)
    {
        if (modification.ModificationType != null)
        {
            return new SvgHighlight(index, SvgHighlightType.Box, "#" + modification.ModificationType.Color, 1);
        }
        else
        {
            throw new TopDownException("Can't create highlight because modification doesn't have type set.");
        }
    }
}
