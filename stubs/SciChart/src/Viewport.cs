// Stand-in for SciChart's viewport managers (SciChart.Charting.ViewportManagers): attached to a surface, they
// zoom its axes to the data, count update suspensions, and queue work on the surface's dispatcher.
using System;
using System.Windows.Threading;
using SciChart.Charting.Visuals;
using SciChart.Core.Framework;
using SciChart.Data.Model;

namespace SciChart.Core.Framework
{
    /// <summary>Dispatcher priority of queued viewport work.</summary>
    public enum DispatchPriority
    {
        Render,
        Background
    }
}

namespace SciChart.Charting.ViewportManagers
{
    public interface IViewportManager
    {
        /// <summary>True inside a SuspendUpdates scope, and while no surface is attached.</summary>
        bool IsSuspended { get; }

        void AttachSciChartSurface(ISciChartSurface surface);

        IDisposable SuspendUpdates();

        void InvalidateParentSurface(RangeMode rangeMode);

        void ZoomExtents();

        void AnimateZoomExtents(TimeSpan duration);

        void AnimateZoomExtentsY(TimeSpan duration);

        void BeginInvoke(Action action, DispatchPriority priority = DispatchPriority.Background);
    }

    public class DefaultViewportManager : IViewportManager
    {
        private int _suspendCount;

        public ISciChartSurface ParentSurface { get; private set; }

        public bool IsSuspended => _suspendCount > 0 || ParentSurface is null;

        public void AttachSciChartSurface(ISciChartSurface surface) => ParentSurface = surface;

        /// <summary>Marks the manager suspended until the returned scope is disposed.</summary>
        public IDisposable SuspendUpdates()
        {
            _suspendCount++;
            return new Resume(this);
        }

        public void InvalidateParentSurface(RangeMode rangeMode)
        {
            if (rangeMode == RangeMode.ZoomToFit)
            {
                ZoomExtents();
            }
        }

        public void ZoomExtents() => ParentSurface?.ZoomExtents();

        /// <summary>Zooms at once: nothing is drawn to animate.</summary>
        public void AnimateZoomExtents(TimeSpan duration) => ZoomExtents();

        /// <summary>Zooms the Y axes to their data at once.</summary>
        public void AnimateZoomExtentsY(TimeSpan duration)
        {
            foreach (var axis in ParentSurface?.YAxes ?? new Visuals.Axes.AxisCollection())
            {
                var range = axis.GetMaximumRange();
                if (range.IsDefined)
                {
                    axis.VisibleRange = range;
                }
            }
        }

        public void BeginInvoke(Action action, DispatchPriority priority = DispatchPriority.Background)
        {
            var dispatcher = (ParentSurface as System.Windows.DependencyObject)?.Dispatcher
                ?? System.Windows.Application.Current?.Dispatcher;
            if (dispatcher is null)
            {
                action();
                return;
            }

            dispatcher.BeginInvoke(action, priority == DispatchPriority.Render ? DispatcherPriority.Render : DispatcherPriority.Background);
        }

        private sealed class Resume : IDisposable
        {
            private DefaultViewportManager _owner;

            public Resume(DefaultViewportManager owner) => _owner = owner;

            public void Dispose()
            {
                if (_owner is not null)
                {
                    _owner._suspendCount--;
                    _owner = null;
                }
            }
        }
    }
}
