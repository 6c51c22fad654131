/*
 * Turns Complex and float data into fixed-width SIMD vectors and computes dot and element-wise
 * products over them with System.Runtime.Intrinsics and System.Numerics. The Convert methods lay
 * out each complex as an adjacent real, imaginary lane pair: two per Vector128<float> or
 * Vector256<double>, and four per Vector256<float>. A short last vector is padded with a fill
 * value. The dot-product methods multiply vectors lane-wise through the MultiplyComplex helpers,
 * then fold the even lanes into the real part and the odd lanes into the imaginary part. Both
 * dot-product operands must share one layout, and b must be at least as long as a; the class holds
 * no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Runtime.Intrinsics;
using System.Runtime.Intrinsics.X86;
using System.Runtime.CompilerServices;

namespace Welveza.Tools;

public static class VectorUtility
{
    /// <summary>
    /// Packs the complexes from index shift on into Vector128&lt;float&gt; lanes (re, im, re, im),
    /// narrowing each double to float. The array has (n/2)+1 slots: 5 complexes give 3 vectors, the
    /// last being (re4, im4, fill, fill); 4 complexes also give 3 vectors, and the third is never
    /// written and stays all zero. A shift beyond the input length makes the slice throw.
    /// </summary>
    public static Vector128<float>[] ConvertToVectorPairs(this Span<Complex> input, float fill = float.NaN, int shift = 0)
    {
        Span<Complex> array = input[shift..];
        Vector128<float>[] results = new Vector128<float>[(array.Length / 2) + 1];
        int resultIndex = 0;
        for (int i = 0; i < array.Length; i += 2)
        {
            Vector128<float> item;
            // Reached only on an odd count, when the last complex has no partner, so its upper two
            // lanes get fill.
            if (i == array.Length - 1)
            {
                item = Vector128.Create(Convert.ToSingle(array[i].Real),
                    Convert.ToSingle(array[i].Imaginary),
                    fill,
                    fill); ;
            }
            else
            {
                item = Vector128.Create(Convert.ToSingle(array[i].Real),
                    Convert.ToSingle(array[i].Imaginary),
                    Convert.ToSingle(array[i + 1].Real),
                    Convert.ToSingle(array[i + 1].Imaginary));

                item = item.WithElement(3, Convert.ToSingle(array[i + 1].Imaginary));
            }

            results[resultIndex++] = item;
        }

        return results;
    }

    /// <summary>
    /// Same layout as ConvertToVectorPairs but keeps full double precision, two complexes in the
    /// four 64-bit lanes of a Vector256&lt;double&gt;; padding and the unwritten zero slot on even
    /// counts behave the same.
    /// </summary>
    public static Vector256<double>[] ConvertToVectorPairs2(this Span<Complex> input, double fill = double.NaN, int shift = 0)
    {
        Span<Complex> array = input[shift..];
        Vector256<double>[] results = new Vector256<double>[(array.Length / 2) + 1];
        int resultIndex = 0;
        for (int i = 0; i < array.Length; i += 2)
        {
            Vector256<double> item;
            if (i == array.Length - 1)
            {
                item = Vector256.Create(array[i].Real,
                    array[i].Imaginary,
                    fill,
                    fill); ;
            }
            else
            {
                item = Vector256.Create(array[i].Real,
                array[i].Imaginary,
                array[i + 1].Real,
                array[i + 1].Imaginary);
            }

            results[resultIndex++] = item;
        }

        return results;
    }

    /// <summary>
    /// Splits floats from index shift on into groups of four, rounding the vector count up: 10
    /// floats give end 8, two full vectors, then modulo 2 yields (a8, a9, fill, fill) as a third.
    /// With no remainder the array is exactly full and no padding vector is written.
    /// </summary>
    public static Span<Vector128<float>> ConvertToVector128(this Span<float> input, float fill = float.NaN, int shift = 0)
    {
        Span<float> array = input[shift..];

        int modulo = array.Length % Vector128<float>.Count;
        int end = array.Length - modulo;

        Vector128<float>[] results = new Vector128<float>[(array.Length / Vector128<float>.Count) + (modulo > 0 ? 1 : 0)];
        int resultIndex = 0;
        int i = 0;
        while (i < end)
        {
            // Lanes are set by hand, which matches Vector128<float>.Count being 4.
            results[resultIndex++] = Vector128.Create(array[i], array[i + 1], array[i + 2], array[i + 3]);

            i += Vector128<float>.Count;
        }

        if (modulo == 3)
        {
            results[resultIndex++] = Vector128.Create(array[i], array[i + 1], array[i + 2], fill); ;
        }
        else if (modulo == 2)
        {
            results[resultIndex++] = Vector128.Create(array[i], array[i + 1], fill, fill); ;
        }
        else if (modulo == 1)
        {
            results[resultIndex++] = Vector128.Create(array[i], fill, fill, fill);
        }

        return results;
    }
    /// <summary>
    /// Packs four complexes per Vector256&lt;float&gt; as re, im pairs from index 0, with no shift
    /// and no fill choice; a short tail is always padded with NaN. For example, 6 complexes give 2
    /// vectors, the second holding two complexes and then four NaN lanes, and
    /// DotProduct(Vector256&lt;float&gt;[], ...) counts that NaN padding to find the tail.
    /// </summary>
    public static Vector256<float>[] ConvertToVectorQuartets(this Span<Complex> array)
    {
        int modulo = array.Length % 4;
        int end = array.Length - modulo;



        Vector256<float>[] results = new Vector256<float>[(array.Length / 4) + (modulo > 0 ? 1 : 0)];
        int resultIndex = 0;
        int i = 0;
        while (i < end)
        {
            results[resultIndex++] = Vector256.Create(Convert.ToSingle(array[i].Real),
                Convert.ToSingle(array[i].Imaginary),
                Convert.ToSingle(array[i + 1].Real),
                Convert.ToSingle(array[i + 1].Imaginary),
                Convert.ToSingle(array[i + 2].Real),
                Convert.ToSingle(array[i + 2].Imaginary),
                Convert.ToSingle(array[i + 3].Real),
                Convert.ToSingle(array[i + 3].Imaginary));

            i += 4;
        }

        if (modulo == 3)
        {
            results[resultIndex++] = Vector256.Create(Convert.ToSingle(array[i].Real),
                Convert.ToSingle(array[i].Imaginary),
                Convert.ToSingle(array[i + 1].Real),
                Convert.ToSingle(array[i + 1].Imaginary),
                Convert.ToSingle(array[i + 2].Real),
                Convert.ToSingle(array[i + 2].Imaginary),
                float.NaN,
                float.NaN);
        }
        else if (modulo == 2)
        {
            results[resultIndex++] = Vector256.Create(Convert.ToSingle(array[i].Real),
                Convert.ToSingle(array[i].Imaginary),
                Convert.ToSingle(array[i + 1].Real),
                Convert.ToSingle(array[i + 1].Imaginary),
                float.NaN,
                float.NaN,
                float.NaN,
                float.NaN);
        }
        else if (modulo == 1)
        {
            results[resultIndex++] = Vector256.Create(Convert.ToSingle(array[i].Real),
                Convert.ToSingle(array[i].Imaginary),
                float.NaN,
                float.NaN,
                float.NaN,
                float.NaN,
                float.NaN,
                float.NaN);
        }
        return results;
    }

    /// <summary>
    /// Real dot product over every lane. Padding lanes take part, so vectors built with the default
    /// NaN fill give a NaN sum; needs SSE4.1.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float DotProduct(Span<Vector128<float>> a, Span<Vector128<float>> b)
    {
        float dotC = 0;
        for (int i = 0; i < a.Length; i++)
        {
            // Mask 0xF1: the high nibble multiplies all four lane pairs, the low nibble writes
            // their sum to lane 0 only.
            var prod = Sse41.DotProduct(a[i], b[i], 0xF1);
            dotC += prod.GetElement(0);
        }

        return dotC;
    }

    /// <summary>
    /// Complex product sum, without conjugation, over vectors that each hold two complexes. Whole
    /// vectors are multiplied in SIMD up to the largest even count. For an odd vector count the
    /// last vector is handled in scalar and only its low complex counts, so its upper lanes, where
    /// ConvertToVectorPairs puts fill, never reach the result.
    /// </summary>
    public static Complex DotProductComplex(Span<Vector128<float>> a, Span<Vector128<float>> b)
    {
        Vector128<float> sum = Vector128<float>.Zero;
        int end = a.Length - (a.Length % 2);
        int i = 0;
        for (; i < end; i += 1)
        {
            var prod = MultiplyComplexPairs(ref a[i], ref b[i]);
            sum = Sse.Add(sum, prod);
        }
        // Example: (1,2,3,4) times (1,0,1,0) is (1,2,3,4) lane-wise, folding to 1+3 and 2+4, which
        // is 4+6i.
        var rCom = new Complex(sum.GetElement(0) + sum.GetElement(2),
               sum.GetElement(1) + sum.GetElement(3));

        for (; i < a.Length; i++)
        {
            Complex c1 = new(a[i].GetElement(0), a[i].GetElement(1));
            Complex c2 = new(b[i].GetElement(0), b[i].GetElement(1));
            rCom += c1 * c2;
        }
        return rCom;
    }

    /// <summary>
    /// Double-precision twin of the method above, using the Vector256&lt;double&gt;
    /// MultiplyComplexPairs and needing AVX.
    /// </summary>
    public static Complex DotProductComplex(Span<Vector256<double>> a, Span<Vector256<double>> b)
    {
        Vector256<double> sum = Vector256<double>.Zero;
        int end = a.Length - (a.Length % 2);
        int i = 0;
        for (; i < end; i += 1)
        {
            var prod = MultiplyComplexPairs(ref a[i], ref b[i]);
            sum = Avx.Add(sum, prod);
        }
        var rCom = new Complex(sum.GetElement(0) + sum.GetElement(2),
               sum.GetElement(1) + sum.GetElement(3));

        for (; i < a.Length; i++)
        {
            Complex c1 = new(a[i].GetElement(0), a[i].GetElement(1));
            Complex c2 = new(b[i].GetElement(0), b[i].GetElement(1));
            rCom += c1 * c2;
        }
        return rCom;
    }

    /// <summary>
    /// Unlike DotProductComplex, runs the SIMD product over every vector including the last, so all
    /// four lanes of a padded vector are multiplied. A NaN fill makes the result NaN, while an
    /// all-zero vector adds nothing.
    /// </summary>
    public static Complex DotProductComplex2(Span<Vector128<float>> a, Span<Vector128<float>> b)
    {
        int modulo = a.Length % 2;
        int end = a.Length - modulo;

        int i = 0;
        Vector128<float> rVec = Vector128<float>.Zero;
        for (; i < a.Length; i++)
        {
            var prod = MultiplyComplexPairs(ref a[i], ref b[i]);
            rVec = Sse.Add(rVec, prod);
        }

        return new Complex(rVec.GetElement(0) + rVec.GetElement(2),
               rVec.GetElement(1) + rVec.GetElement(3));
    }

    /// <summary>
    /// Double-precision variant with the same every-lane behaviour.
    /// </summary>
    public static Complex DotProductComplex2(Span<Vector256<double>> a, Span<Vector256<double>> b)
    {
        int modulo = a.Length % 2;
        int end = a.Length - modulo;

        int i = 0;
        Vector256<double> rVec = Vector256<double>.Zero;
        for (; i < a.Length; i++)
        {
            var prod = MultiplyComplexPairs(ref a[i], ref b[i]);
            rVec = Avx.Add(rVec, prod);
        }

        return new Complex(rVec.GetElement(0) + rVec.GetElement(2),
               rVec.GetElement(1) + rVec.GetElement(3));
    }

    /// <summary>
    /// Sums a[i]*b[i], without conjugation, over complexes laid out four per Vector256&lt;float&gt;
    /// as ConvertToVectorQuartets does. Full vectors go through MultiplyComplexQuartets, and the
    /// eight lanes fold even to real and odd to imaginary. A last vector holding 1 to 3 complexes
    /// is done in scalar, and an empty a gives zero.
    /// </summary>
    public static Complex DotProduct(Vector256<float>[] a, Vector256<float>[] b)
    {
        if (Avx.IsSupported)
        {
            Vector256<float> sum = Vector256<float>.Zero;
            // modulo counts the complexes of a last vector that ConvertToVectorQuartets padded with
            // NaN; that vector is left to the scalar tail, which reads its low, middle and upper pairs.
            int modulo = a.Length == 0 ? 0 : Enumerable.Range(0, 4).TakeWhile(k => !float.IsNaN(a[^1].GetElement(2 * k))).Count() % 4;
            int end = a.Length - (modulo > 0 ? 1 : 0);

            int i = 0;
            for (; i < end; i += 1)
            {
                var prod = MultiplyComplexQuartets(ref a[i], ref b[i]);
                sum = Avx.Add(sum, prod);
            }
            Complex rcom = new(sum.GetElement(0) + sum.GetElement(2) + sum.GetElement(4) + sum.GetElement(6),
                sum.GetElement(1) + sum.GetElement(3) + sum.GetElement(5) + sum.GetElement(7));

            // i now equals end, the index of the padded vector, and each check adds one more of
            // its complexes.
            if (modulo > 0)
            {
                Complex c1 = new(a[i].GetElement(0), a[i].GetElement(1));
                Complex c2 = new(b[i].GetElement(0), b[i].GetElement(1));
                rcom += c1 * c2;
            }
            if (modulo > 1)
            {
                Complex c1 = new(a[i].GetElement(2), a[i].GetElement(3));
                Complex c2 = new(b[i].GetElement(2), b[i].GetElement(3));
                rcom += c1 * c2;
            }
            if (modulo > 2)
            {
                Complex c1 = new(a[i].GetElement(4), a[i].GetElement(5));
                Complex c2 = new(b[i].GetElement(4), b[i].GetElement(5));
                rcom += c1 * c2;
            }

            return rcom;
        }

        // Without AVX a plain Exception is thrown; there is no scalar path.
        throw new Exception("AVX required for processing vector256 based dot product.");
    }

    /// <summary>
    /// Returns (ar*br - ai*bi, ar*bi + ai*br) for each of the two pairs; the refs are only read.
    /// Worked: a=(1,2), b=(3,4) gives loadLow (3,3), loadHigh (4,4), mul (3,6), mul2 (4,8), swap
    /// (8,4), and AddSubtract, which subtracts in even lanes and adds in odd ones, gives (-5,10),
    /// that is (1+2i)(3+4i).
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector128<float> MultiplyComplexPairs(ref Vector128<float> a, ref Vector128<float> b)
    {
        Vector128<float> loadLow = Sse3.MoveLowAndDuplicate(b); // real1, real1, real2, real2
        Vector128<float> loadHigh = Sse3.MoveHighAndDuplicate(b); // imag1, imag1, imag2, imag2;
        Vector128<float> mul = Sse.Multiply(loadLow, a); // real1 * (real1, imag1, real2, imag2)
        Vector128<float> mul2 = Sse.Multiply(loadHigh, a); // imag1 * (real1, imag1, real2, imag2)
        // 0xB1 picks lanes 1,0,3,2, swapping each real and imaginary pair.
        Vector128<float> swap = Sse.Shuffle(mul2, mul2, 0xB1); // imag1 * (imag1, real1, imag2, real2)
        return Sse3.AddSubtract(mul, swap); // real part:   (real1 * real1) - (imag1 * imag1)
                                            //             (real1 * imag1) + (imag1 * real1)
                                            //             (real2 * real2) - (imag2 * imag2)
                                            //             (real2 * imag2) + (imag2 * real2)
    }

    /// <summary>
    /// Same arithmetic for two double complexes in a Vector256&lt;double&gt;; needs AVX.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<double> MultiplyComplexPairs(ref Vector256<double> a, ref Vector256<double> b)
    {
        Vector256<double> loadLow = Avx.DuplicateEvenIndexed(b); // real1, real1, real2, real2
        // The imaginary parts of b are gathered element by element rather than with one
        // instruction.
        Vector256<double> loadHigh = Vector256.Create(b.GetElement(1), b.GetElement(1), b.GetElement(3), b.GetElement(3)); // imag1, imag1, imag2, imag2;
        Vector256<double> mul = Avx.Multiply(loadLow, a); // real1 * (real1, imag1, real2, imag2)
        Vector256<double> mul2 = Avx.Multiply(loadHigh, a); // imag1 * (real1, imag1, real2, imag2)
        // For doubles each bit of 0x05 picks a lane within its 128-bit half: bits 1,0,1,0 give
        // lanes (1,0,3,2), the same swap 0xB1 does for floats.
        Vector256<double> swap = Avx.Shuffle(mul2, mul2, 0x05); // imag1 * (imag1, real1, imag2, real2)
        return Avx.AddSubtract(mul, swap); // real part:   (real1 * real1) - (imag1 * imag1)
                                           //             (real1 * imag1) + (imag1 * real1)
                                           //             (real2 * real2) - (imag2 * imag2)
                                           //             (real2 * imag2) + (imag2 * real2)
    }

    /// <summary>
    /// Gives the same per-pair product as MultiplyComplexPairs but duplicates a instead of b and
    /// fuses the last multiply with the add and subtract, so it needs FMA as well as SSE3. Lane 0
    /// is ar*br - ai*bi, lane 1 is ar*bi + ai*br.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector128<float> MultiplyComplexPairs2(ref Vector128<float> a, ref Vector128<float> b)
    {
        Vector128<float> swapped = Sse.Shuffle(b, b, 0xB1); // swaps the realand imaginary
                                                            // imag, real, imag, real
        Vector128<float> a2 = Sse3.MoveHighAndDuplicate(a);
        Vector128<float> a1 = Sse3.MoveLowAndDuplicate(a);
        Vector128<float> prod2 = Sse.Multiply(a2, swapped);
        //fmaddsub adds odd indices while subtracting even ones
        return Fma.MultiplyAddSubtract(a1, b, prod2);
    }

    /// <summary>
    /// Four-complex version of MultiplyComplexPairs. The AVX duplicate and shuffle work inside each
    /// 128-bit half, so pairs never mix across halves, and lanes (0,1) through (6,7) each hold one
    /// product.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<float> MultiplyComplexQuartets(ref Vector256<float> a, ref Vector256<float> b)
    {
        Vector256<float> loadLow = Avx.DuplicateEvenIndexed(b); // real1, real1, real2, real2
        Vector256<float> loadHigh = Avx.DuplicateOddIndexed(b); // imag1, imag1, imag2, imag2;
        Vector256<float> mul = Avx.Multiply(loadLow, a); // real1 * (real1, imag1, real2, imag2)
        Vector256<float> mul2 = Avx.Multiply(loadHigh, a); // imag1 * (real1, imag1, real2, imag2)
        Vector256<float> swap = Avx.Shuffle(mul2, mul2, 0xB1); // imag1 * (imag1, real1, imag2, real2)
        Vector256<float> addsub = Avx.AddSubtract(mul, swap); // real part:   (real1 * real1) - (imag1 * imag1)
                                                              //             (real1 * imag1) + (imag1 * real1)
                                                              //             (real2 * real2) - (imag2 * imag2)
                                                              //             (real2 * imag2) + (imag2 * real2)
        return addsub;
    }

    /// <summary>
    /// Element-wise product into a new array of A's length. Each step reads a whole
    /// Vector&lt;double&gt; at i, so A.Length must be a multiple of Vector&lt;double&gt;.Count (4
    /// where that vector is 256 bits) and B at least as long, or the constructor throws on the
    /// remainder. An empty A gives an empty array.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double[] MultiplyDoubleArrays(double[] A, double[] B)
    {
        int c = Vector<double>.Count;
        double[] result = new double[A.Length];

        int i = 0;
        while (i < A.Length)
        {
            var v1 = new Vector<double>(A, i);
            var v2 = new Vector<double>(B, i);
            (v1 * v2).CopyTo(result, i);

            i += c;
        }
        return result;
    }
    /// <summary>
    /// Scales every element of A by b, which is broadcast into each lane; the same length rule as
    /// the array overload applies.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double[] MultiplyDoubleArrays(double[] A, double b)
    {
        int c = Vector<double>.Count;
        Vector<double> b2 = new(b);
        double[] result = new double[A.Length];

        int i = 0;
        while (i < A.Length)
        {
            var v1 = new Vector<double>(A, i);
            (v1 * b2).CopyTo(result, i);

            i += c;
        }
        return result;
    }

    /// <summary>
    /// Element-wise sum, with the same length rules as MultiplyDoubleArrays.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double[] AddDoubleArrays(double[] A, double[] B)
    {
        int c = Vector<double>.Count;
        double[] result = new double[A.Length];

        int i = 0;
        while (i < A.Length)
        {
            var v1 = new Vector<double>(A, i);
            var v2 = new Vector<double>(B, i);
            (v1 + v2).CopyTo(result, i);

            i += c;
        }
        return result;
    }
    /// <summary>
    /// Adds b to every element of A; A.Length must be a multiple of Vector&lt;double&gt;.Count.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double[] AddDoubleArrays(double[] A, double b)
    {
        int c = Vector<double>.Count;
        Vector<double> b2 = new(b);
        double[] result = new double[A.Length];

        int i = 0;
        while (i < A.Length)
        {
            var v1 = new Vector<double>(A, i);
            (v1 + b2).CopyTo(result, i);

            i += c;
        }
        return result;
    }
}
