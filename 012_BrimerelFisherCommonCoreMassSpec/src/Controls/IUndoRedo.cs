namespace BrimerelFisher.CommonCore.MassSpecPlot.Controls
{
    /// <summary>
    /// An interface specific to Undo/Redo and the BaseControl
    /// </summary>
    internal interface IUndoRedo
    {
        /// <summary>
        /// Performs the Undoable action
        /// </summary>
        void Do();

        /// <summary>
        /// Undo the action
        /// </summary>
        void UnDo();

        /// <summary>
        /// ReDo the action
        /// </summary>
        void ReDo();

        /// <summary>
        /// Clears the Stack for UnDo/Redo
        /// </summary>
        void ClearUnDoRedo();
    }
}
