namespace Welveza.I2MS.ChargeAssignment
{
    /// <summary>
    /// An ion who may or may not know the previous charge it was reassigned from. For data processing.
    /// </summary>
    public interface IChargeDeltaIon :
        IChargeAssignedIon
    {
        /// <summary>
        /// Gets the previous charge, should this ion been reassigned.
        /// </summary>
        int? PreviousCharge { get; }
    }
}
