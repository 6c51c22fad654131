/*
 * Adds nothing to ExcludeFilterViewModel; the empty constructor only runs the base one.
 */
namespace Welveza.Oso.ViewModels;

public class ExcludeDoubleFilterViewModel : ExcludeFilterViewModel
{
    public ExcludeDoubleFilterViewModel()
    {
    }
}
