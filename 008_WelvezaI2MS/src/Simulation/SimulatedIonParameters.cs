/*
 * Carries a single ISimulatedIon as a settable parameter object.
 */
namespace Welveza.I2MS.Simulation;
public class SimulatedIonParameters
{
    public SimulatedIonParameters(ISimulatedIon simulatedIon)
    {
        SimulatedIon = simulatedIon;
    }

    public ISimulatedIon SimulatedIon { get; set; }
}
