/*
 * Writes MsalignTarget objects to an msalign text file, creating or overwriting it. Each target
 * becomes a BEGIN IONS … END IONS block, preceded by a blank line. Header fields come from the
 * target and its precursor. Each fragment is then written as a tab-separated line of mass, summed
 * intensity and the charge of its first charge state. Writing stops with an exception at the first
 * target holding more than one precursor; the using disposal still flushes the blocks already
 * written.
 */
using Welveza.SpectralProcessing;

namespace Welveza.IO.Msalign;

public class MsalignWriter
{
    /// <summary>
    /// Writes targets to an msalign file
    /// </summary>
    public static async Task Write(string outputPath, ICollection<MsalignTarget> targets)
    {
        using var writer = new StreamWriter(outputPath);
        foreach (var target in targets)
        {
            if (target.Precursors.Count > 1)
            {
                throw new TopDownException("Msalign targets can only contain 1 precursor.");
            }

            // Only the precursor's first charge state supplies PRECURSOR_CHARGE.
            var precursorChargeState = target.Precursor.ChargeStates.First();
            
            await writer.WriteLineAsync();
            await writer.WriteLineAsync("BEGIN IONS");
            await writer.WriteLineAsync($"ID={target.Id}");
            await writer.WriteLineAsync($"FRACTION_ID={target.FractionId}");
            await writer.WriteLineAsync($"FILE_NAME=" + target.Filename);
            // Numeric fields go through the invariant culture, so decimals use '.' whatever the
            // machine's locale. A null retention time prints as an empty value.
            await writer.WriteLineAsync(FormattableString.Invariant($"RETENTION_TIME={target.RetentionTime}"));
            // SCANS takes the first fragment scan, while FRAGMENT_SCANS lists them all; for
            // example, scans {10, 11} give SCANS=10 and FRAGMENT_SCANS with 10 and 11 separated by
            // a tab.
            await writer.WriteLineAsync($"SCANS={target.ScanNumbers.First()}");
            await writer.WriteLineAsync("FRAGMENT_SCANS=" + string.Join("\t", target.ScanNumbers));
            await writer.WriteLineAsync($"LEVEL={target.Level}");
            await writer.WriteLineAsync("ACTIVATION=" + target.FragmentationMethodId);
            await writer.WriteLineAsync($"MS_ONE_ID={target.PrecursorId}");
            // MS_ONE_SCAN takes the first precursor scan, and PRECURSOR_SCANS lists all of them
            // separated by tabs.
            await writer.WriteLineAsync($"MS_ONE_SCAN={target.PrecursorScanNumbers.First()}");
            await writer.WriteLineAsync("PRECURSOR_SCANS=" + string.Join("\t", target.PrecursorScanNumbers));
            await writer.WriteLineAsync(FormattableString.Invariant($"PRECURSOR_MZ={target.Mz}"));
            await writer.WriteLineAsync($"PRECURSOR_CHARGE={precursorChargeState.Charge}");
            await writer.WriteLineAsync(FormattableString.Invariant($"PRECURSOR_MASS={target.Precursor.Mass}"));
            await writer.WriteLineAsync(FormattableString.Invariant($"PRECURSOR_INTENSITY={target.Precursor.Intensity}"));
            foreach (var fragment in target.Fragments)
            {
                await writer.WriteLineAsync(FormattableString.Invariant($"{fragment.Mass}\t{fragment.SumIntensity}\t{fragment.ChargeStates.First().Charge}"));
            }

            await writer.WriteLineAsync("END IONS");
        }
    }
}
