using TopDownProteomics.Biochemistry;
using Welveza.Biochemistry;

namespace Welveza.IO.TDValidate;

/// <summary>
/// A modification identifier bound to the residue it sits on (null when it may sit on any).
/// </summary>
public interface ITargetedModificationIdentifier : IModificationIdentifier
{
    IResidue? Target { get; }
}
