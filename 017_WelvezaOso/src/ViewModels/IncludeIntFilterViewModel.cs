/*
 * Declares no members of its own, so it behaves like IncludeFilterViewModel apart from its type.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SciChart.Charting.Visuals.Annotations;

namespace Welveza.Oso.ViewModels
{
    public class IncludeIntFilterViewModel : IncludeFilterViewModel
    {

    }
}
