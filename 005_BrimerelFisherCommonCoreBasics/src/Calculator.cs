using System;

namespace BrimerelFisher.CommonCore.Basics
{
    /// <summary>
    /// Common class that a lot of calculation functions
    /// </summary>
    public sealed class Calculator
    {
        /// <summary>
        /// Convert mass from amu to mmu.
        /// </summary>
        /// <param name="amu">Original amu value.</param>
        /// <returns>mmu value.</returns>
        public static double AmuToMmu(double amu)
        {
            return (amu*1000);
        }

        /// <summary>
        /// Convert mass from mmu to amu.
        /// </summary>
        /// <param name="mmu">Original mmu value.</param>
        /// <returns>amu value.</returns>
        public static double MmuToAmu(double mmu)
        {
            return (mmu/1000);
        }

        /// <summary>
        /// Convert mass from amu to ppm.
        /// </summary>
        /// <param name="amu">Original amu value.</param>
        /// <param name="mass">The mass to be used for conversion.</param>
        /// <returns>ppm value.</returns>
        public static double AmuToPpm(double amu, double mass)
        {
            if (mass != 0)
            {
                // Example: 0.005 amu at mass 1000 gives 5 ppm. A mass of 0 returns 0 to avoid
                // dividing by zero.
                return (1000000/mass*amu);
            }
            return 0;
        }

        /// <summary>
        /// Convert mass from mmu to ppm.
        /// </summary>
        /// <param name="mmu">Original mmu value.</param>
        /// <param name="mass">The mass to be used for conversion.</param>
        /// <returns>ppm value.</returns>
        public static double MmuToPpm(double mmu, double mass)
        {
            return AmuToPpm(MmuToAmu(mmu), mass);
        }

        /// <summary>
        /// Convert mass from ppm to amu.
        /// </summary>
        /// <param name="ppm">Original ppm value.</param>
        /// <param name="mass">The mass to be used for conversion.</param>
        /// <returns>amu value.</returns>
        public static double PpmToAmu(double ppm, double mass)
        {
            // This is the inverse of AmuToPpm. Example: 5 ppm at mass 1000 gives 0.005 amu.
            return ppm*(mass/1000000);
        }

        /// <summary>
        /// Convert mass from ppm to mmu.
        /// </summary>
        /// <param name="ppm">Original ppm value.</param>
        /// <param name="mass">The mass to be used for conversion.</param>
        /// <returns>mmu value.</returns>
        public static double PpmToMmu(double ppm, double mass)
        {
            return AmuToMmu(PpmToAmu(ppm, mass));
        }

        /// <summary>
        /// Calculate mass from given MZ value and charge number
        /// </summary>
        /// <param name="massToCharge">The given MZ This in the formula.</param>
        /// <param name="charge">The given charge number</param>
        /// <param name="isPositive">if the ion is positive</param>
        /// <returns>mass value.</returns>
        public static double MtozToMass(double massToCharge, int charge, bool isPositive)
        {
            Double mass;

            // A non-positive m/z gives a mass of 0 instead of a negative value.
            if (massToCharge > 0)
            {
                if (isPositive)
                {
                    mass = (massToCharge * charge) - ((charge) * Formula.ProtonMass);
                }
                else
                {
                    mass = (massToCharge * charge) + ((charge) * Formula.ProtonMass);
                }
            }
            else
            {
                mass = 0;
            }
            return mass;
        }

        /// <summary>
        /// Calculate mass from given MZ value, charge number and Adduct ion
        /// </summary>
        /// <param name="massToCharge">The given MZ This in the formula.</param>
        /// <param name="charge">The given charge number</param>
        /// <param name="adductElement">The chosen Adducut ion</param>
        /// <returns>mass value.</returns>
        public static double MtozToMass(double massToCharge, int charge, Formula.AdductElement adductElement)
        {
            Double mass;

            if (massToCharge > 0)
            {
                // The absolute charge is used for the m/z part but the signed charge for the
                // adduct part, so a negative charge adds the adduct masses back.
                mass = (massToCharge * Math.Abs(charge)) - ((charge) * Formula.AdductMass(adductElement));
            }
            else
            {
                mass = 0;
            }
            return mass;
        }

        /// <summary>
        /// Calculate charge from given mass,mass/charge and ZoomIonPolarity
        /// </summary>
        /// <param name="mass">The mass.</param>
        /// <param name="massToCharge">The massToCharge.</param>
        /// <param name="isPositive">if it is positive.</param>
        /// <returns> charge number</returns>
        public static int ChargeByMassMz(double mass, double massToCharge, bool isPositive)
        {
            int charge;
            // If m/z equals the proton mass, the divisor below becomes zero, so that case returns
            // 0.
            if (massToCharge > 0 && massToCharge != Formula.ProtonMass)
            {
                if (isPositive)
                {
                    // Adding 0.5 before the cast rounds positive quotients to the nearest whole
                    // number. Example: mass 1000 and m/z 501.0073 give about 2.
                    charge = (int)(mass / (massToCharge - Formula.ProtonMass) + 0.5);
                }
                else
                {
                    charge = (int)(mass / (massToCharge + Formula.ProtonMass) + 0.5);
                }
            }
            else
            {
                charge = 0;
            }

            return charge;
        }

        ///<summary>Calculate charge from given mass, mass/charge and Adducut ion.</summary>
        ///<param name="mass">The mass.</param>
        ///<param name="massToCharge">The massToCharge.</param>
        ///<param name="isPositive">A value indicating whether this is positive.</param>
        ///<param name="adductElement">The chosen Adducut Element.</param>
        ///<returns> charge number</returns>
        public static int ChargeByMassMz(double mass, double massToCharge, bool isPositive, Formula.AdductElement adductElement)
        {
            int charge;
            if (massToCharge > 0 && massToCharge != Formula.AdductMass(adductElement))
            {
                if (isPositive)
                {
                    charge = (int)(mass / (massToCharge - Formula.AdductMass(adductElement)) + 0.5);
                }
                else
                {
                    charge = (int)(mass / (massToCharge + Formula.AdductMass(adductElement)) + 0.5);
                }
            }
            else
            {
                charge = 0;
            }

            return charge;
        }


        /// <summary>
        /// Calculate the expected m/z
        /// </summary>
        /// <param name="mass">The mass of the feature</param>
        /// <param name="charge">The charge of the feature</param>
        /// <param name="isPositive">A value indicating whether this is positive.</param>
        /// <returns>m/z value based on the charge and mass</returns>
        public static double MassToMtoz(double mass, int charge, bool isPositive)
        {
            double mtoz;

            // A charge of 0 returns the mass unchanged, so there is no division by zero.
            if (charge == 0)
            {
                mtoz = mass;
            }
            else if (isPositive)
            {
                mtoz = (mass + (charge * Formula.ProtonMass)) / charge;
            }
            else
            {
                mtoz = (mass - (charge * Formula.ProtonMass)) / charge;
            }
            return mtoz;
        }

        /// <summary>
        /// Calculate the expected m/z
        /// </summary>
        /// <param name="mass">The mass of the feature</param>
        /// <param name="charge">The charge of the feature</param>
        /// <param name="adductElement">The Adduct Element of the feature</param>
        /// <returns>m/z value based on the charge and mass</returns>
        public static double MassToMtoz(double mass, int charge, Formula.AdductElement adductElement)
        {
            // As in MtozToMass, the signed charge sets the adduct sign and the absolute charge is
            // the divisor.
            return charge == 0 ? mass : (mass + (charge * Formula.AdductMass(adductElement))) / Math.Abs(charge);
        }

        /// <summary>
        /// Calculate the average value in the data
        /// </summary>
        /// <param name="data">the data array</param>
        /// <param name="number">the length of the data array</param>
        /// <returns>the average value</returns>
        public static double Average(double[] data, int number)
        {
            double maximum = 0.0;
            return Average(data, number, ref maximum);
        }

        /// <summary>
        /// Calculate the average value in the data
        /// </summary>
        /// <param name="data">the data array</param>
        /// <param name="number">the length of the data array</param>
        /// <param name="maximum">The maximum value.</param>
        /// <returns>the average value</returns>
        public static double Average(double[] data, int number, ref double maximum)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            double aveIntensity = 0.0;
            maximum = 0.0;
            // Only the first number elements are read; number must not exceed data.Length. If
            // number is 0 or less, the average and the maximum are both 0.
            if (number > 0)
            {
                for (int i = 0; i < number; i++)
                {
                    aveIntensity += data[i];

                    // Calculate the maximum value too
                    if (maximum < data[i])
                    {
                        maximum = data[i];
                    }
                }
                aveIntensity /= number;
            }
            return aveIntensity;
        }

        /// <summary>
        /// Get the max value in the data
        /// </summary>
        /// <param name="data">the data source</param>
        /// <param name="number">the length of the data source</param>
        /// <returns>the maximum value</returns>
        public static double Maximum(double[] data, int number)
        {
            int index = 0;
            return Maximum(data, number, ref index);
        }

        /// <summary>
        /// Get the maximum value in the data
        /// </summary>
        /// <param name="data">the data source</param>
        /// <param name="number">the length of the data source</param>
        /// <param name="indexOfMaximum">The index of maximum.</param>
        /// <returns>the maximum value</returns>
        public static double Maximum(double[] data, int number, ref int indexOfMaximum)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            // Starting from 0, an all-negative or empty input returns 0 at index 0.
            double maximum = 0.0;
            indexOfMaximum = 0;

            for (int i = 0; i < number; i++)
            {
                if (data[i] > maximum)
                {
                    maximum = data[i];
                    indexOfMaximum = i;
                }
            }
            return maximum;
        }
    }
}
