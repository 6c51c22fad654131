/*
 * Precomputes, for evenly spaced fractions from 0 to 1, the Fourier coefficients at integer
 * frequencies from minus to plus the half-width of a unit pulse that is on for that fraction of
 * the period. Build fills one row per fraction. It stores the rows either as Complex arrays in
 * Data or, when vectorize is set, as Vector128<float> arrays in VectorData, and leaves the other
 * property null.
 */
using System;
using System.Numerics;
using System.Runtime.Intrinsics;
using MathNet.Numerics;
using Welveza.Tools;
using TopDownProteomics.Extensions;

namespace Welveza.I2MS.Transients;

public class HeavisideMatrix
{
    private HeavisideMatrix(Complex[][] data, 
                            Vector128<float>[][] vectorData, 
                            int frequencyHalfWidth,
                            int targetStoriSize)
    {
        Data                 = data;
        VectorData           = vectorData;
        FrequencyHalfWidth   = frequencyHalfWidth;
        TargetStoriSize      = targetStoriSize;
    }
    
    public Complex[][]                     Data                 { get; private set; }
    public Vector128<float>[][]            VectorData           { get; private set; }
    public int                             FrequencyHalfWidth   { get; private set; }
    public int                             TargetStoriSize      { get; private set; }

    
    public static HeavisideMatrix Build(int targetStoriSize, int frequencyHalfWidth, bool vectorize)
    {
        Complex[][]? complexData       = null;
        Vector128<float>[][]?  vectorData        = null;
        
        if (vectorize)
        {
           vectorData = new Vector128<float>[targetStoriSize][]; 
        }
        else
        {
            complexData = new Complex[targetStoriSize][];
        }

        // Fractions are built by repeated addition from 0, so targetStoriSize 5 gives step 0.25
        // and rows for 0, 0.25, 0.5, 0.75 and about 1.
        double stepSize  = 1.0 / (targetStoriSize - 1);
        double fractionT = 0;
        
        for (int i = 0; i < targetStoriSize; i++)
        {
            var sectionData = heavyside_ft_truncated_fractional_t(fractionT, frequencyHalfWidth);
            if (vectorize)
            {
                var vectorArray = sectionData.AsSpan().ConvertToVectorPairs(float.NaN, 0);
                vectorData[i] = vectorArray;
            }
            else
            {
                complexData[i] = sectionData;
            }
            
            fractionT += stepSize;
        }
        
        return new HeavisideMatrix(complexData!, vectorData!, frequencyHalfWidth, targetStoriSize);
    }
    
    /// <summary>
    /// Returns 2*tSz+1 coefficients with frequency 0 at index tSz; a zero fraction returns all
    /// zeros, which also keeps y from being 0 in the divisions below.
    /// </summary>
    private static Complex[] heavyside_ft_truncated_fractional_t(double fract_t, int tSz)
    {
        if (fract_t == 0)
        {
            return new Complex[2 * tSz + 1];
        }
        
        var fc = 2 * Math.PI * fract_t;
        var ky = new Complex[tSz * 2 + 1];
        // The zero-frequency term is the pulse's area, which is the fraction itself.
        ky[tSz] = fract_t * Complex.One;
        
        for (int k = 1; k < tSz + 1; k++)
        {
            var y = fc * k;
            var s = Math.Sin(y) / y;
            var c = (1-Math.Cos(y)) / y;
            
            // Coefficient k equals fract_t*(sin y − i(1−cos y))/y, so fract_t 0.5 and k 1 give y =
            // π and a value of 0 − 0.318i; negative k takes the conjugate, as for any real-valued
            // pulse.
            var value = new Complex(fract_t * s, (fract_t * -c));
            ky[tSz + k] = value;
            ky[tSz - k] = value.Conjugate();
        }
        
        return ky;
    }
}
