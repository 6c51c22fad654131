/*
 * Holds the state of a tools tab: a relay command created by the full constructor and an array of
 * spectral ions that views can bind to. The array setter raises a change notification only when a
 * different array reference is assigned.
 */
using CommunityToolkit.Mvvm.Input;
using Welveza.Oso.Viewers;

using Serilog;
using System.Windows;
using System.Windows.Controls;
using Syncfusion.UI.Xaml.Grid;
using Welveza.Windows;
using Welveza.Oso.Dialogs;
using CommunityToolkit.Mvvm.ComponentModel;
using Syncfusion.Windows.Shared;
using SciChart.Charting.Visuals;

using Generic = System.Collections.Generic;
using SciCh = SciChart.Charting.Model.DataSeries;

using MathNet.Numerics;
using SciChart.Charting.Model.ChartSeries;
using Syncfusion.UI.Xaml.Grid.ScrollAxis;
using SciChart.Charting.Model.ChartData;
using SciChart.Core.Model.Render;
using Syncfusion.UI.Xaml.Grid.Helpers;
using SciChart.Charting.Visuals.Annotations;
using Welveza.Oso.ViewModels;
using Welveza.I2MS.ChargeAssignment;
using Welveza.I2MS;


namespace Welveza.Oso.ViewModels
{
    public class ToolsTabViewModel : ChildObservableObject
    {

        public const string CachedIonsPropertyName = "CachedIons";
        private ISpectralIon[] _CachedIons;



        /// <summary>
        /// Passes a null main view model to the base. It does not call InitializeCommands, so
        /// CompareSpectraCommand stays null when an instance is built this way.
        /// </summary>
        public ToolsTabViewModel()
    : base(null, "Test Tools", "")
        {

        }
        public ToolsTabViewModel(
            MainViewModel mainViewModel,
            string tabName,
            string imageSource)
            : base(mainViewModel, tabName, imageSource)
        {

            InitializeCommands();


        }

        private void InitializeCommands()
        {




            CompareSpectraCommand = new RelayCommand(CompareSpectraCommandAux);



        }

        public RelayCommand CompareSpectraCommand { get; set; }
        private async void CompareSpectraCommandAux()
        {
        }
        public ISpectralIon[] CachedIons
        {
            get
            {
                return _CachedIons;
            }
            set
            {
                // This is a reference comparison. Reassigning the same array after changing its
                // contents raises no notification, while a new array with equal contents does.
                if (_CachedIons != value)
                {
                    _CachedIons = value;
                    OnPropertyChanged(CachedIonsPropertyName);
                }
            }
        }




    }
}
