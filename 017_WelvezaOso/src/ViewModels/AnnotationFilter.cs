/*
 * Holds one X/Y point as a record, so two instances with equal coordinates compare equal.
 */
namespace Welveza.Oso.ViewModels
{
    public record AnnotationFilter(float FirstX, float FirstY)
    {

    }
}
