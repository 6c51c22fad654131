/*
 * Code-behind for an About window whose hyperlink clicks open outside the window instead of
 * navigating within it.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;

namespace Welveza.Oso.Dialogs;

public partial class AboutDialog
{
    public AboutDialog()
        {
        InitializeComponent();
        }

    private void Hyperlink_OnRequestNavigate( object sender, RequestNavigateEventArgs e )
        {
        // UseShellExecute lets the operating system open the URI in its default handler.
        Process.Start( new ProcessStartInfo( e.Uri.AbsoluteUri ) { UseShellExecute = true } );

        e.Handled = true;
        }
    }
