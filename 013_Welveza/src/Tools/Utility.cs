using Welveza.Biochemistry;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using TopDownProteomics;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;
using TopDownProteomics.Proteomics;

namespace Welveza.Tools
{
    /// <summary>
    /// Class to hold extensions and tools
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// Launch a default application, equivalent to double-clicking the file
        /// </summary>
        /// <param name="filePath">Path to the file</param>
        public static void LaunchDefaultApplication(string filePath) =>
            Process.Start(new ProcessStartInfo(filePath) { UseShellExecute = true }); // Here's the magic!!!

        /// <summary>
        /// Safely convert an object to a struct
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="o">Object to convert</param>
        /// <param name="defaultValue">Default value</param>
        /// <returns>Converted object or <paramref name="defaultValue"/> if can't be converted</returns>
        public static T GetSafe<T>(this object o, T defaultValue = default) where T : struct
        {
            if (o is DBNull)
            {
                return defaultValue;
            }
            else if (typeof(T).GetTypeInfo().IsEnum)
            {
                // Enums accept an int or long value, or a name string. Enum.Parse throws for
                // unknown names. A null or any other type reaches the TopDownException.
                if (o is int || o is long)
                {
                    return (T)Enum.ToObject(typeof(T), o);
                }
                else if (o is string strVal)
                {
                    return (T)Enum.Parse(typeof(T), strVal);
                }
                else
                {
                    throw new TopDownException("Can't convert enum.");
                }
            }
            else if (o != null && !(o is string str && string.IsNullOrEmpty(str)))
            {
                // Invariant culture makes "1.5" parse the same under any machine locale. Null and
                // empty strings skip this and return defaultValue. Values that cannot convert
                // throw rather than falling back.
                return (T)Convert.ChangeType(o, typeof(T), CultureInfo.InvariantCulture);
            }

            return defaultValue;
        }

        /// <summary>
        /// Safely convert an object to a nullable struct
        /// </summary>
        /// <typeparam name="T">Type to convert to</typeparam>
        /// <param name="o">Object to convert</param>
        /// <returns>Converted object or null if can't be converted</returns>
        public static T? GetSafeNullable<T>(this object o) where T : struct
            => o is DBNull ? null : o != null && !(o is string str && string.IsNullOrEmpty(str))
                ? (T)Convert.ChangeType(o, typeof(T), CultureInfo.InvariantCulture)
                : (T?)null;

        /// <summary>
        /// Safely convert an object to a string
        /// </summary>
        /// <param name="o">Object to convert</param>
        /// <returns>Converted object or <see cref="string.Empty"/> if can't be converted</returns>
        public static string GetSafeString(this object o) =>
            o is DBNull ? string.Empty : o?.ToString() ?? string.Empty;

        /// <summary>
        /// Convert an array of structs to a byte array
        /// </summary>
        /// <typeparam name="T">Type of </typeparam>
        /// <param name="array">Any struct</param>
        /// <returns>Converted array</returns>
        public static byte[] ConvertToByteArray<T>(this T[] array) where T : struct
        {
            // The byte length is element count times the marshalled size, e.g. 3 doubles give 24
            // bytes. Buffer.BlockCopy only accepts arrays of primitive types.
            byte[] bytes = new byte[array.Length * Marshal.SizeOf<T>()];
            Buffer.BlockCopy(array, 0, bytes, 0, bytes.Length);
            return bytes;
        }

        /// <summary>
        /// Convert a byte array to a struct array
        /// </summary>
        /// <typeparam name="T">Type of </typeparam>
        /// <param name="bytes">Byte array from conversion of struct</param>
        /// <returns>Converted array</returns>
        public static T[] ConvertFromByteArray<T>(byte[] bytes) where T : struct
        {
            // bytes.Length must be a whole multiple of the element size, e.g. 16 bytes give 2
            // doubles.
            T[] array = new T[bytes.Length / Marshal.SizeOf<T>()];
            Buffer.BlockCopy(bytes, 0, array, 0, bytes.Length);
            return array;
        }

        /// <summary>
        /// Convert all items to another
        /// </summary>
        /// <remarks>
        /// Equivalent to <see cref="Array.ConvertAll{TInput, TOutput}(TInput[], Converter{TInput, TOutput})"/> without the delegate
        /// </remarks>
        /// <typeparam name="TInput"></typeparam>
        /// <typeparam name="TOutput"></typeparam>
        /// <param name="array">Input array</param>
        /// <param name="converter">Converter function</param>
        /// <returns>Converted items</returns>
        public static TOutput[] ConvertAll<TInput, TOutput>(this TInput[] array, Func<TInput, TOutput> converter)
        {
            TOutput[] arrayOut = new TOutput[array.Length];

            for (int i = 0; i < array.Length; i++)
                arrayOut[i] = converter(array[i]);

            return arrayOut;
        }

        /// <summary>
        /// Double version of <see cref="Interlocked.Add(ref int, int)"/> performed as atomic operation
        /// </summary>
        /// <param name="variable">The variable to be added</param>
        /// <param name="valueToAdd">The value to add</param>
        public static void AtomicDoubleAdd(ref double variable, double valueToAdd)
        {
            double initialValue;
            do
            {
                // Compare-and-swap loop. If another thread changes variable between this read and
                // the exchange, the exchange fails and the add is retried, so no concurrent add is
                // lost.
                initialValue = variable;
            }
            while (Interlocked.CompareExchange(ref variable,
                initialValue + valueToAdd, initialValue) != initialValue);
        }

        /// <summary>
        /// Float version of <see cref="Interlocked.Add(ref int, int)"/> performed as atomic operation
        /// </summary>
        /// <param name="variable">The variable to be added</param>
        /// <param name="valueToAdd">The value to add</param>
        public static void AtomicAdd(ref float variable, float valueToAdd)
        {
            float initialValue;
            do
            {
                // Same retry loop as the double version.
                initialValue = variable;
            }
            while (Interlocked.CompareExchange(ref variable,
                initialValue + valueToAdd, initialValue) != initialValue);
        }

        /// <summary>
        /// Increment and report progress as atomically as possible
        /// </summary>
        /// <param name="progress">Progress object to call Report(double) on</param>
        /// <param name="total">Total items to get progress over</param>
        /// <param name="count">Count of items</param>
        public static void IncrementAndReportProgress(IProgress<double>? progress, int total, ref int count)
        {
            // Reports the fraction done, e.g. the 3rd of 12 items reports 0.25. The count is only
            // incremented when progress is non-null and total is positive.
            if (progress != null && total > 0) progress.Report((double)Interlocked.Increment(ref count) / total);
        }

        /// <summary>
        /// Transform terminus to custom type
        /// </summary>
        /// <param name="terminus">Terminus to transform</param>
        public static ModificationTerminalSpecificity ToModificationTerminalSpecificity(this Terminus? terminus)
        {
            // No terminus means the modification may sit anywhere. Every non-N terminus maps to C.
            if (terminus == null)
                return ModificationTerminalSpecificity.Anywhere;

            return terminus == Terminus.N ? ModificationTerminalSpecificity.N : ModificationTerminalSpecificity.C;
        }
    }
}
