using System;
using System.Collections.Generic;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Manages the undo and redo states for a generic plot 
    /// </summary>
    internal class UndoManager<T> where T : class, ICloneable
    {
        /// <summary>
        /// Holds clones of earlier plot states; the top is the most recent recorded state.
        /// </summary>
        private readonly Stack<T> _undo = new Stack<T>();

        private readonly Stack<T> _redo = new Stack<T>();

        /// <summary>
        /// Determines whether manage is enabled or not.
        /// </summary>
        public bool Enable { get; set; }

        /// <summary>
        /// Number of plots that can be undone
        /// </summary>
        public int UndoCount
        {
            get
            {
                return _undo.Count;
            }
        }

        /// <summary>
        /// Number of plots that can be redone
        /// </summary>
        public int RedoCount
        {
            get
            {
                return _redo.Count;
            }
        }

        /// <summary>
        /// The state currently shown. UnDo and ReDo replace it with a popped state, so callers must
        /// use the returned plot.
        /// </summary>
        private T _plot;

        /// <summary>
        /// Initializes a new instance of the <see cref="UndoManager{T}"/> class.
        /// </summary>
        /// <param name="plot">The plot.</param>
        public UndoManager(T plot)
        {
            this._plot = plot;
        }

        /// <summary>
        /// Records the plot state. The plot passed will be the plot that is undone.
        /// </summary>
        /// <param name="plot">The plot to undo.</param>
        private void Do(T plot)
        {
            if (plot != null)
            {
                // A new recorded state discards every redo state, since they branch from an older
                // history.
                if (_redo.Count > 0)
                {
                    _redo.Clear();
                }
                // Contains uses reference equality unless T overrides Equals, so only the same
                // instance is skipped, not an equal copy.
                if (!_undo.Contains(plot))
                {
                    _undo.Push(plot);
                }
            }
        }

        /// <summary>
        /// Records the plot state. The plot this manager is managing will be 
        /// the one that is undone.
        /// The plot must be clonnable.
        /// </summary>
        public void Do()
        {
            if (Enable && _plot != null)
            {
                // Records a clone, so later edits to the managed plot do not change the saved
                // state. A Clone that returns a different type yields null here and nothing is
                // recorded.
                T newPlot = _plot.Clone() as T;
                if (newPlot != null)
                {
                    Do(newPlot);
                }
            }
        }

        /// <summary>
        /// Returns the previous undone plot. The last plot is put in the redo stack
        /// </summary>
        /// <returns>The previously undone plot</returns>
        public T UnDo()
        {
            T result = null;
            if (Enable && _undo.Count > 0)
            {
                // On the first undo after recording, the live plot is saved on the redo stack so
                // ReDo can return to it.
                if (_redo.Count == 0 && !_undo.Contains(_plot))
                {
                    _redo.Push(_plot);
                }
                // When the top undo entry is the current plot, it is moved to redo first;
                // otherwise undo would return the plot already shown.
                if (_undo.Peek() == _plot && !_redo.Contains(_undo.Peek()))
                {
                    _redo.Push(_undo.Pop());
                }
                // The check is repeated because the move above may have emptied the undo stack;
                // then null is returned and the plot stays unchanged.
                if (_undo.Count > 0)
                {
                    _plot = _undo.Pop();
                    if (!_redo.Contains(_plot))
                    {
                        _redo.Push(_plot);
                    }
                    result = _plot;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the last redo plot. The last plot is put in the undo stack
        /// </summary>
        /// <returns>The last redo plot</returns>
        public T ReDo()
        {
            T result = null;
            if (Enable && _redo.Count > 0)
            {
                // Mirrors UnDo: the current plot on top of redo is moved back to undo so ReDo
                // returns a different state.
                if (_redo.Peek() == _plot && !_undo.Contains(_redo.Peek()))
                {
                    _undo.Push(_redo.Pop());
                }
                if (_redo.Count > 0)
                {
                    _plot = _redo.Pop();
                    if (!_undo.Contains(_plot))
                    {
                        _undo.Push(_plot);
                    }
                    result = _plot;
                }
            }
            return result;
        }

        /// <summary>
        /// Clears the unDo and reDo stack.
        /// </summary>
        public void ClearUnDoRedo()
        {
            // Enable is left unchanged, and so is the current plot.
            _redo.Clear();
            _undo.Clear();
        }
    }
}
