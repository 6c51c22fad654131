/*
 * Code-behind that only loads the control's XAML content, with no logic of its own.
 */
using System.Windows.Controls;


namespace Welveza.Oso.Viewers
{
    public partial class DeconViewer : UserControl
    {

        public DeconViewer()
        {
            InitializeComponent();
        }


    }
}
