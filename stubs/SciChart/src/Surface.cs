// Stand-in for SciChart's chart surface (SciChart.Charting.Visuals): a WPF Control that holds its axes,
// series, annotations, modifier and viewport manager (axes, series and modifier as logical children, so their XAML
// bindings see its DataContext), hands its mouse input to the modifier, and draws nothing.
// Export writes a blank image of the surface's size; licence loading does nothing and unlocks nothing.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.ViewportManagers;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Core;
using SciChart.Core.Utility.Mouse;

namespace SciChart.Charting.Visuals
{
    public interface ISciChartSurface
    {
        IAxis XAxis { get; set; }

        IAxis YAxis { get; set; }

        AxisCollection YAxes { get; }

        ObservableCollection<IRenderableSeries> RenderableSeries { get; }

        AnnotationCollection Annotations { get; set; }

        /// <summary>Sets every axis to the full range of its data.</summary>
        void ZoomExtents();
    }

    public class SciChartSurface : Control, ISciChartSurface
    {
        public static readonly DependencyProperty XAxisProperty = DependencyProperty.Register(
            nameof(XAxis), typeof(IAxis), typeof(SciChartSurface),
            new PropertyMetadata(null, (d, e) => ((SciChartSurface)d).OnAxisChanged(e, true)));

        public static readonly DependencyProperty YAxisProperty = DependencyProperty.Register(
            nameof(YAxis), typeof(IAxis), typeof(SciChartSurface),
            new PropertyMetadata(null, (d, e) => ((SciChartSurface)d).OnAxisChanged(e, false)));

        public static readonly DependencyProperty YAxesProperty = DependencyProperty.Register(
            nameof(YAxes), typeof(AxisCollection), typeof(SciChartSurface),
            new PropertyMetadata(null, (d, e) => ((SciChartSurface)d).OnCollectionChanged(e, ((SciChartSurface)d).OnYAxesChanged)));

        public static readonly DependencyProperty RenderableSeriesProperty = DependencyProperty.Register(
            nameof(RenderableSeries), typeof(ObservableCollection<IRenderableSeries>), typeof(SciChartSurface),
            new PropertyMetadata(null, (d, e) => ((SciChartSurface)d).OnCollectionChanged(e, ((SciChartSurface)d).OnRenderableSeriesChanged)));

        public static readonly DependencyProperty AnnotationsProperty = DependencyProperty.Register(
            nameof(Annotations), typeof(AnnotationCollection), typeof(SciChartSurface), new PropertyMetadata(null));

        public static readonly DependencyProperty ChartModifierProperty = DependencyProperty.Register(
            nameof(ChartModifier), typeof(ChartModifierBase), typeof(SciChartSurface),
            new PropertyMetadata(null, (d, e) => ((SciChartSurface)d).OnChartModifierChanged(e)));

        public static readonly DependencyProperty ViewportManagerProperty = DependencyProperty.Register(
            nameof(ViewportManager), typeof(IViewportManager), typeof(SciChartSurface),
            new PropertyMetadata(null, (d, e) => (e.NewValue as IViewportManager)?.AttachSciChartSurface((SciChartSurface)d)));

        public SciChartSurface()
        {
            YAxes = new AxisCollection();
            RenderableSeries = new ObservableCollection<IRenderableSeries>();
            ModifierSurface = new ChartModifierSurface();
        }

        public IAxis XAxis
        {
            get => (IAxis)GetValue(XAxisProperty);
            set => SetValue(XAxisProperty, value);
        }

        public IAxis YAxis
        {
            get => (IAxis)GetValue(YAxisProperty);
            set => SetValue(YAxisProperty, value);
        }

        /// <summary>Replaced by a binding (AxesBinding) or filled in place.</summary>
        public AxisCollection YAxes
        {
            get => (AxisCollection)GetValue(YAxesProperty);
            set => SetValue(YAxesProperty, value);
        }

        /// <summary>Replaced by a binding (SeriesBinding or a collection of series) or filled in place.</summary>
        public ObservableCollection<IRenderableSeries> RenderableSeries
        {
            get => (ObservableCollection<IRenderableSeries>)GetValue(RenderableSeriesProperty);
            set => SetValue(RenderableSeriesProperty, value);
        }

        /// <summary>Null until one is set.</summary>
        public AnnotationCollection Annotations
        {
            get => (AnnotationCollection)GetValue(AnnotationsProperty);
            set => SetValue(AnnotationsProperty, value);
        }

        public ChartModifierBase ChartModifier
        {
            get => (ChartModifierBase)GetValue(ChartModifierProperty);
            set => SetValue(ChartModifierProperty, value);
        }

        public IViewportManager ViewportManager
        {
            get => (IViewportManager)GetValue(ViewportManagerProperty);
            set => SetValue(ViewportManagerProperty, value);
        }

        /// <summary>The canvas modifiers draw their reticules on; nothing is rendered from it.</summary>
        public ChartModifierSurface ModifierSurface { get; }

        /// <summary>Accepts the key and ignores it: the stand-in has nothing to unlock.</summary>
        public static void SetRuntimeLicenseKey(string key)
        {
        }

        public void ZoomExtents()
        {
            foreach (var axis in YAxes.Prepend(XAxis))
            {
                var range = axis?.GetMaximumRange();
                if (range is not null && range.IsDefined)
                {
                    axis.VisibleRange = range;
                }
            }
        }

        /// <summary>Fills the surface with a transparent rectangle, so it takes mouse input while showing nothing.</summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));
        }

        /// <summary>Writes a blank image (or empty XPS) of the surface's size: the stand-in draws nothing.</summary>
        public void ExportToFile(string fileName, ExportType exportType, bool useXamlRenderSurface)
        {
            using var file = File.Create(fileName);
            ExportToStream(exportType, useXamlRenderSurface).CopyTo(file);
        }

        /// <summary>A blank image (or empty XPS) of the surface's size, from the start: the stand-in draws nothing.</summary>
        public Stream ExportToStream(ExportType exportType, bool useXamlRenderSurface)
        {
            var stream = new MemoryStream();
            Write(stream, exportType);
            // ToArray still works once the XPS package has closed the stream.
            return new MemoryStream(stream.ToArray());
        }

        private void Write(Stream stream, ExportType exportType)
        {
            int width = Math.Max(1, (int)Math.Ceiling(ActualWidth));
            int height = Math.Max(1, (int)Math.Ceiling(ActualHeight));
            if (exportType == ExportType.Xps)
            {
                using var package = System.IO.Packaging.Package.Open(stream, FileMode.Create, FileAccess.ReadWrite);
                using var document = new System.Windows.Xps.Packaging.XpsDocument(package);
                var page = new FixedPage { Width = width, Height = height };
                var content = new PageContent();
                ((System.Windows.Markup.IAddChild)content).AddChild(page);
                var fixedDocument = new FixedDocument();
                fixedDocument.Pages.Add(content);
                System.Windows.Xps.Packaging.XpsDocument.CreateXpsDocumentWriter(document).Write(fixedDocument);
                return;
            }

            var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            BitmapEncoder encoder = exportType switch
            {
                ExportType.Bmp => new BmpBitmapEncoder(),
                ExportType.Jpeg => new JpegBitmapEncoder(),
                _ => new PngBitmapEncoder()
            };
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            encoder.Save(stream);
        }

        private void OnAxisChanged(DependencyPropertyChangedEventArgs e, bool isXAxis)
        {
            if (isXAxis)
            {
                Adopt(new[] { e.OldValue }, new[] { e.NewValue });
            }

            if (e.NewValue is IAxis axis)
            {
                axis.IsXAxis = isXAxis;
                axis.ParentSurface = this;
            }

            if (!isXAxis)
            {
                if (e.OldValue is IAxis old)
                {
                    YAxes.Remove(old);
                }

                if (e.NewValue is IAxis added && !YAxes.Contains(added))
                {
                    YAxes.Insert(0, added);
                }
            }
        }

        private void OnChartModifierChanged(DependencyPropertyChangedEventArgs e)
        {
            Adopt(new[] { e.OldValue }, new[] { e.NewValue });
            if (e.OldValue is ChartModifierBase old)
            {
                old.OnDetached();
                old.ParentSurface = null;
            }

            if (e.NewValue is ChartModifierBase modifier)
            {
                modifier.ParentSurface = this;
                modifier.OnAttached();
            }
        }

        /// <summary>Moves the change handler from the old collection to the new one and hands it the new one's items.</summary>
        private void OnCollectionChanged(DependencyPropertyChangedEventArgs e, NotifyCollectionChangedEventHandler handler)
        {
            if (e.OldValue is INotifyCollectionChanged old)
            {
                old.CollectionChanged -= handler;
                handler(old, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, ((System.Collections.IList)old).Cast<object>().ToList()));
            }

            if (e.NewValue is INotifyCollectionChanged added)
            {
                added.CollectionChanged += handler;
                handler(added, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, ((System.Collections.IList)added).Cast<object>().ToList()));
            }
        }

        private void OnYAxesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Adopt(e.OldItems, e.NewItems);
            foreach (var axis in e.NewItems?.OfType<IAxis>() ?? Enumerable.Empty<IAxis>())
            {
                axis.ParentSurface = this;
            }
        }

        private void OnRenderableSeriesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Adopt(e.OldItems, e.NewItems);
            foreach (var series in e.NewItems?.OfType<IRenderableSeries>() ?? Enumerable.Empty<IRenderableSeries>())
            {
                series.ParentSurface = this;
            }
        }

        /// <summary>Takes added elements as logical children (so XAML bindings on them see the surface's DataContext) and lets removed ones go.</summary>
        private void Adopt(System.Collections.IEnumerable removed, System.Collections.IEnumerable added)
        {
            foreach (var element in removed?.OfType<FrameworkElement>().Where(x => x.Parent == this) ?? Enumerable.Empty<FrameworkElement>())
            {
                RemoveLogicalChild(element);
            }

            foreach (var element in added?.OfType<FrameworkElement>().Where(x => x.Parent is null) ?? Enumerable.Empty<FrameworkElement>())
            {
                AddLogicalChild(element);
            }
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            e.Handled |= Forward(e, (m, args) => m.OnModifierMouseDown(args), ToMouseButtons(e.ChangedButton));
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            e.Handled |= Forward(e, (m, args) => m.OnModifierMouseMove(args), MouseButtons.None);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            e.Handled |= Forward(e, (m, args) => m.OnModifierMouseUp(args), ToMouseButtons(e.ChangedButton));
        }

        private bool Forward(MouseEventArgs e, Action<ChartModifierBase, ModifierMouseArgs> handler, MouseButtons buttons)
        {
            if (ChartModifier is null)
            {
                return false;
            }

            var modifier = MouseModifier.None;
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift)) modifier |= MouseModifier.Shift;
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control)) modifier |= MouseModifier.Ctrl;
            var args = new ModifierMouseArgs(e.GetPosition(this), buttons, modifier, true);
            handler(ChartModifier, args);
            return args.Handled;
        }

        private static MouseButtons ToMouseButtons(MouseButton button) => button switch
        {
            MouseButton.Left => MouseButtons.Left,
            MouseButton.Middle => MouseButtons.Middle,
            MouseButton.Right => MouseButtons.Right,
            _ => MouseButtons.None
        };
    }

    /// <summary>The canvas over the plot area that modifiers place their reticules on.</summary>
    public class ChartModifierSurface : Canvas
    {
        /// <summary>This canvas's bounds in the coordinates of another element (its own size when they are not connected).</summary>
        public Rect GetBoundsRelativeTo(UIElement relativeTo)
        {
            var bounds = new Rect(0, 0, ActualWidth, ActualHeight);
            if (relativeTo is not null && relativeTo != this && PresentationSource.FromVisual(this) is not null
                && PresentationSource.FromVisual(relativeTo) is not null)
            {
                return TransformToVisual(relativeTo).TransformBounds(bounds);
            }

            return bounds;
        }
    }

    /// <summary>Loads the chart libraries: the stand-in has none to load and no licence to check.</summary>
    public static class SciChart2DInitializer
    {
        public static Task LoadLibrariesAndLicenseAsync(string licenseKey) => Task.CompletedTask;
    }
}

namespace SciChart.Core
{
    /// <summary>The file format of an exported chart.</summary>
    public enum ExportType
    {
        Png,
        Bmp,
        Jpeg,
        Xps
    }
}
