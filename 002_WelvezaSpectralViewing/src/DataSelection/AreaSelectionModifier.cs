using SciChart.Charting.ChartModifiers;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

namespace Welveza.SpectralViewing.DataSelection;

/// <summary>
/// Selects an x-range by dragging with the ExecuteOn button (a Control press is left to the
/// data-point selection) and, on release, raises AreaSelectionChanged with the range's bounds in
/// data units. A release without a drag gives equal bounds, which clears the selection.
/// </summary>
public class AreaSelectionModifier : ChartModifierBase
{
    public static readonly DependencyProperty SelectionPolygonStyleProperty = DependencyProperty.Register(
        nameof(SelectionPolygonStyle), typeof(Style), typeof(AreaSelectionModifier), new PropertyMetadata(null));

    private Rectangle? _rectangle;
    private Point _startPoint;

    public event EventHandler<AreaSelectionChangedEventArgs>? AreaSelectionChanged;

    public Style SelectionPolygonStyle
    {
        get => (Style)GetValue(SelectionPolygonStyleProperty);
        set => SetValue(SelectionPolygonStyleProperty, value);
    }

    public override void OnModifierMouseDown(ModifierMouseArgs e)
    {
        if (!IsEnabled || _rectangle is not null || ModifierSurface is null
            || !MatchesExecuteOn(e.MouseButtons, ExecuteOn) || Keyboard.Modifiers == ModifierKeys.Control)
        {
            return;
        }

        _startPoint = GetPointRelativeTo(e.MousePoint, ModifierSurface);
        _rectangle = new Rectangle { Style = SelectionPolygonStyle };
        SetReticulePosition(_startPoint);
        ModifierSurface.Children.Add(_rectangle);
        if (e.IsMaster)
        {
            ModifierSurface.CaptureMouse();
        }

        e.Handled = true;
    }

    public override void OnModifierMouseMove(ModifierMouseArgs e)
    {
        if (_rectangle is not null)
        {
            SetReticulePosition(GetPointRelativeTo(e.MousePoint, ModifierSurface));
            e.Handled = true;
        }
    }

    public override void OnModifierMouseUp(ModifierMouseArgs e)
    {
        if (_rectangle is null || !MatchesExecuteOn(e.MouseButtons, ExecuteOn))
        {
            return;
        }

        var endPoint = GetPointRelativeTo(e.MousePoint, ModifierSurface);
        ModifierSurface.Children.Remove(_rectangle);
        _rectangle = null;
        if (e.IsMaster)
        {
            ModifierSurface.ReleaseMouseCapture();
        }

        // The pixel bounds become data values here, so a later zoom does not move the selection.
        var selection = new AreaSelection(ParentSurface);
        selection.SetSelectionRect(_startPoint.X, endPoint.X - _startPoint.X);
        if (selection.X1 is double x1 && selection.X2 is double x2)
        {
            AreaSelectionChanged?.Invoke(this, new AreaSelectionChangedEventArgs(x1, x2));
        }

        e.Handled = true;
    }

    /// <summary>
    /// The reticule spans the full height between the start and the current x.
    /// </summary>
    private void SetReticulePosition(Point point)
    {
        Canvas.SetLeft(_rectangle, Math.Min(_startPoint.X, point.X));
        Canvas.SetTop(_rectangle, 0);
        _rectangle!.Width = Math.Abs(point.X - _startPoint.X);
        _rectangle.Height = ModifierSurface.ActualHeight;
    }
}

/// <summary>
/// The selected x-range in data units: X1 where the drag started, X2 where it ended.
/// </summary>
public class AreaSelectionChangedEventArgs(double x1, double x2) : EventArgs
{
    public double X1 { get; } = x1;

    public double X2 { get; } = x2;
}
