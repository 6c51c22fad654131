/*
 * Derives two adduct count limits from two mode flags and an electron count, and the single-adduct
 * flag wins when both flags are set.
 */
using System;
namespace BrimerelFisher.CommonCore.Element 
{
    internal class AdductData 
    {
        public AdductData (bool singleAdduct, bool maxAdducts, int electrons)
        {
            if (singleAdduct) { // Neutral or Protonated
                AdductLimit = 1;
                MaxAdductLimit = 1;
            }
            else if (maxAdducts) {
                // Electrons = -2 gives Math.Abs(-2)+1 = 3 for both limits.
                MaxAdductLimit = Math.Abs(electrons)+1;
                AdductLimit = MaxAdductLimit;
            }
            else // Consider adducts from 1-electrons
            {
                AdductLimit = 0;
                MaxAdductLimit = Math.Abs(electrons); 
            }
        }
        public int AdductLimit { get; private set; } 

        public int MaxAdductLimit { get; private set; } 
        
    } 
}
