namespace Welveza.I2MS.ChargeFinder
{
    using System.Collections.Generic;

    /// <summary>
    /// An interface to represent charge data. Contains all charges with a certain mass.
    /// </summary>
    public interface IChargeData
    {
        /// <summary>
        /// All charges for a particular mass.
        /// </summary>
        IList<ISingleChargeData> SingleChargeDatas { get; }
    }
}
