/*
 * Public entry point for elemental composition. Each method rejects null parameters and returns an
 * empty collection when DoElementalComposition is off. Otherwise it builds a new calculator for
 * that call and asks it for candidates at a given mass or at the base peak. GetCalculator picks
 * the spectral-fit calculator only when the parameter flag and the caller's allowSpectralFit are
 * both true, and the traditional calculator in every other case. The scan, parameters and optional
 * element table pass through to that calculator unchanged.
 */
using System;
using BrimerelFisher.CommonCore.Data;
using BrimerelFisher.CommonCore.Data.Business;
using BrimerelFisher.CommonCore.Data.FilterEnums;

namespace BrimerelFisher.CommonCore.Element
{
    public static class ElementalComposition
    {
        public static ItemCollection<ElementalCompositionResult> GetCompositionForMass(
            Scan scan,
            ElementalCompositionParameters compositionParameters,
            double mass, 
            bool allowSpectralFit,
            IElementTable customElementTable = null)
        {
            if (compositionParameters== null)
            {
                throw new ArgumentNullException(nameof(compositionParameters));
            }

            var results = new ItemCollection<ElementalCompositionResult>();
            
            // When this flag is off, no calculator is built and the caller gets an empty
            // collection rather than null.
            if (compositionParameters.DoElementalComposition)
            {
                // A fresh calculator is built on every call, so no engine state carries over from
                // one request to the next.
                results = GetCalculator(compositionParameters, allowSpectralFit, scan, customElementTable).CalculateCompositionForMass(mass);
            }

            return results;
        }

        public static ItemCollection<ElementalCompositionResult> GetCompositionForBasePeak(
            Scan scan,
            ElementalCompositionParameters compositionParameters, 
            bool allowSpectralFit, 
            IElementTable customElementTable = null)
        {
            if (compositionParameters== null)
            {
                throw new ArgumentNullException(nameof(compositionParameters));
            }

            var results = new ItemCollection<ElementalCompositionResult>();
            
            if (compositionParameters.DoElementalComposition)
            {
                results = GetCalculator(compositionParameters, allowSpectralFit, scan, customElementTable).CalculateCompositionForBasePeak();
            }

            return results;
        }

        private static ElementalCompositionCalculator GetCalculator(
            ElementalCompositionParameters compositionParameters, 
            bool allowSpectralFit,
            Scan spectralData, 
            IElementTable customElementTable)
        {
            ElementalCompositionCalculator calculator;
            // Both flags must be true for spectral fitting. The non-short-circuit & evaluates both
            // operands, which for plain bools gives the same result as &&.
            if (compositionParameters.UseSpectralFitting & allowSpectralFit)
            {
                calculator = new SpectralFitCompositionCalculator(spectralData, compositionParameters, customElementTable);
            }
            else
            {
                // A null customElementTable is passed on as it is. The base class's
                // InitializeSearchParameters picks a default table in that case.
                calculator = new TraditionalElementalCompositionCalculator(spectralData, compositionParameters, customElementTable);
            }

            return calculator;
        }


    }
}
