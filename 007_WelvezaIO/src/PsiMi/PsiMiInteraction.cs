/*
 * Holds one interaction: id, names, xref, type, participants, inline experiment descriptions or
 * referenced experiment ids, and attributes.
 */
using System.Collections.Generic;

namespace Welveza.IO.PsiMi;

public class PsiMiInteraction {
    public int Id { get; set; }

    public PsiMiNames Names { get; set; }

    public PsiMiCrossReference CrossReference { get; set; }

    public PsiMiNamesCrossReference InteractionType { get; set; }

    public ICollection<PsiMiParticipant> Participants { get; set; }

    public ICollection<PsiMiExperimentDescription> ExperimentDescriptions { get; set; }

    /// <summary>
    /// Ids taken from experimentRef elements, in document order.
    /// </summary>
    public ICollection<int> ExperimentReferences { get; set; }

    public ICollection<PsiMiAttribute> Attributes { get; set; }
}
