/*
 * Holds the display data for one mass entry on a chart: a brush, the mass, area, ion count, share
 * of the total, a left and right limit stored both as values and as indices, and a box annotation
 * view model. Every settable property goes through SetProperty, so a bound view is told about each
 * change. Width has no field of its own; it is computed from the two limits, so each limit setter
 * also raises the change notice for Width.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Data.Model;
using System.Windows.Media;

namespace Welveza.Oso.ViewModels
{
    public class AavMassViewModel : ObservableObject
    {
        private Brush _color;
        private double _Mass;
        private double _AreaUnderCurve;
        private int _NumberOfIons;
        private double _PercentTotal;
        private double _LimitLeft;
        private double _LimitRight;
        /// <summary>
        /// The index limits are stored separately from LimitLeft and LimitRight, and nothing in
        /// this class keeps the two pairs in step.
        /// </summary>
        private int _LimitLeftIndex;
        private int _LimitRightIndex;
        private BoxAnnotationViewModel _BoxAnnotation;

        /// <summary>
        /// Assigns through the properties rather than the fields, so each value raises its change
        /// notice. NumberOfIons is not a parameter, so it stays 0 until it is set later.
        /// </summary>
        public AavMassViewModel(Brush color, double mass, double areaUnderCurve, 
            double percentTotal, double limitLeft, double limitRight, 
            int limitLeftIndex, int limitRightIndex, BoxAnnotationViewModel boxAnnotation)
        {
            Color = color;
            Mass = mass;
            AreaUnderCurve = areaUnderCurve;
            PercentTotal = percentTotal;
            LimitLeft = limitLeft;
            LimitRight = limitRight;
            LimitLeftIndex = limitLeftIndex;
            LimitRightIndex = limitRightIndex;
            BoxAnnotation = boxAnnotation;
        }

        public Brush Color
        {
            get { return _color; }
            set { SetProperty(ref _color, value, nameof(Color)); }
        }

        public double Mass
        {
            get { return _Mass; }
            set { SetProperty(ref _Mass, value, nameof(Mass)); }
        }

        /// <summary>
        /// Derived on every read: with LimitLeft 10.2 and LimitRight 10.8 it returns 0.6.
        /// </summary>
        public double Width => LimitRight - LimitLeft;

        public double AreaUnderCurve
        {
            get { return _AreaUnderCurve; }
            set { SetProperty(ref _AreaUnderCurve, value, nameof(AreaUnderCurve)); }
        }

        public int NumberOfIons
        {
            get { return _NumberOfIons; }
            set { SetProperty(ref _NumberOfIons, value, nameof(NumberOfIons)); }
        }

        public double PercentTotal
        {
            get { return _PercentTotal; }
            set { SetProperty(ref _PercentTotal, value, nameof(PercentTotal)); }
        }

        public double LimitLeft
        {
            get { return _LimitLeft; }
            set
            {
                SetProperty(ref _LimitLeft, value, nameof(LimitLeft));
                // Width has no setter, so its notice must be raised here. This happens even when
                // SetProperty found the value unchanged, because its result is not checked.
                OnPropertyChanged(nameof(Width));
            }
        }

        public double LimitRight
        {
            get { return _LimitRight; }
            set
            {
                SetProperty(ref _LimitRight, value, nameof(LimitRight));
                // Same reason as in LimitLeft: without this call, a view bound to Width would keep
                // the old width after the right limit moves.
                OnPropertyChanged(nameof(Width));
            }
        }

        public int LimitLeftIndex
        {
            get { return _LimitLeftIndex; }
            set { SetProperty(ref _LimitLeftIndex, value, nameof(LimitLeftIndex)); }
        }

        public int LimitRightIndex
        {
            get { return _LimitRightIndex; }
            set { SetProperty(ref _LimitRightIndex, value, nameof(LimitRightIndex)); }
        }

        public BoxAnnotationViewModel BoxAnnotation
        {
            get { return _BoxAnnotation; }
            set { SetProperty(ref _BoxAnnotation, value, nameof(BoxAnnotation)); }
        }
    }
}
