/*
 * Compare window whose two handlers export the embedded spectrum chart as a PNG, with or without a
 * background.
 */
using System.Windows;

namespace Welveza.Oso.Dialogs;

public partial class CompareDialog
{
    public CompareDialog()
        {
        InitializeComponent();
        }

    private void ExportBackgroundPng( object sender, RoutedEventArgs e )
        {
        // Both handlers call ExportPng and differ only in the flag they pass.
        UtilityService.Service.ExportPng( spectrum.GetChart(), true );

        }

    private void ExportNoBackgroundPng( object sender, RoutedEventArgs e )
        {
        UtilityService.Service.ExportPng( spectrum.GetChart(), false );
        }
    }
