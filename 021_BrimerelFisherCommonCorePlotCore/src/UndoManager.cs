namespace BrimerelFisher.CommonCore.PlotCore;

/// <summary>
/// Class extensions to specify a to-enable/disable undo/redo functionality. An undo/redo functionality interface essentially mimics
/// the version control systems like subversion, GIT etc. Similar to a version control system, an undo/redo stack contains markers to 'active changes',
/// which can form part of an undo/redo base. Undo/redo extension to 'active changes' could be _redo and _undo this implies that 'undo'
/// can implement a 'change' to a 'redo', which in turn can be implement as a 'redone' change. Usage of an undo/redo stack enable the ability to keep a log a changes
/// any time a change is made and enables one to revert back to a previous change.
/// </summary>
/// <seealso cref="ICloneable"/>
public class UndoManager<T> where T : class, ICloneable
{
    private T _activeInstance; // Could also be the undo base, or a change that already exists
    private readonly Stack<T> _redo = new Stack<T>(); // A stack of changes that can be re-done, and a child of a undo stack.
    private readonly Stack<T> _undo = new Stack<T>(); // A stack of change children

    /// <summary>
    /// Constructs an Undo/Redo stack skeleton and eventually stores the active/base change.
    /// </summary>
    /// <param name="activeInstance">Assuming this is the base.</param>
    public UndoManager(T activeInstance)
    {
        _activeInstance = activeInstance;
    }

    /// <summary>
    /// An undo/redo flag to enable the ability to keep the log a changes any time a change is made from the base change.
    ///</summary>
    public bool Enable { get; set; } = false;

    /// <summary>
    /// Similar to an Undo stack, a count  of 'changes' that can be re-done through an undo stack pop.
    /// </summary>
    public int RedoCount => _redo.Count;

    /// <summary>
    /// A count of the number of active changes in the undo stack.
    /// </summary>
    public int UndoCount => _undo.Count;

    /// <summary>
    /// Returns an array representation of non-ReDoable changes, basically any change that has an associated 'child'.
    /// The caller does not have access to these items and hence can not alter the 'active change', or the Undo stack.
    /// </summary>
    public T[] UndoItems => _undo.ToArray();

    /// <summary>
    /// An array representation of changes in the re-do queue
    /// </summary>
    public T[] RedoItems => _redo.ToArray();

    /// <summary>
    /// Flushes both Undo and Redo stacks.
    /// </summary>
    public void ClearUnDoRedo()
    {
        _redo.Clear();
        _undo.Clear();
    }

    /// <summary>
    /// This function can be called when a user requests a 'change', example is when the user makes a selection on the UI
    /// When this function is called, an undo tag is set to the last 'active', and the current change is marked as the a Redone item.
    /// The Undo operation pops off the last state from the redo stack and organizes it into an undo stack, and the 'reverted/Un-done'
    /// state is returned as an item that can be extracted by the calling routine. ReDo - Performs the inverse operation of Undo,
    /// by marking an un-done item as back 'active', the active state is pushed to the Undo stack, and the re-done item is sent
    /// back to the calling routine.
    /// </summary>
    public void Do()
    {
        // Nothing is recorded while disabled or when there is no active state.
        if (Enable && (_activeInstance != null))
        {
            var instance = _activeInstance.Clone() as T;
            Do(instance);
        }
    }

    /// <summary>
    /// This function is called when the caller wishes to process un redo an operation, if the
    /// Redo stack is not empty one of the following cases results:
    /// A) The redo stack is clear, we create a copy of the active state and push to the undo and re-do stack.
    /// B) redo queue activation state exists; we remove a state from the redo stack and push it to the Undo stack,
    /// this makes it is the 'current' active state.
    /// </summary>
    /// <returns>Item that can be undone.</returns>
    public T ReDo()
    {
        T retVal = default(T);

        if (Enable && _redo.Count > 0)
        {
            // If we have made an El to the 'Un-Do' buffer in the interim, add it to the 
            // _undo queue to be able to re-do a correct state
            if ((_redo.Peek() == _activeInstance) &&
                !_undo.Contains(_redo.Peek()))
            {
                _undo.Push(_redo.Pop());
            }

            if (_redo.Count > 0)
            {
                _activeInstance = _redo.Pop();

                if (!_undo.Contains(_activeInstance))
                {
                    _undo.Push(_activeInstance);
                }

                retVal = _activeInstance;
            }
        }

        return retVal;
    }

    /// <summary>
    /// This function is called when the caller wishes to process un do an operation, if the
    /// Undo stack is not empty one of the following cases results:
    /// A) The redo stack is clear, we create a copy of the active state and push to the redo and Undo stack,
    /// B) If we had already made an action and a a redo state exists; we push the active state to the redo stack.
    /// C) the undo queue is not empty, we remove a state from the undo stack and push it to the re-do stack,
    /// this makes it is the 'current' active state.
    /// </summary>
    /// <returns>Item that can be undone.</returns>
    public T UnDo()
    {
        T retVal = default(T);

        if (Enable && _undo.Count > 0)
        {
            // On the first undo after a new change, the active state is saved on redo so it can be
            // restored.
            if ((_redo.Count == 0) && (!_undo.Contains(_activeInstance)))
            {
                _redo.Push(_activeInstance);
            }

            // If we have made an action, add it to the Re-do queue to be able to check.
            if ((_undo.Peek() == _activeInstance) &&
                !_redo.Contains(_undo.Peek()))
            {
                _redo.Push(_undo.Pop());
            }

            if (_undo.Count > 0)
            {
                _activeInstance = _undo.Pop();

                if (!_redo.Contains(_activeInstance))
                {
                    _redo.Push(_activeInstance);
                }

                retVal = _activeInstance;
            }
        }

        return retVal;
    }

    /// <summary>
    /// This function pushes the copy of the current state into the Undo stack
    /// and clears the 're-do' stack.
    /// </summary>
    /// <param name="instance">Current State instance</param>
    private void Do(T instance)
    {
        if (instance != null)
        {
            // A new change drops all redo history.
            if (_redo.Count > 0)
            {
                _redo.Clear();
            }

            // Reference check only; a new clone is never already on the stack, so this guards only
            // against pushing the same instance twice.
            if (!_undo.Contains(instance))
            {
                _undo.Push(instance);
            }
        }
    }
}
