/*
 * Bundles a title, description and image with a callback, and exposes the callback as a
 * RelayCommand built without a can-execute check.
 */
using CommunityToolkit.Mvvm.Input;
using System;
using System.Windows.Input;
using System.Windows.Media;

namespace Welveza.Oso
{
    public class FrontPageAction : IFrontPageAction
    {
        public FrontPageAction(string title, string description, ImageSource imageSource, Action action)
        {
            Title = title;
            Description = description;
            ImageSource = imageSource;
            ExecuteCommand = new RelayCommand(action);
        }
        public string Title { get; }

        public string Description { get; }

        /// <summary>
        /// Always true; no instance can report itself disabled.
        /// </summary>
        public bool IsEnabled => true;

        public ImageSource ImageSource { get; }

        public ICommand ExecuteCommand { get; }
    }
}
