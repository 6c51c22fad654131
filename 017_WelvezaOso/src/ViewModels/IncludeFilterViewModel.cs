/*
 * Holds one include filter's identity, display text, ranges and box annotations, plus a Start and
 * End pair. Only Start and End raise property-changed notifications. The other members are plain
 * properties, so a view bound to them will not see later changes. Nothing here checks that Start
 * is at most End or relates them to Ranges.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SciChart.Charting.Visuals.Annotations;
using System;
using System.Collections.Generic;

namespace Welveza.Oso.ViewModels
{
    public class IncludeFilterViewModel : ObservableObject, IFilterViewModel
    {
        public string Id { get; set; }
        public string Type { get; set; }
        public bool IsIncludeFilter { get; set; }
        public string Name { get; set; }
        public string Display { get; set; }
        public List<Range> Ranges { get; set; }
        public List<BoxAnnotation> Annotations { get; set; }

        /// <summary>
        /// OnPropertyChanged receives this string, so it has to stay equal to the property name.
        /// </summary>
        public const string StartPropertyName = "Start";
        private double _start = 0;

        /// <summary>
        /// Gets/sets the value of the <see cref="Start"/> property.
        /// </summary>
        public double Start
        {
            get => _start;

            set
            {
                // Writing the same value returns before notifying, which avoids needless binding
                // updates.
                if (_start == value)
                {
                    return;
                }

                _start = value;

                OnPropertyChanged(StartPropertyName);
            }
        }
        public const string EndPropertyName = "End";
        private double _end = 0;

        /// <summary>
        /// Gets/sets the value of the <see cref="End"/> property.
        /// </summary>
        public double End
        {
            get => _end;

            set
            {
                // As with Start, only a real change of End reaches listeners.
                if (_end == value)
                {
                    return;
                }

                _end = value;

                OnPropertyChanged(EndPropertyName);
            }
        }
    }

}
