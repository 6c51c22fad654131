/*
 * Event data for a parse problem: a required message and, through the second constructor, the
 * protein isoform involved.
 */
using System;
using Welveza.Proteomics;

namespace Welveza.IO;

public class InvalidParseEventArgs : EventArgs
{
    #region Public Constructors

    public InvalidParseEventArgs(string message) => Message = message;

    public InvalidParseEventArgs(string message, IProteinIsoform isoform)
    {
        Isoform = isoform;
        Message = message;
    }

    #endregion Public Constructors

    #region Public Properties

    /// <summary>
    /// Null when the object is built with the message-only constructor.
    /// </summary>
    public IProteinIsoform Isoform { get; }

    // NOT NULL
    public string Message { get; }

    #endregion Public Properties
}
