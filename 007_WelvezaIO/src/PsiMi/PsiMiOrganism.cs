/*
 * Holds an organism's NCBI taxon id and names, plus optional cell type, compartment and tissue,
 * each with names, xref and attributes.
 */
namespace Welveza.IO.PsiMi;

public class PsiMiOrganism {
    public int NcbiTaxonId { get; set; }

    public PsiMiNames Names { get; set; }

    public PsiMiNamesCrossReferenceAttributes CellType { get; set; }

    public PsiMiNamesCrossReferenceAttributes Compartment { get; set; }

    public PsiMiNamesCrossReferenceAttributes Tissue { get; set; }
}
