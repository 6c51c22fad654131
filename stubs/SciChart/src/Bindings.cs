// Stand-in for SciChart's MVVM binding markup extensions (SeriesBinding, AxesBinding, AnnotationsBinding): each binds
// a surface's series, Y axes or annotations to the collection of view models at a path of its DataContext, and keeps
// the surface's collection in step with that collection's changes. Series and annotations take the state of their view
// model by property name (now and on each change); axes take the view model as DataContext and the style its StyleKey
// names (found from the surface, whose logical children they are). Nothing is drawn.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;

namespace SciChart.Charting.Visuals
{
    /// <summary>A binding to a collection of view models whose converter makes the surface's collection from it.</summary>
    public abstract class ViewModelCollectionBinding : MarkupExtension, IValueConverter
    {
        protected ViewModelCollectionBinding(string path)
        {
            Path = path;
        }

        public string Path { get; set; }

        /// <summary>Binds the path on the DataContext through this converter.</summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
            => new Binding(Path) { Converter = this }.ProvideValue(serviceProvider);

        /// <summary>One surface element per view model, in the same order, kept so as the view models come and go.</summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var target = CreateCollection();
            if (value is not IEnumerable viewModels)
            {
                return target;
            }

            void Reset()
            {
                target.Clear();
                foreach (var viewModel in viewModels)
                {
                    target.Add(Create(viewModel));
                }
            }

            Reset();
            if (viewModels is INotifyCollectionChanged changing)
            {
                changing.CollectionChanged += (s, e) =>
                {
                    if (e.Action == NotifyCollectionChangedAction.Reset)
                    {
                        Reset();
                        return;
                    }

                    for (int i = 0; i < (e.OldItems?.Count ?? 0); i++)
                    {
                        target.RemoveAt(e.OldStartingIndex);
                    }

                    for (int i = 0; i < (e.NewItems?.Count ?? 0); i++)
                    {
                        target.Insert(e.NewStartingIndex + i, Create(e.NewItems[i]));
                    }
                };
            }

            return target;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();

        protected abstract IList CreateCollection();

        protected abstract object Create(object viewModel);

        /// <summary>Gives the element each view-model property it has under the same name and type, now and on each change.</summary>
        protected static FrameworkElement Mirror(FrameworkElement element, object viewModel)
        {
            void Copy(string name)
            {
                foreach (var from in viewModel.GetType().GetProperties())
                {
                    var to = element.GetType().GetProperty(from.Name);
                    if ((name is null || name == from.Name) && to?.SetMethod is { IsPublic: true }
                        && to.PropertyType.IsAssignableFrom(from.PropertyType))
                    {
                        to.SetValue(element, from.GetValue(viewModel));
                    }
                }
            }

            element.DataContext = viewModel;
            Copy(null);
            if (viewModel is INotifyPropertyChanged changing)
            {
                changing.PropertyChanged += (s, e) =>
                {
                    if (element.CheckAccess())
                    {
                        Copy(e.PropertyName);
                    }
                    else
                    {
                        element.Dispatcher.InvokeAsync(() => Copy(e.PropertyName));
                    }
                };
            }

            return element;
        }
    }

    /// <summary>RenderableSeries="{s:SeriesBinding Path}": series view models as renderable series.</summary>
    public class SeriesBinding : ViewModelCollectionBinding
    {
        public SeriesBinding(string path) : base(path)
        {
        }

        protected override IList CreateCollection() => new ObservableCollection<IRenderableSeries>();

        protected override object Create(object viewModel) => Mirror(viewModel switch
        {
            LineRenderableSeriesViewModel => new FastLineRenderableSeries(),
            MountainRenderableSeriesViewModel => new FastMountainRenderableSeries(),
            ColumnRenderableSeriesViewModel => new FastColumnRenderableSeries(),
            ImpulseRenderableSeriesViewModel => new FastImpulseRenderableSeries(),
            ErrorBarsRenderableSeriesViewModel => new FastErrorBarsRenderableSeries(),
            _ => new XyScatterRenderableSeries()
        }, viewModel);
    }

    /// <summary>YAxes="{s:AxesBinding Path}": axis view models as numeric axes.</summary>
    public class AxesBinding : ViewModelCollectionBinding
    {
        public AxesBinding(string path) : base(path)
        {
        }

        protected override IList CreateCollection() => new AxisCollection();

        protected override object Create(object viewModel)
        {
            var axis = new NumericAxis { DataContext = viewModel };
            if (viewModel is NumericAxisViewModel model)
            {
                axis.Id = model.Id;
                if (model.StyleKey is not null)
                {
                    axis.SetResourceReference(FrameworkElement.StyleProperty, model.StyleKey);
                }
            }

            return axis;
        }
    }

    /// <summary>Annotations="{s:AnnotationsBinding Path}": annotation view models as annotations.</summary>
    public class AnnotationsBinding : ViewModelCollectionBinding
    {
        public AnnotationsBinding(string path) : base(path)
        {
        }

        protected override IList CreateCollection() => new AnnotationCollection();

        protected override object Create(object viewModel) => Mirror(viewModel switch
        {
            BoxAnnotationViewModel => new BoxAnnotation(),
            TextAnnotationViewModel => new TextAnnotation(),
            LineArrowAnnotationViewModel => new LineArrowAnnotation(),
            VerticalLineAnnotationViewModel => new VerticalLineAnnotation(),
            _ => new LineAnnotation()
        }, viewModel);
    }
}
