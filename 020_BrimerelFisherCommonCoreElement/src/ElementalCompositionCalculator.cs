/*
 * Abstract contract behind the two operations the static entry point calls, built on the shared
 * setup and result-building helpers of the base class.
 */
using BrimerelFisher.CommonCore.Data;
using BrimerelFisher.CommonCore.Data.Business;
using BrimerelFisher.CommonCore.Data.FilterEnums;

namespace BrimerelFisher.CommonCore.Element
{
    internal abstract class ElementalCompositionCalculator : ElementalCompositionCalculatorBase
    {
        internal abstract ItemCollection<ElementalCompositionResult> CalculateCompositionForMass(double mass);

        internal abstract ItemCollection<ElementalCompositionResult> CalculateCompositionForBasePeak();
    }
}
