/*
 * Names five protein evidence levels.
 */
namespace Welveza.IO.UniProt
{
    public enum UniprotProteinEvidence
    {
        /// <summary>
        /// Numbering starts at 1, so Uncertain is 5 and the default 0 has no name.
        /// </summary>
        EvidenceAtProteinLevel = 1,
        EvidenceAtTranscriptLevel,
        InferredFromHomology,
        Predicted,
        Uncertain
    }
}
