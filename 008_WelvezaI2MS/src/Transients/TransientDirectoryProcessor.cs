/*
 * Walks the stori byte files of a provider in two ways. ValidateTransients reads only summaries,
 * one file after another, and totals peaks and the m/z range. ProcessDirectory reads full
 * transients in parallel or serially, skips filtered scans, runs the transient processor and
 * gathers its ions; read failures are thrown together once every file has been tried. With a
 * loader, peak counts are recorded per transient and, after a run without failures, the ions and
 * scan info ranges are stored.
 */
using System.Collections.Concurrent;
using Welveza.Tools;
using Welveza.I2MS.Database.I2MS;

namespace Welveza.I2MS.Transients;

public class TransientDirectoryProcessor
{
    private readonly IThresholdAggregator? _aggregator;

    public TransientDirectoryProcessor( IThresholdAggregator? aggregator = null )
    {
        _aggregator = aggregator;
    }

    /// <summary>
    /// Returns null rather than a partial result when cancellation is seen before a file is read.
    /// </summary>
    public TransientValidationResult ValidateTransients( IStoriBytesProvider flatBufferProvider, StoriBytesReader reader, CancellationToken token = default, IProgress<double>? progress = null, Func<string, bool>? shouldInclude = null )
    {
        var flatBufferCount = flatBufferProvider.GetFileCount();

        if ( flatBufferCount == 0 )
            throw new Exception( "Couldn't find any stori files to be processed." );

        var processedCount = 0;
        var totalPeakCount = 0L;
        // These are sentinels: if no file has peaks, the result keeps double.MaxValue and
        // double.MinValue as its m/z bounds.
        var minimumMz = double.MaxValue;
        var maximumMz = double.MinValue;

        foreach ( var file in flatBufferProvider.GetStoriBytes( shouldInclude ) )
        {
            if(token.IsCancellationRequested)
                return null;

            var summary = reader.ReadSummary( file );

            if ( summary.PeakCount > 0 )
            {
                totalPeakCount += summary.PeakCount;
                minimumMz = Math.Min( minimumMz, summary.MinMz );
                maximumMz = Math.Max( maximumMz, summary.MaxMz );
            }
            // Every file advances progress, peakless ones included, so 3 of 4 files reports 0.75.
            progress?.Report( ++processedCount / (double)flatBufferCount );
        }

        return new TransientValidationResult( flatBufferCount, totalPeakCount, minimumMz, maximumMz );
    }

    public IEnumerable<ISingleIon> ProcessDirectory(
        IStoriBytesProvider flatBufferProvider,
        StoriBytesReader reader,
        ITransientProcessor processor,
        StoriGroupLoader? loader = null,
        ScanFilter? scanFilter = null,
        ParallelOptions? po = null,
        CancellationToken token = default,
        IProgress<double>? progress = null,
        Func<string, bool>? shouldInclude = null
    )
    {
        var flatBufferCount = flatBufferProvider.GetFileCount();

        if ( flatBufferCount > 0 )
        {
            // These bags accept concurrent adds from parallel iterations; ion order is not kept.
            var ionsAgg = new ConcurrentBag<ISingleIon>();
            var exceptions = new ConcurrentBag<Exception>();

            TaskUtility.RunParallelOrSerialForEach(
                flatBufferProvider.GetStoriBytes( shouldInclude ),
                po,
                ( file, state ) =>
                {
                    // Break stops new iterations and the current one returns at once;
                    // state may be null on the serial path.
                    if ( token.IsCancellationRequested )
                    {
                        state?.Break();
                        return;
                    }

                    TransientInfo? ti;
                    try
                    {
                        ti = reader.Read( file );
                    }
                    catch ( Exception ex )
                    {
                        // A failed read is recorded and that file skipped; the other files
                        // continue and all failures surface together below.
                        exceptions.Add( new TopDownException( $"Failed to read {file.FileName}.", ex ) );
                        return;
                    }

                    // The total count is recorded before the scan filter and the filtered count
                    // after it, so the two differ by the excluded transients.
                    loader?.LoadTotalTransientPeakCount( ti );

                    //NOTE: Sync the filter with that in StoriTransientProcessor.GetScanNumbers
                    if ( scanFilter?.Exclude( ti.ScanNumber ) ?? false )
                    {
                        // Excluded scans are tallied under ScanFilter with their peak count.
                        _aggregator?.Increment( ThresholdEvent.ScanFilter, ti.Peaks.Count );
                        return;
                    }

                    // We want to allow saving outside of a DB
                    var groupId = 1;
                    if ( loader is not null )
                    {
                        groupId = loader.Id;
                        loader.LoadFilteredTransientPeakCount( ti );
                    }

                    var result = processor.ProcessTransient( groupId, ti );
                    foreach ( var item in result )
                    {
                        ionsAgg.Add( item );
                    }
                },
                count => progress?.Report( count / (double)flatBufferCount )
            );

            progress?.Report( 1 );

            // Any read failure throws before the loader stores ions, so a partial set is never
            // loaded.
            if ( exceptions.Any() )
                throw new AggregateException( "Unable to read all stori files.", exceptions );

            if ( loader is not null )
            {
                // Prepare all the merged peaks
                loader.LoadSingleIons( ionsAgg );
                // Add scan info ranges for merged peaks
                var sirs = flatBufferProvider.GetScanInfoRanges();
                // The provider may return no ranges, in which case only ions are loaded.
                if ( sirs is not null )
                    loader.LoadScanInfoRanges( sirs );
            }

            return ionsAgg;
        }
        else
        {
            throw new Exception( "Couldn't find any stori files to be processed." );
        }
    }
}
