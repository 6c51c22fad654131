/*
 * Immutable event data reporting whether a control was selected or deselected, together with the
 * ControlIdentification of that control. Both values are set once in the constructor.
 */
using System;

namespace BrimerelFisher.CommonCore.MassSpecPlot.Controls
{
    public class ControlSelectedEventArgs : EventArgs
    {
        private readonly bool _selected;
        private readonly ControlIdentification _id;

        /// <summary>
        /// ControlSelectedEventArgs
        /// </summary>
        /// <param name="selected"></param>
        /// <param name="id"></param>
        public ControlSelectedEventArgs(bool selected, ControlIdentification id)
        {
            _selected = selected;
            // Only the reference is stored, so later changes to that ControlIdentification's Name,
            // Id or Type show through Id.
            _id = id;
        }

        /// <summary>
        /// Selected
        /// </summary>
        public bool Selected => _selected;

        /// <summary>
        /// Id
        /// </summary>
        public ControlIdentification Id => _id;
    }
}
