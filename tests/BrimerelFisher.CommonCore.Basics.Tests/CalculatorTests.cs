/*
 * Tests conversions between neutral mass and m/z at a given charge in positive and negative mode.
 * They also cover the results expected for zero m/z, zero charge and an m/z equal to the proton
 * mass, and how BioModification folds terminal modifications onto the index of the end residue so
 * that lookups by position sum them.
 */
using System.Collections.ObjectModel;
using BrimerelFisher.CommonCore.Basics;
using Xunit;

namespace BrimerelFisher.CommonCore.Basics.Tests
{
    public class CalculatorTests
    {
        [Fact]
        public void MassAndMzRoundTripForACharge()
        {
            // 1000 Da at 2+: (1000 + 2 * 1.00727663) / 2 = 501.00727663
            double mz = Calculator.MassToMtoz(1000.0, 2, true);
            // Checked to 8 decimal places, matching the digits of the proton mass in the worked
            // value.
            Assert.Equal(501.00727663, mz, 8);
            Assert.Equal(1000.0, Calculator.MtozToMass(mz, 2, true), 8);
            // The charge is recovered from the mass and the m/z it produced.
            Assert.Equal(2, Calculator.ChargeByMassMz(1000.0, mz, true));
            // negative mode: (1000 - 2 * 1.00727663) / 2
            Assert.Equal(498.99272337, Calculator.MassToMtoz(1000.0, 2, false), 8);
        }

        [Fact]
        public void NonPositiveMzAndZeroChargeAreGuarded()
        {
            Assert.Equal(0.0, Calculator.MtozToMass(0.0, 3, true));
            // With zero charge the mass is expected back unchanged.
            Assert.Equal(1234.5, Calculator.MassToMtoz(1234.5, 0, true));
            Assert.Equal(0, Calculator.ChargeByMassMz(1000.0, Formula.ProtonMass, true));
        }

        [Fact]
        public void AModifiedTerminusAndItsEndResidueShareOneIndex()
        {
            // N-terminal acetyl (-1) and an oxidation on residue 0 both sit on index 0
            var mods = new BioModification("PEPTIDE", new ReadOnlyCollection<BioModInfo>(new[]
            {
                new BioModInfo { Position = 0, DeltaMassChange = 16 },
                new BioModInfo { Position = -1, DeltaMassChange = 42 },
            }));
            Assert.Equal(new[] { 0 }, mods.ModIndexList);
            Assert.Equal(2, mods.GetModInfoByPosition(0).Count);
            // The deltas add across both entries at that index: 16 + 42 = 58.
            Assert.Equal(58, mods.GetModDeltaMassByPosition(0));

            // an amidated C-terminus (Length) and an oxidation on the last residue both sit on index Length-1
            mods = new BioModification("PEPTIDE", new ReadOnlyCollection<BioModInfo>(new[]
            {
                new BioModInfo { Position = 6, DeltaMassChange = 16 },
                new BioModInfo { Position = 7, DeltaMassChange = -1 },
            }));
            Assert.Equal(new[] { 6 }, mods.ModIndexList);
            Assert.Equal(2, mods.GetModInfoByPosition(6).Count);
            // Likewise 16 + (-1) = 15.
            Assert.Equal(15, mods.GetModDeltaMassByPosition(6));
        }
    }
}
