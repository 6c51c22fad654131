/*
 * Builds the fragment-ion m/z values of a peptide sequence for one chosen ion type, with one
 * BioIonPoint per residue. Residue masses come from the BioFormula letter table, either
 * monoisotopic or average, and an optional BioModification adds a delta mass at each modified
 * position. N-terminal types grow a running residue sum from the left. C-terminal types take the
 * whole modified residue sum and subtract that running prefix to get the suffix. Each neutral
 * fragment mass then goes through CalculatePrecursorMass, which turns it into m/z, removes an
 * electron mass and applies the hydrogen loss of the c-1 and c-2 types.
 */
using System;

namespace BrimerelFisher.CommonCore.Basics
{
    /// <summary>
    /// This class is used to calculate some bio-relative data
    /// </summary>
    public sealed class BioCalculator
    {
        #region Fragment Ions
        /// <summary>
        /// Calculate the ion masses of the CID from the given sequence 
        /// </summary>
        /// <param name="seq">The sequence.</param>
        /// <param name="type">The type of the ion (b,c,y,z etc).</param>
        /// <param name="useMonoMass">If use mono-isotopic mass to calculate.</param>
        /// <param name="charge">The charge.</param>
        /// <param name="modifications"><see cref="BioModification" />.</param>
        /// <returns>The array of masses of each ion point base on the <see cref="IonType" />.</returns>
        public static BioIonPoint[] GetIonPointArrayBySequence(string seq, IonType type, bool useMonoMass, int charge, BioModification modifications)
        {
            // An empty sequence passes this check and returns an empty array, because neither loop
            // runs.
            if (seq == null)
                throw new ArgumentNullException("seq");

            // Every slot is written exactly once: N-terminal ions use slot = position, while
            // C-terminal ions put position 0 in the last slot and position p in slot p-1.
            var arya = new BioIonPoint[seq.Length];
            // The table has 256 entries indexed by the letter, so a letter with no entry adds a
            // mass of 0.
            var amassTable = BioFormula.GetAminoAcidMasses(useMonoMass);
            var hmass = BioFormula.GetMassOfH(useMonoMass);
            var ohmass = BioFormula.GetMassOfOH(useMonoMass);
            
            // this deal with the Electron degenerate.
            Int32 lostNum = 0;
            // lostNum is passed as the loss argument, which adds loss times the monoisotopic H
            // mass, so -1 and -2 remove one or two hydrogens; the three c cases below otherwise
            // share one formula.
            if (type == IonType.CMinusOneIon)
                lostNum = -1;
            else if (type == IonType.CMinusTwoIon)
                lostNum = -2;

            // The total residue mass of the sequence is needed for the C-term ions.
            var sumColumb = 0.0;
            bool calYContRightMass = (type == IonType.YIon || type == IonType.YStarIon || type == IonType.YZeroIon ||
                                      type == IonType.ZDotIon || type == IonType.ZIon || type == IonType.XIon);

            for (int position = 0; position < seq.Length; position++)
            {
                // sumColumb includes the modification delta of every position; the C-terminal
                // formulas take the suffix out of it.
                sumColumb += ApplyModifiedMass(position, amassTable[seq[position]], modifications); 
            }

            var singleionMass = 0.0;
            var ionMass = 0.0;

            int index = 0;

            for (int position = 0; position < seq.Length; position++)
            {
                // singleionMass is a running prefix: after position p it holds residues 0..p, so
                // sumColumb minus it plus residue p gives residues p to the end.
                if (calYContRightMass) //C TERM Ions
                {
                    if (position > 0)
                        singleionMass += ApplyModifiedMass(position-1, amassTable[seq[position]], modifications);
                    else
                        singleionMass += amassTable[seq[position]];
                }
                else //N TERM Ions
                {
                    singleionMass += ApplyModifiedMass(position, amassTable[seq[position]], modifications);
                }

                // An IonType with no case here keeps ionMass and index from the previous
                // iteration, or 0 and 0 on the first.
                switch (type)
                {
                    // N-Term ions
                    case IonType.AIon:
                        // A ions are B ions minus CO; the star variants also subtract NH3 and the
                        // zero variants subtract water (OH2).
                        ionMass = singleionMass + hmass - BioFormula.GetMassOfCO(useMonoMass); 
                        index = position;
                        break;
                    case IonType.AStarIon:
                        ionMass = singleionMass + hmass - BioFormula.GetMassOfCO(useMonoMass) - BioFormula.GetMassOfNH3(useMonoMass);
                        index = position;
                        break;
                    case IonType.AZeroIon:
                        ionMass = singleionMass + hmass - BioFormula.GetMassOfCO(useMonoMass) - BioFormula.GetMassOfOH2(useMonoMass);
                        index = position;
                        break;
                    case IonType.BIon:
                        ionMass = singleionMass + hmass;
                        index = position;
                        break;
                    case IonType.BStarIon:
                        ionMass = singleionMass + hmass - BioFormula.GetMassOfNH3(useMonoMass);
                        index = position;
                        break;
                    case IonType.BZeroIon:
                        ionMass = singleionMass + hmass - BioFormula.GetMassOfOH2(useMonoMass);
                        index = position;
                        break;
                    //C-Term ion. Compute from the right most point(The [C]-Peptide-[OH] is the whole mass).
                    case IonType.YIon:
                        // Example with "GA", mono masses: sumColumb is 128.05859 and OH plus 2H is
                        // 19.01839, so position 0 gives 147.07698 in slot 1 and position 1 gives
                        // 71.03712 + 19.01839 = 90.05551 in slot 0.
                        ionMass = sumColumb - singleionMass + amassTable[seq[position]] + ohmass + (2 * BioFormula.GetMassOfH(useMonoMass));
                        if (position == 0)
                            index = seq.Length-1;
                        else
                            index = position - 1;
                        break;
                    case IonType.YStarIon:
                        ionMass = sumColumb - singleionMass + amassTable[seq[position]] + ohmass + (2 * BioFormula.GetMassOfH(useMonoMass)) - BioFormula.GetMassOfNH3(useMonoMass);
                        if (position == 0)
                            index = seq.Length-1;
                        else
                            index = position - 1;
                        break;
                    case IonType.YZeroIon:
                        ionMass = sumColumb - singleionMass + amassTable[seq[position]] + ohmass + (2 * BioFormula.GetMassOfH(useMonoMass)) - BioFormula.GetMassOfOH2(useMonoMass);
                        if (position == 0)
                            index = seq.Length-1;
                        else
                            index = position - 1;
                        break;
                    case IonType.XIon:
                        // X ions add CO where Y ions add two hydrogens.
                        ionMass = sumColumb - singleionMass + amassTable[seq[position]] + ohmass + BioFormula.GetMassOfCO(useMonoMass);
                        if (position == 0)
                            index = seq.Length - 1;
                        else
                            index = position - 1;
                        break;
                    // N-Term ions
                    case IonType.CIon:
                    case IonType.CMinusOneIon:
                    case IonType.CMinusTwoIon:
                        ionMass = singleionMass + hmass + BioFormula.GetMassOfNH3(useMonoMass);
                        index = position;
                        break;
                    case IonType.CPrimeIon:
                        ionMass = singleionMass + hmass + BioFormula.GetMassOfNH3(useMonoMass) + BioFormula.GetMassOfH(useMonoMass);
                        index = position;
                        break;
                    // C-Term ions
                    case IonType.ZIon:
                        // Z and Z-dot both remove N; Z then adds H and an electron mass, while
                        // Z-dot subtracts H.
                        ionMass = sumColumb - singleionMass + amassTable[seq[position]] + ohmass - BioFormula.GetMassOfN(useMonoMass) + BioFormula.GetMassOfH(useMonoMass) + BioFormula.ElectronMass;
                        if (position == 0)
                            index = seq.Length-1;
                        else
                            index = position - 1;
                        break;
                    case IonType.ZDotIon:
                        ionMass = sumColumb - singleionMass + amassTable[seq[position]] + ohmass - BioFormula.GetMassOfN(useMonoMass) - BioFormula.GetMassOfH(useMonoMass);
                        if (position == 0)
                            index = seq.Length-1;
                        else
                            index = position - 1;
                        break;
                }
                // Every type is converted with isSubtractElectron set to true, so the charge-1
                // result is the neutral mass minus one electron mass.
                ionMass = CalculatePrecursorMass(ionMass, charge, true, lostNum);

                // The slot comes from index, but the point's own Index and letter come from
                // position, so for C-terminal ions they differ by one.
                arya[index] = BioIonPoint(seq, ionMass, position, index);
            }
            return arya;
        }

        private static BioIonPoint BioIonPoint(string seq, double mass, int i, int j)
        {
            BioIonPoint bionPoint = new BioIonPoint();
            bionPoint.Mass = mass;
            // "-" is used only for a C-terminal ion at position 0 that went to the last slot; with
            // a one-letter sequence i equals j and the letter is kept.
            if(i==0 && i!=j)
                bionPoint.AminoAcid = "-";
            else
                bionPoint.AminoAcid = seq[i].ToString(); 
            bionPoint.Index = i;
            return bionPoint;
        }
        #endregion

        /// <summary>
        /// For charge above 1, adds charge-1 proton masses and divides by the charge. Example: mass
        /// 1000, charge 2, loss 0 gives (1000 - 0.0005484 + 1.00727663) / 2 = 500.50336.
        /// </summary>
        private static double CalculatePrecursorMass(double mass, int charge, bool isSubtractElectron, int loss)
        {
            double mz;
            // A charge of 1, 0 or a negative value takes the else branch, so no division happens
            // and no proton mass is added.
            if (charge > 1)
            {
                if (isSubtractElectron)
                {
                    // The hydrogen mass used for the loss is always monoisotopic, whatever mass
                    // mode the caller chose.
                    mz = (mass - BioFormula.ElectronMass + ((Formula.ProtonMass) * (charge - 1)) + ((BioFormula.GetMassOfH(true)) * loss)) / charge;
                }
                else
                {
                    mz = (mass + ((Formula.ProtonMass) * (charge - 1)) + ((Formula.ProtonMass) * loss)) / charge;
                }
            }
            else
            {
                if (isSubtractElectron)
                {
                    mz = mass - BioFormula.ElectronMass + ((BioFormula.GetMassOfH(true)) * loss);
                }
                else
                {
                    mz = mass + ((Formula.ProtonMass) * loss);
                }
            }
            return mz;
        }

        /// <summary>
        /// Returns the table mass unchanged when there are no modifications or the position has
        /// none; otherwise it adds the delta, which includes any terminal modification mapped onto
        /// the first or last residue.
        /// </summary>
        private static double ApplyModifiedMass(int index, double mass, BioModification modifications)
        {
            double newMass = mass;

            if ((modifications != null) && modifications.IsPositionModified(index))
            {
                newMass += modifications.GetModDeltaMassByPosition(index);
            }
            return newMass;
        }

        /// <summary>
        /// The private constructor keeps this static-only class from being instantiated.
        /// </summary>
        private BioCalculator()
        {
        }
    }

}
