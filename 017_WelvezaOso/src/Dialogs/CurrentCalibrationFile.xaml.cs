/*
 * Dialog code-behind whose only work is loading its XAML-defined content.
 */
using System.Windows;

namespace Welveza.Oso.Dialogs;

public partial class CurrentCalibrationFile
{
	public CurrentCalibrationFile()
    {
		InitializeComponent();

	}

}
