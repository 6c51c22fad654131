/*
 * Describes a fragmentation method by id, description and PSI controlled-vocabulary term.
 */
namespace Welveza.MassSpectrometry
{
    public interface IFragmentationMethod
    {
        string Id { get; }
        string Description { get; }
        string PsiControlledVocabulary { get; }
    }
}
