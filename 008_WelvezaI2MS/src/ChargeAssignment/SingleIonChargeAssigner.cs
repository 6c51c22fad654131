/*
 * Assigns each ion the best charge the charge finder returns for that ion's own slope alone,
 * without using any neighbouring ions. The whole list is built eagerly before returning. The
 * progress and cancellation arguments are not used.
 */
using Welveza.I2MS.ChargeFinder;

namespace Welveza.I2MS.ChargeAssignment;

public class SingleIonChargeAssigner : IChargeAssigner
{
    #region Constructor

    public SingleIonChargeAssigner(IChargeFinder chargeFinder)
    {
        _chargeFinder = chargeFinder;
    }

    #endregion

    #region Fields

    private IChargeFinder _chargeFinder;

    #endregion

    #region Members

    public IEnumerable<IChargeAssignedIon> Assign(IList<ISingleIon> cips, IProgress<double>? progress = null, CancellationToken token = new())
    {
        var list = new List<IChargeAssignedIon>(cips.Count);
        for (var i = 0; i < cips.Count; i++)
        {
            var result = _chargeFinder.FindCharge(cips[i].Slope);
            // Wraps the original ion together with the charge of the finder's best result.
            list.Add(new WrappingChargeAssignedIon(cips[i], result.BestResult.Charge, 1, 0));
        }

        return list;
    }

    #endregion

    #region Static Nested

    #region Parameters

    public class Parameters : ParametersBase
    {
        public override void EnsureDefaultValues()
        {
        }
    }

    #endregion

    #endregion


}
