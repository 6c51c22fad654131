/*
 * Contract for a front-page entry: its title, description, image, enabled state and the command
 * that carries it out.
 */
using System.Windows.Input;
using System.Windows.Media;

namespace Welveza.Oso
{
    public interface IFrontPageAction
    {
        string Title { get; }
        string Description { get; }
        bool IsEnabled { get; }
        ImageSource ImageSource { get; }
        ICommand ExecuteCommand { get; }
    }
}
