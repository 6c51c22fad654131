using System;

namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    ///     Identifies a rectangle area.
    /// </summary>
    public class Box<T> where T : struct, IComparable
    {
        /// <summary>
        ///     Gets or sets the left coordinate of box.
        /// </summary>
        public T Left { get; set; }

        /// <summary>
        ///     Gets or sets the right coordinate of box.
        /// </summary>
        public T Right { get; set; }

        /// <summary>
        ///     Gets or sets the top coordinate of box.
        /// </summary>
        public T Top { get; set; }

        /// <summary>
        ///     Gets or sets the bottom coordinate of box.
        /// </summary>
        public T Bottom { get; set; }

        /// <summary>
        ///     Gets or sets the clientData. This is interpreted as a clientData to attach to the box.
        /// </summary>
        public object ClientData { get; set; }

        /// <summary>
        ///     Determines whether the specified point is inside the box area.
        /// </summary>
        /// <param name="x">The X coordinate.</param>
        /// <param name="y">The Y coordinate.</param>
        /// <returns>If point is inside box</returns>
        public bool PointInBox(T x, T y)
        {
            // Both edges are inclusive; this assumes Left <= Right and Top <= Bottom, otherwise no
            // point is ever inside.
            return (x.CompareTo(Left) >= 0) && (x.CompareTo(Right) <= 0) && (y.CompareTo(Top) >= 0) &&
                   (y.CompareTo(Bottom) <= 0);
        }
    }
}
