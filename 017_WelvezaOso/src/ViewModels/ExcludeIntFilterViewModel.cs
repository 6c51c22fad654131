/*
 * Adds no members to ExcludeFilterViewModel, so its Start and End stay doubles.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Welveza.Oso.ViewModels;

public class ExcludeIntFilterViewModel : ExcludeFilterViewModel
{
    public ExcludeIntFilterViewModel()
    {
    }
}
