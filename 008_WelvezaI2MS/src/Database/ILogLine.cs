namespace Welveza.I2MS.Database
{
    using System;

    /// <summary>
    /// An interface to represent a log line.
    /// </summary>
    public interface ILogLine
    {
        /// <summary>
        /// Gets the date stamp.
        /// </summary>
        DateTime DateStamp { get; }

        /// <summary>
        /// Gets the line.
        /// </summary>
        string Line { get; }
    }
}
