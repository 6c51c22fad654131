/*
 * Contract for a filter view model: id and type, whether it is an include filter, its name, start
 * and end, its ranges, its display text and its chart box annotations.
 */
using SciChart.Charting.Visuals.Annotations;

using System;
using System.Collections.Generic;

namespace Welveza.Oso.ViewModels
{
    public interface IFilterViewModel
    {
        string Id { get; set; }
        string Type { get; set; }
        bool IsIncludeFilter { get; set; }
        string Name { get; }
        double Start { get; }
        double End { get; }
        string Display { get; set; }
        List<Range> Ranges { get; set; }
        List<BoxAnnotation> Annotations { get; set; }
    }
}
