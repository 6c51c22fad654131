using Welveza.Biochemistry;
using Welveza.Diagrams;
using Welveza.Proteomics;
using Xunit;
using static Welveza.Tests.CoreInformationTests;

namespace Welveza.Tests;

public class DiagramTests
{
    [Fact]
    public void CoverageSvgMarksModifiedResidues()
    {
        var proteoform = new ChemicalProteoform("PEPTIDE");
        proteoform.AddModification(3, new ModificationIdentifier("Unimod", 21));

        var svg = new ProteoformSvgGenerator().GetSvg(proteoform, 10, null, Info);

        Assert.StartsWith("<svg", svg);
        Assert.EndsWith("</svg>", svg);
        Assert.Equal(7, svg.Split("fill=\"black\">").Length - 1);
        // Index 3 sits in column 4: x = 4 * 32 + 10 (label room) - 4, in the phosphorylation colour.
        Assert.Contains("<rect x=\"134\" y=\"12\"", svg);
        Assert.Contains("fill:#00f", svg);

        // With a full last row, a C-terminal modification stays on that row after the last
        // residue (column 8): x = 8 * 32 + 10 - 4.
        proteoform.CTerminalModification = new ModificationIdentifier("Unimod", 21);
        svg = new ProteoformSvgGenerator().GetSvg(proteoform, 7, null, Info);
        Assert.Contains("<rect x=\"262\" y=\"12\"", svg);
    }

    [Fact]
    public void VennCirclesOverlapInProportionToTheSharedItems()
    {
        var layout = VennLayout<int>.GetVennLayout(new VennSet<int>("a", new[] { 1, 2, 3, 4 }), new VennSet<int>("b", new[] { 3, 4, 5, 6 }));

        var circles = layout.VennCircles.ToArray();
        double r = circles[0].Radius, d = circles[1].Center.X - circles[0].Center.X;
        // Each circle's area is its share of the union (4 of 6); the lens of two equal circles is
        // 2 r^2 acos(d / 2r) - (d / 2) sqrt(4 r^2 - d^2) and must be the shared 2 of 6.
        Assert.Equal(4.0 / 6, Math.PI * r * r, 9);
        Assert.Equal(2.0 / 6, 2 * r * r * Math.Acos(d / (2 * r)) - d / 2 * Math.Sqrt(4 * r * r - d * d), 4);
        Assert.Equal(new[] { 3, 4 }, layout.VennRegions.Single(x => x.Include.Count() == 2).Objects.OrderBy(x => x));
    }
}
