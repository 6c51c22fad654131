namespace Welveza.I2MS.SpectrumCreation
{
    using System.Collections.Generic;
    using Welveza.I2MS.ChargeAssignment;

    /// <summary>
    /// An interface to represent kernels that contain charged ions.
    /// </summary>
    public interface IHasSpectralIons
    {
        /// <summary>
        /// Gets the ions.
        /// </summary>
        /// <returns>A list of ions in this kernel.</returns>
        ICollection<ISpectralIon> GetIons();

        /// <summary>
        /// Clears all ions.
        /// </summary>
        void ClearIons();
    }
}
