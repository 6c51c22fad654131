/*
 * Stores a fragmentation method as a FragmentationMethod row holding its id, description and PSI
 * controlled-vocabulary term. Wrap copies all three values from any IFragmentationMethod.
 */
using System;

using Welveza.MassSpectrometry;

using SQLite;

namespace Welveza.Dto;

[SQLite.Table("FragmentationMethod")]
[Serializable]
internal class FragmentationMethodDto : IFragmentationMethod
{
    public static FragmentationMethodDto Wrap(IFragmentationMethod method)
    {
        return new FragmentationMethodDto
        {
            Id = method.Id,
            Description = method.Description,
            PsiControlledVocabulary = method.PsiControlledVocabulary
        };
    }

    public string Id { get; set; }


    public string Description { get; set; }


    public string PsiControlledVocabulary { get; set; }
}
