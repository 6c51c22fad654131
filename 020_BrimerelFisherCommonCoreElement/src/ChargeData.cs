/*
 * Turns a charge and a spread into a range of same-sign charge states, giving the number of
 * states, the end farthest from zero as InitialElectrons and the step, +1 or −1, back toward zero;
 * zero charge gives one state with both values zero.
 */
using System;

namespace BrimerelFisher.CommonCore.Element
{
    internal class ChargeData
    {
        private readonly int _electrons;

        public int InitialElectrons => _electrons;

        public int ElectronDirection { get; private set; }

        public int ChargeDistribution { get; private set; }

        public ChargeData(int charge, int chargeWidth)
        {
            var IsCharged = charge > 0;
            var IsNegativeCharged = charge < 0;
            int low_charge = charge - chargeWidth;
            int high_charge = charge + chargeWidth;

            if (IsCharged)
            {
                low_charge = Math.Max(low_charge, 1);
                _electrons = high_charge;
                ElectronDirection = -1;
            }
            else if (IsNegativeCharged)
            {
                high_charge = Math.Min(high_charge, -1);
                _electrons = low_charge;
                ElectronDirection = 1;
            }
            else
            {
                high_charge = low_charge = _electrons = ElectronDirection = 0;
            }

            // Charge 2 with width 3 gives states 1 to 5, so five states.
            ChargeDistribution = high_charge - low_charge + 1;
        }
    }
}
