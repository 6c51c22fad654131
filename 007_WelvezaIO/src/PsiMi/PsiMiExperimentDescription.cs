/*
 * Describes one experiment with its id, names, references, host organisms, detection and
 * identification methods as names and xref pairs, and attributes.
 */
using System.Collections.Generic;

namespace Welveza.IO.PsiMi;

public class PsiMiExperimentDescription {
    /// <summary>
    /// Is 0 when the id attribute is missing.
    /// </summary>
    public int Id { get; set; }

    public PsiMiNames Names { get; set; }

    public PsiMiBibliographicReference BibliographicReference { get; set; }

    public PsiMiCrossReference CrossReference { get; set; }

    public ICollection<PsiMiOrganism> HostOrganisms { get; set; }

    public PsiMiNamesCrossReference InteractionDetectionMethod { get; set; }

    public PsiMiNamesCrossReference ParticipantIdentificationMethod { get; set; }

    public ICollection<PsiMiAttribute> Attributes { get; set; }
}
