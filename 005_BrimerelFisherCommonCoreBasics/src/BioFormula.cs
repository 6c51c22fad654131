namespace BrimerelFisher.CommonCore.Basics
{
    /// <summary>
    /// This class provide the common information about some bio-relative masses.
    /// </summary>
    public sealed class BioFormula
    {
        /// <summary>
        /// This is the mass of an electron. 
        /// </summary>
        public const double ElectronMass = 0.0005484;

        /// <summary>
        /// This is the monoisotopic mass of a hydrogen atom (1H)
        /// </summary>
        private const double MassHMono = 1.00782503; // H
        /// <summary>
        /// This is the average isotopic mass of a hydrogen atom.
        /// </summary>
        private const double MassHAvg = 1.00794075182625; // H
        /// <summary>
        /// This is the monoisotopic mass of an oxygen atom (16O)
        /// </summary>
        private const double MassOMono = 15.9949146; // O
        /// <summary>
        /// This is the average atomic mass of oxygen.
        /// </summary>
        private const double MassOAvg = 15.999404906312; // O
        /// <summary>
        /// This is the monoisotopic mass of a nitrogen atom 14N.
        /// </summary>
        private const double MassNMono = 14.003074; // N
        /// <summary>
        /// This is the average atomic mass of nitrogen.
        /// </summary>
        private const double MassNAvg = 14.006743088432; // N
        /// <summary>
        /// This is the monoisotopic mass of a carbon atom 12C.
        /// </summary>
        private const double MassCMono = 12.0000000; // C
        /// <summary>
        /// This is the average atomic mass of carbon.
        /// </summary>
        private const double MassCAvg = 12.0109000000543150; // C

        /// <summary>
        /// Gets the table of amino acid residue masses. The array has 256 entries and is indexed by the amino acid letter ('char').
        /// </summary>
        /// <param name="useMonoMass">If use mono-isotopic masses; otherwise average masses.</param>
        /// <returns>The amino acid residue masses.</returns>
        public static double[] GetAminoAcidMasses(bool useMonoMass)
        {
            // Each call builds a new 256-entry table, so callers may change the result without
            // affecting others.
            if (!useMonoMass)
            {
                return GetAverageMasses();
            }
            return GetMonoIsotopicMasses();
        }

        private static double[] GetAverageMasses()
        {
            // Characters without an entry keep a residue mass of 0, so unknown letters add nothing
            // to a fragment mass.
            var temp = new double[256];

            temp[(char)'G'] = 57.0517;
            temp[(char)'g'] = 57.0517;

            temp[(char)'A'] = 71.0787;
            temp[(char)'a'] = 71.0787;

            temp[(char)'S'] = 87.0780; // C3H5NO2 
            temp[(char)'s'] = 87.0780;

            temp[(char)'P'] = 97.1168;
            temp[(char)'p'] = 97.1168;

            temp[(char)'V'] = 99.1328;
            temp[(char)'v'] = 99.1328;

            temp[(char)'T'] = 101.1051;
            temp[(char)'t'] = 101.1051;

            temp[(char)'C'] = 103.1450;
            temp[(char)'c'] = 103.1450;

            temp[(char)'L'] = 113.15980;
            temp[(char)'l'] = 113.15980;
            temp[(char)'I'] = 113.15980;
            temp[(char)'i'] = 113.15980;

            temp[(char)'N'] = 114.1039;
            temp[(char)'n'] = 114.1039;

            temp[(char)'O'] = 114.14624;
            temp[(char)'o'] = 114.14624;

            temp[(char)'D'] = 115.0885;
            temp[(char)'d'] = 115.0885;

            temp[(char)'Q'] = 128.13091;
            temp[(char)'q'] = 128.13091;

            temp[(char)'K'] = 128.17450;
            temp[(char)'k'] = 128.17450;

            temp[(char)'E'] = 129.1156;
            temp[(char)'e'] = 129.1156;

            temp[(char)'M'] = 131.1994;
            temp[(char)'m'] = 131.1994;

            temp[(char)'H'] = 137.14140;
            temp[(char)'h'] = 137.14140;

            temp[(char)'F'] = 147.17720;
            temp[(char)'f'] = 147.17720;

            temp[(char)'R'] = 156.18800;
            temp[(char)'r'] = 156.18800;

            temp[(char)'Y'] = 163.17661;
            temp[(char)'y'] = 163.17661;

            temp[(char)'W'] = 186.2141;
            temp[(char)'w'] = 186.2141;

            temp[(char)'X'] = 113.158247;
            temp[(char)'x'] = 113.158247;

            temp[(char)'B'] = 114.5962;
            temp[(char)'b'] = 114.5962; // N + D

            temp[(char)'Z'] = 128.62326;
            temp[(char)'z'] = 128.62326; // Q + E

            temp[(char)'U'] = 144.95959;
            temp[(char)'u'] = 144.95959;

            return temp;
        }

        private static double[] GetMonoIsotopicMasses()
        {
            var temp = new double[256];

            //Reference IUPAC-CNRS monoisotopic abundance value. Print Mass Spectrometry, page 308.

            temp[(char)'G'] = 57.02147;
            temp[(char)'g'] = 57.02147;

            temp[(char)'A'] = 71.03712;
            temp[(char)'a'] = 71.03712;

            temp[(char)'S'] = 87.03203;
            temp[(char)'s'] = 87.03203;

            temp[(char)'P'] = 97.05277;
            temp[(char)'p'] = 97.05277;

            temp[(char)'V'] = 99.06842;
            temp[(char)'v'] = 99.06842;

            temp[(char)'T'] = 101.04768;
            temp[(char)'t'] = 101.04768;

            temp[(char)'C'] = 103.00919;
            temp[(char)'c'] = 103.00919;

            temp[(char)'L'] = 113.08407;
            temp[(char)'l'] = 113.08407;
            temp[(char)'I'] = 113.08407;
            temp[(char)'i'] = 113.08407;

            temp[(char)'N'] = 114.04293;
            temp[(char)'n'] = 114.04293;

            temp[(char)'O'] = 114.07931294;
            temp[(char)'o'] = 114.07931294;

            temp[(char)'D'] = 115.02695;
            temp[(char)'d'] = 115.02695;

            temp[(char)'Q'] = 128.05858;
            temp[(char)'q'] = 128.05858;

            temp[(char)'K'] = 128.09497;
            temp[(char)'k'] = 128.09497;

            temp[(char)'E'] = 129.04260;
            temp[(char)'e'] = 129.04260;

            temp[(char)'M'] = 131.0405;
            temp[(char)'m'] = 131.0405;

            temp[(char)'H'] = 137.05891;
            temp[(char)'h'] = 137.05891;

            temp[(char)'F'] = 147.06842;
            temp[(char)'f'] = 147.06842;

            temp[(char)'R'] = 156.10112;
            temp[(char)'r'] = 156.10112;

            temp[(char)'Y'] = 163.06332;
            temp[(char)'y'] = 163.06332;

            temp[(char)'W'] = 186.07932;
            temp[(char)'w'] = 186.07932;

            temp[(char)'X'] = 113.08406396;
            temp[(char)'x'] = 113.08406396;

            temp[(char)'B'] = 114.53494;
            temp[(char)'b'] = 114.53494; // N + D

            temp[(char)'Z'] = 128.55059;
            temp[(char)'z'] = 128.55059; // Q + E

            temp[(char)'U'] = 150.95364;
            temp[(char)'u'] = 150.95364;

            return temp;
        }

        /// <summary>
        /// Gets the mass of the atom of hydrogen
        /// </summary>
        /// <param name="useMonoMass">
        /// The "mono-isotopic mass" if <paramref name="useMonoMass"/> is true; otherwise the average mass.
        /// </param>
        /// <returns></returns>
        public static double GetMassOfH(bool useMonoMass)
        {
            // One hydrogen atom
            if (useMonoMass)
            {
                return MassHMono;
            }

            return MassHAvg;
        }

        /// <summary>
        /// Return the mass of an atom of oxygen.
        /// </summary>
        /// <param name="useMonoMass">
        /// The "mono-isotopic mass" if <paramref name="useMonoMass"/> is true; otherwise the average mass.
        /// </param>
        /// <returns></returns>
        public static double GetMassOfO(bool useMonoMass)
        {
            if (useMonoMass)
            {
                return MassOMono;
            }

            return MassOAvg;
        }

        /// <summary>
        /// Gets the mass of an OH group.
        /// </summary>
        /// <returns>Mass of an OH group.</returns>
        public static double GetMassOfOH(bool useMonoMass)
        {
            return GetMassOfO(useMonoMass) + GetMassOfH(useMonoMass);
        }

        /// <summary>
        /// Gets te mass of an atom of nitrogen.
        /// </summary>
        /// <returns>Mass of an atom of nitrogen.</returns>
        public static double GetMassOfN(bool useMonoMass)
        {
            if (useMonoMass)
            {
                return MassNMono;
            }

            return MassNAvg;
        }

        /// <summary>
        /// Gets the mass of an OH2 group.
        /// </summary>
        /// <returns>Mass of an OH2 group</returns>
        public static double GetMassOfOH2(bool useMonoMass)
        {
            return GetMassOfO(useMonoMass) + 2 * GetMassOfH(useMonoMass);
        }

        /// <summary>
        /// Gets the mass of an NH3 group.
        /// </summary>
        /// <returns>Mass of NH3 group.</returns>
        public static double GetMassOfNH3(bool useMonoMass)
        {
            return GetMassOfN(useMonoMass) + 3 * GetMassOfH(useMonoMass);
        }

        /// <summary>
        /// Gets the mass of an atom of Carbon.
        /// </summary>
        /// <returns>Mass of an atom of Carbon.</returns>
        public static double GetMassOfC(bool useMonoMass)
        {
            if (useMonoMass)
            {
                return MassCMono;
            }

            return MassCAvg;
        }

        /// <summary>
        /// Gets the mass of CO group.
        /// </summary>
        /// <returns>Mass of a CO group.</returns>
        public static double GetMassOfCO(bool useMonoMass)
        {
            return GetMassOfC(useMonoMass) + GetMassOfO(useMonoMass);
        }

        /// <summary>
        /// Gets the imomium ion mass.
        /// </summary>
        /// <returns><see cref="System.Double"/>[256].</returns>
        public static double[] GetImmoniumIonMasses()
        {
            // The loop only sets values that a new double array already holds; only uppercase
            // letters and 'k' are filled.
            var temp = new double[256];

            for (int i = 0; i < temp.Length; i++)
            {
                temp[i] = 0.0;
            }

            temp[(char)'G'] = 30.03438;

            temp[(char)'A'] = 44.05003;

            temp[(char)'S'] = 60.04494;

            temp[(char)'P'] = 070.06568;

            temp[(char)'V'] = 072.08133;

            temp[(char)'T'] = 74.06059;

            temp[(char)'C'] = 76.022100;

            temp[(char)'L'] = 086.09698;
            temp[(char)'I'] = 086.09698;

            temp[(char)'N'] = 87.055840;

            temp[(char)'D'] = 88.0398600;

            temp[(char)'Q'] = 101.0715;

            temp[(char)'K'] = 101.10790;
            // The lowercase 'k' holds a separate lysine value, matching the "Lys-NH3" name in the
            // three-letter table.
            temp[(char)'k'] = 84.08136;

            temp[(char)'E'] = 102.055500;

            temp[(char)'M'] = 104.05340;

            temp[(char)'H'] = 110.07180;

            temp[(char)'F'] = 120.08130;

            temp[(char)'R'] = 129.114000;

            temp[(char)'Y'] = 136.07620;

            temp[(char)'W'] = 159.09220;
            return temp;
        }

        /// <summary>
        /// Get Amino acid three-letters code of indicated position.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>System.String.</returns>
        public static string GetAminoAcidInThreeLetter(int index)
        {
            // A negative index will throw; an index of 256 or more, or a letter without an entry,
            // returns null.
            string aa = null;
            string[] tempStr = GetAminoAcidStringList();
            if (tempStr != null && index < tempStr.Length)
                aa = tempStr[index];
            return aa;
        }

        /// <summary>
        /// The aminos the acid string list.
        /// </summary>
        /// <returns>System.String[].</returns>
        private static string[] GetAminoAcidStringList()
        {
            // Only uppercase codes plus 'k' are filled; lowercase letters otherwise give null.
            var temp = new string[256];

            temp[(char)'G'] = "Gly";

            temp[(char)'A'] = "Ala";

            temp[(char)'S'] = "Ser";

            temp[(char)'P'] = "Pro";

            temp[(char)'V'] = "Val";

            temp[(char)'T'] = "Thr";

            temp[(char)'C'] = "Cys";

            temp[(char)'L'] = "Leu";
            temp[(char)'I'] = "Ile";

            temp[(char)'N'] = "Asn";

            temp[(char)'D'] = "Asp";

            temp[(char)'Q'] = "Gln";

            temp[(char)'K'] = "Lys";
            temp[(char)'k'] = "Lys-NH3";//for charge one on k

            temp[(char)'E'] = "Glu";

            temp[(char)'M'] = "Met";

            temp[(char)'H'] = "His";

            temp[(char)'F'] = "Phe";

            temp[(char)'R'] = "Arg";

            temp[(char)'Y'] = "Tyr";

            temp[(char)'W'] = "Trp";

            return temp;
        }

        private BioFormula()
        {
        }
    }
}
