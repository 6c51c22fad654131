/*
 * Turns recorded ion transients (text-headed .dat files, every entry of a zip archive, or per-scan
 * transients from a RawFileReader) into FlatBuffers Stori records, written either as one file each
 * or as entries of a single zip archive. Each source becomes a lazy sequence of StoriInput pairs,
 * and each pair's loader yields a TransientInfo: 16-bit samples with pointsToSkip leading points
 * dropped, mean-centred and zero-padded to a power of two. ConvertDataToStoriBytes then runs an
 * in-place real FFT and keeps the bins inside the scan's m/z range. It picks peaks with a
 * median/MAD threshold and a distance filter, and serialises a short complex section around each
 * peak with its frequency, SNR and m/z. For archives, parallel workers produce byte arrays and one
 * background task writes them into the zip.
 */
using Google.FlatBuffers;
using MathNet.Numerics.IntegralTransforms;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Compression;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using thermofisher.schema.stori;
using Welveza.SpectralProcessing;
using Welveza.Brimerel;
using Welveza.I2MS.Transients;
using MathNet.Numerics;

namespace Welveza.I2MS.IO;

/// <summary>
/// The static byte conversion and embedded-transient loader need no instance; the instance loaders
/// all read pointsToSkip.
/// </summary>
public class RawTransientConverter
{
    /// <summary>
    /// From initial testing it is unclear why we have to pad, but using the power of two doesn't appear
    /// to work so pad 2
    /// </summary>
    private const int MathNetNumericsBuffer = 2;
    /// <summary>
    /// Number of leading 16-bit samples dropped from each transient before centring and padding;
    /// every loader call in this class passes it as numberPointsToIgnore.
    /// </summary>
    private int pointsToSkip = 1024;

    /// <summary>
    /// Converts each *.dat file directly under the input directory into its own .stori file in the
    /// output directory, in parallel; throws ArgumentException when the input directory is missing.
    /// </summary>
    public async Task ConvertDirectory(
        string inputDirectoryPath,
        string outputdirectoryPath,
        ParallelOptions po,
        double snCutoff = 14d,
        CancellationToken token = default,
        IProgress<double>? progress = null)
    {
        DirectoryInfo directory = new DirectoryInfo(inputDirectoryPath);

        if (!directory.Exists)
        {
            throw new ArgumentException($"Directory '{inputDirectoryPath}' doesn't exist.");
        }

        FileInfo[] files = directory.GetFiles("*.dat");

        // Only the degree of parallelism is taken from po; cancellation comes from token.
        ParallelOptions newPo = new ParallelOptions()
        {
            MaxDegreeOfParallelism = po.MaxDegreeOfParallelism,
            CancellationToken = token,
        };

        int count = 0;
        // Progress is the share of finished files, e.g. 3 of 12 done reports 0.25; the counter is
        // shared by all workers, hence Interlocked.
        await Parallel.ForEachAsync(files, newPo, async (file, t) =>
        {
            string newName = CreateStoriFileName(file.Name);

            await ConvertDatToStori(
                file.FullName,
                Path.Combine(outputdirectoryPath, newName),
                snCutoff);

            Interlocked.Increment(ref count);
            progress?.Report((double)count / files.Length);
        });
    }

    /// <summary>
    /// Same directory scan as ConvertDirectory, but all results go into one zip archive at
    /// outputFilePath, with the file count as the progress denominator.
    /// </summary>
    public async Task ConvertDirectoryToStorx(
        string inputDirectoryPath,
        string outputFilePath,
        ParallelOptions po,
        double snCutoff = 14d,
        IProgress<double>? progress = null,
        CancellationToken token = default)
    {
        DirectoryInfo directory = new DirectoryInfo(inputDirectoryPath);

        if (!directory.Exists)
        {
            throw new ArgumentException($"Directory '{inputDirectoryPath}' doesn't exist.");
        }

        FileInfo[] files = directory.GetFiles("*.dat");

        IEnumerable<StoriInput> getData = StateMachineFromFiles(files);

        await ConvertToStorx(getData, files.Length, outputFilePath, po, snCutoff, token, progress);
    }

    /// <summary>
    /// Lazy iterator: only the entry name is computed up front, and the file is opened when a
    /// worker calls the loader.
    /// </summary>
    private IEnumerable<StoriInput> StateMachineFromFiles(FileInfo[] files)
    {
        foreach (var file in files)
        {
            yield return new StoriInput(
                CreateStoriFileName(file.Name),
                async () => await Open(file.FullName, true, pointsToSkip));
        }
    }

    public async Task ConvertDatxToStorx(
        string inputFilePath,
        string outputFilePath,
        ParallelOptions po,
        double snCutoff = 14d,
        IProgress<double>? progress = null,
        CancellationToken token = default)
    {
        FileInfo file = new FileInfo(inputFilePath);

        if (!file.Exists)
        {
            throw new ArgumentException($"File '{inputFilePath}' doesn't exist.");
        }

        // The archive must stay open until ConvertToStorx returns, because the iterator reads
        // entries only as workers pull them.
        using var existingFile = ZipFile.Open(inputFilePath, ZipArchiveMode.Read);
 
        IEnumerable<StoriInput> getData = StateMachineFromZip(existingFile);

        await ConvertToStorx(getData, existingFile.Entries.Count, outputFilePath, po, snCutoff, token, progress);
    }

    /// <summary>
    /// Each entry is copied into its own MemoryStream during iteration because the entry stream is
    /// disposed when the iterator moves on, while the loader runs later on a parallel worker. The
    /// BinaryReader in Open then disposes that MemoryStream.
    /// </summary>
    private IEnumerable<StoriInput> StateMachineFromZip(ZipArchive zip)
    {
        foreach (var entry in zip.Entries)
        {
            using var stream = entry.Open();
                
            var memoryStream = new MemoryStream();
            stream.CopyTo(memoryStream);
            memoryStream.Position = 0;

            yield return new StoriInput(
                CreateStoriFileName(entry.Name),
                async () =>  await Open(memoryStream, true, pointsToSkip));
        }
    }

    /// <summary>
    /// Reads transients embedded per scan in a RawFileReader file; the progress denominator is the
    /// inclusive scan range, e.g. scans 5 to 14 give 10.
    /// </summary>
    public async Task ConvertRawFileTransientsToStorx(
        string inputFilePath,
        string outputFilePath,
        ParallelOptions po,
        double snCutoff = 14d,
        IProgress<double>? progress = null,
        CancellationToken token = default)
    {
        FileInfo rawFile = new FileInfo(inputFilePath);

        if (!rawFile.Exists)
        {
            throw new ArgumentException($"File '{inputFilePath}' doesn't exist.");
        }

        using RawFileReader reader = new RawFileReader(rawFile.FullName);

        // The reader stays open until conversion ends, since the deferred loaders call into it.
        IEnumerable<StoriInput> getData = StateMachineFromRaw(reader);

        await ConvertToStorx(
            getData,
            reader.LastScanNumber - reader.FirstScanNumber + 1,
            outputFilePath,
            po,
            snCutoff,
            token,
            progress);
    }

    private IEnumerable<StoriInput> StateMachineFromRaw(RawFileReader reader)
    {
        for (int i = reader.FirstScanNumber; i <= reader.LastScanNumber; i++)
        {
            string newName = $"flatbuffer_{i}.stori";
            // Copies the loop variable so each deferred loader captures its own scan number; a
            // for-loop variable is shared across iterations and the lambda would otherwise see its
            // later value.
            int scanNumber = i;

            yield return new StoriInput(
                newName,
                async () => await OpenEmbeddedTransient(reader, scanNumber, true, pointsToSkip));
        }
    }

    /// <summary>
    /// Producer/consumer pipeline: parallel workers load and convert each input and queue the
    /// bytes, while a single background task is the only user of the ZipArchive and writes entries
    /// in arrival order. Any failure deletes the partial output file and rethrows.
    /// </summary>
    private async Task ConvertToStorx(
        IEnumerable<StoriInput> files,
        int fileCount,
        string outputFilePath,
        ParallelOptions po,
        double snCutoff = 14d,
        CancellationToken token = default,
        IProgress<double>? progress = null
    )
    {
        BlockingCollection<Tuple<string, byte[]>>? filesCollection = null;
            
        try
        {
            filesCollection = new BlockingCollection<Tuple<string, byte[]>>();

            Task task = Task.Run(() =>
            {
                try
                {
                    using ZipArchive zip = ZipFile.Open(outputFilePath, ZipArchiveMode.Create);

                    int count = 0;
                    // The loop ends once CompleteAdding has been called and the queue is drained,
                    // or throws when token is cancelled.
                    foreach (var (fileName, data) in filesCollection.GetConsumingEnumerable(token))
                    {
                        var entry = zip.CreateEntry(fileName);

                        using (var stream = entry.Open())
                        {
                            stream.Write(data, 0, data.Length);
                            stream.Close();
                        }

                        // Progress counts written entries, so it trails conversion; e.g. 50 of 200
                        // written reports 0.25.
                        progress?.Report((double)(++count) / fileCount);
                    }
                }
                catch
                {
                    // The using declaration has already disposed the archive when this catch runs,
                    // so the file handle is released before deletion.
                    TryDeleteFile(outputFilePath);

                    throw;
                }
            });

            ParallelOptions newPo = new ParallelOptions()
            {
                MaxDegreeOfParallelism = po.MaxDegreeOfParallelism,
                CancellationToken = token,
            };

            try
            {
                await Parallel.ForEachAsync(files, newPo, async (file, t) =>
                {
                    (string fileName, Func<Task<TransientInfo>> getTransientInfo) = file;

                    // Loading, transform and peak picking all run on the worker, so only finished
                    // byte arrays reach the queue.
                    byte[] data = ConvertDataToStoriBytes(await getTransientInfo(), snCutoff);

                    filesCollection.Add(
                        Tuple.Create(fileName, data),
                        t);
                });
            }
            catch
            {
                // Lets the writer finish and release the archive before the producer error is
                // rethrown.
                filesCollection.CompleteAdding();
                try { task.Wait(); } catch { /* producer error takes precedence */ }

                throw;
            }

            // Tells the writer no more entries will come; without it GetConsumingEnumerable would
            // block and Wait would never return.
            filesCollection.CompleteAdding();

            // Blocks until the archive is written and closed; a writer failure surfaces here as an
            // AggregateException, and the outer catch then deletes the file.
            task.Wait();
        }
        catch
        {
            TryDeleteFile(outputFilePath);

            throw;
        }
    }

    /// <summary>
    /// Single-file path: load, convert and write the bytes, replacing any existing file at
    /// outputFilePath.
    /// </summary>
    public async Task ConvertDatToStori(
        string transientFilePath,
        string outputFilePath,
        double snCutoff = 14d)
    {
        byte[] data = await ConvertDatToStoriBytes(transientFilePath, snCutoff);

        File.WriteAllBytes(outputFilePath, data);
    }

    /// <summary>
    /// Create a usable ITransients file name from the '.dat' file name
    /// </summary>
    /// <param name="transientFilePath"></param>
    /// <returns></returns>
    private static string CreateStoriFileName(string transientFilePath)
    {
        // remove the file extension
        string fileName = Path.GetFileNameWithoutExtension(transientFilePath);

        // file name matches 'flatbuffer_#####.dat'
        int scanNumberIndex = fileName.IndexOf('_');

        // Everything after the first underscore is kept, e.g. 'flatbuffer_00123.dat' becomes
        // 'flatbuffer_00123.stori' and 'scan_7_b.dat' becomes 'flatbuffer_7_b.stori'; a name
        // without an underscore keeps its stem, so 'abc.dat' becomes 'abc.stori'.
        if (scanNumberIndex >= 0)
        {
            // parse the second half of the name minus the _
            return $"flatbuffer_{fileName.Substring(scanNumberIndex + 1)}.stori";
        }

        // parsing error
        return $"{fileName}.stori";
    }

    /// <summary>
    /// Loads the .dat file padded and with the instance's skip count, then converts it.
    /// </summary>
    public async Task<byte[]> ConvertDatToStoriBytes(string transientFilePath, double snCutoff = 14d)
    {
        TransientInfo transientData = await Open(transientFilePath, true, pointsToSkip);

        return ConvertDataToStoriBytes(transientData, snCutoff);
    }

    /// <summary>
    /// Needs headers Range ('start,end', invariant culture), Filename, User SN, Bandwidth and one
    /// calibration pair; a missing single key throws KeyNotFoundException, a missing pair
    /// InvalidDataException. Data must hold PaddedLength + 2 floats and is overwritten by the
    /// transform.
    /// </summary>
    internal static byte[] ConvertDataToStoriBytes(TransientInfo transientData, double snCutoff = 14d)
    {
        float[] data = transientData.Data;

        string[] range = transientData.Headers["Range"].Split(',');
        float startMz = Convert.ToSingle(range[0], System.Globalization.CultureInfo.InvariantCulture);
        float endMz = Convert.ToSingle(range[1], System.Globalization.CultureInfo.InvariantCulture);

        string fileName = transientData.Headers["Filename"];
        long scanNumber = Convert.ToInt64(transientData.Headers["User SN"], System.Globalization.CultureInfo.InvariantCulture);

        double calB;
        double calC;
        // Source Coeff1/2 take precedence over Conversion Parameter B/C when both are present.
        if (transientData.Headers.ContainsKey("Source Coeff1"))
        {
            calB = double.Parse(transientData.Headers["Source Coeff1"], System.Globalization.CultureInfo.InvariantCulture);
            calC = double.Parse(transientData.Headers["Source Coeff2"], System.Globalization.CultureInfo.InvariantCulture);
        }
        else if (transientData.Headers.ContainsKey("Conversion Parameter B"))
        {
            calB = double.Parse(transientData.Headers["Conversion Parameter B"], System.Globalization.CultureInfo.InvariantCulture);
            calC = double.Parse(transientData.Headers["Conversion Parameter C"], System.Globalization.CultureInfo.InvariantCulture);
        }
        else
        {
            throw new InvalidDataException("Could not find Cal B/C parameters in the transient file");
        }

        // Twice the Bandwidth header serves as the sampling rate in the bin-to-frequency
        // conversions below, e.g. Bandwidth 500000 gives 1000000; OpenEmbeddedTransient stores
        // half its rate, so the doubling restores it.
        float timeDuration = float.Parse(transientData.Headers["Bandwidth"], System.Globalization.CultureInfo.InvariantCulture) * 2;

        // Converts the scan's m/z window into FFT bin bounds for the padded length.
        Range range2 = mz_to_ffreq(startMz, endMz, transientData.PaddedLength, calB, calC, timeDuration);

        // Performs a fourier transform whilst maintaining the same array
        Fourier.ForwardReal(data, (int)transientData.PaddedLength, FourierOptions.NoScaling);

        // MathNet's ForwardReal leaves N/2 + 1 complex bins interleaved as real, imaginary pairs,
        // which is why loaders allocate two extra floats. The bounds are truncated to int, and
        // bins hzMin up to but not including hzMax are copied out.
        int hzMin = (int)range2.Min;
        int hzMax = (int)range2.Max;
        Complex[] input = CreateComplexArray(data, (int)range2.Min, (int)range2.Max);

        // Peak picking needs at least min_chunk_size (1000) bins in the selected range or it
        // throws ArgumentException; each kept peak carries section_hsize (64) complex bins.
        FTPeakBasic thing = new FTPeakBasic
        {
            distance = 5,
            min_chunk_size = 1000,
            section_hsize = 64,
            snr_threshold = snCutoff
        };

        IList<PeakInfo> peaks = thing.create_ftpeakbasics(input);

        // frequency resolution
        float fres = timeDuration / (transientData.PaddedLength * 1000L);
        // fres is the bin width in kHz, e.g. rate 1000000 over 4096 padded points gives about
        // 0.244.
        int sectionSize = thing.section_hsize;
        int originalLength = (int)transientData.OriginalLength;

        // Each section is 2 × section_hsize floats, so with the defaults peak i occupies
        // spectrum[i*128] through spectrum[i*128 + 127].
        int second = thing.section_hsize * 2;

        float[] kHz = new float[peaks.Count];
        float[] spectrum = new float[peaks.Count * second];
        int[] offset = new int[peaks.Count];
        float[] snr = new float[peaks.Count];
        double[] mz = new double[peaks.Count];

        for (int i = 0; i < peaks.Count; i++)
        {
            PeakInfo peak = peaks[i];
            int startSpectrumAt = i * second;

            for (int j = 0; j < second; j++)
            {
                spectrum[startSpectrumAt + j] = peak.ftsection[j];
            }

            // peak.index is relative to the selected range, so hzMin is added back before
            // converting bin to kHz, e.g. bin 2048 of 4096 at rate 1000000 gives 500 kHz.
            kHz[i] = 0.001f * timeDuration * (peak.index + hzMin) / transientData.PaddedLength;
            // ftsection_offset is index - section_hsize, so this equals hzMin + index -
            // section_hsize/2, the absolute bin of the section's first complex pair; e.g. relative
            // peak 500 with hzMin 1000 gives 1468.
            offset[i] = hzMin + peak.ftsection_offset + thing.section_hsize / 2;
            snr[i] = peak.snr;
            mz[i] = StoriBytesReader.mz_from_khz(kHz[i], calB, calC);
        }

        // Initial capacity covers the spectrum's 4-byte floats, at least 1024 bytes; the builder
        // grows if the other vectors need more.
        FlatBufferBuilder builder = new FlatBufferBuilder(Math.Max(spectrum.Length * 4, 1024));

        // Creates the data stored within the stori file format
        Offset<Stori> store = Stori.CreateStori(
            builder,
            builder.CreateString(fileName),
            scanNumber,
            fres,
            sectionSize,
            Stori.CreateFrequenciesKHzVectorBlock(builder, kHz),
            Stori.CreateSpectrumVectorBlock(builder, spectrum),
            Stori.CreateOffsetVectorBlock(builder, offset),
            originalLength,
            Stori.CreateSignalToNoiseRatioVectorBlock(builder, snr),
            calB,
            calC,
            Stori.CreateMassToChargesVectorBlock(builder, mz));

        Stori.FinishStoriBuffer(builder, store);

        // Returns only the finished portion of the builder's buffer.
        return builder.SizedByteArray();
    }

    /// <summary>
    /// Bin k of the interleaved transform sits at floats 2k and 2k+1, so e.g. hzMin 3 and hzMax 5
    /// read floats 6 to 9 into two complex values.
    /// </summary>
    private static Complex[] CreateComplexArray(float[] input, int hzMin, int hzMax)
    {
        int count = hzMax - hzMin;
        int index = 0;
        Complex[] complex = new Complex[count];

        // read from the freq range into the complex input array
        int idx = hzMin * 2;
        for (int i = hzMax * 2; idx < i; idx += 2)
        {
            // combine to real & imag
            complex[index++] = new Complex(input[idx], input[idx + 1]);
        }

        return complex;
    }

    /// <summary>
    /// Maps m/z to bin position as ftlen × frequency / rate, e.g. 4096 points, 250000 and rate
    /// 1000000 give bin 1024; the end m/z's value is passed first and the start's second.
    /// </summary>
    private static Range mz_to_ffreq(
        float startMz,
        float endMz,
        long ftlen,
        double calB,
        double calC,
        double digitization_rate)
    {
        float startHz = mz_to_hz(startMz, calB, calC);
        float endHz = mz_to_hz(endMz, calB, calC);

        return new Range(
            ftlen * endHz / digitization_rate,
            ftlen * startHz / digitization_rate);
    }

    /// <summary>
    /// Computes 1000 × sqrt((B + sqrt(B² + 4·mz·C)) / (2·mz)); the inner terms are evaluated in
    /// double and only the outer root in float.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static float mz_to_hz(float mz, double calB, double calC)
    {
        return MathF.Sqrt((float)(calB + Math.Sqrt(calB * calB + 4f * mz * calC)) / (2f * mz)) * 1000.0f;   
    }

    /// <summary>
    /// FileShare.ReadWrite lets files that another process holds open for writing still be read;
    /// the stream is closed after parsing.
    /// </summary>
    private async Task<TransientInfo> Open(string file, bool pad, int numberPointsToIgnore = 0)
    {
        using (FileStream stream = File.Open(
                   file,
                   FileMode.Open,
                   FileAccess.Read,
                   FileShare.ReadWrite))
        {
            return await Open(stream, pad, numberPointsToIgnore);
        }
    }

    /// <summary>
    /// Parses text header lines of 'key: value' up to a line containing 'Data:', then little-endian
    /// 16-bit samples to the end of the stream. OriginalLength is the kept count and PaddedLength
    /// the power-of-two length; the BinaryReader disposes the stream.
    /// </summary>
    private static async Task<TransientInfo> Open(Stream stream, bool pad, int numberPointsToIgnore = 0)
    {
        IDictionary<string, string> headers = new Dictionary<string, string>();

        float[] data;
        long total = 0;
        int index = 0;
        long count;
        int bytes;

        using (BinaryReader reader = new BinaryReader(stream))
        {
            // Header characters are decoded with the reader's default UTF-8 encoding; a repeated
            // key makes Dictionary.Add throw, and lines whose colon is missing or first are
            // ignored.
            while (reader.PeekChar() != -1)
            {
                string line = ReadLine(reader);

                if (line.Contains("Data:"))
                {
                    break;
                }

                int colin = line.IndexOf(':');

                if (colin > 0)
                {
                    headers.Add(
                        line.Substring(0, colin).Trim(),
                        line.Substring(colin + 1).Trim());
                }
            }

            long length = reader.BaseStream.Length;

            // add zero padding to the data so it can be completed with fft

            int skipAmount = 0;

            // only 2 bytes used in the first two sections
            bytes = (int)((reader.BaseStream.Length - reader.BaseStream.Position) / 2 - numberPointsToIgnore);
            // count keeps the unpadded number of kept samples, e.g. 5120 samples with 1024 skipped
            // gives 4096.
            count = bytes;

            // Rounds up to a power of two, e.g. 3000 gives log2 ≈ 11.55, ceiling 12, so 4096; an
            // exact power such as 4096 stays unchanged.
            if (pad)
            {
                double raw = Math.Log(bytes, 2);

                // convert to int will cut off the decimal, so round up
                bytes = (int)Math.Pow(2, Math.Ceiling(raw));
            }

            // The two extra floats give room for the N/2 + 1 complex bins ForwardReal writes back
            // in place.
            data = new float[bytes + 2];
            index = 0;

            while (reader.BaseStream.Position < length)
            {
                short datum = reader.ReadInt16();

                // Skipped points are still read to advance the stream but are neither stored nor
                // summed.
                if (skipAmount >= numberPointsToIgnore)
                {
                    data[index++] = datum;
                    total += datum;
                }

                skipAmount++;
            }
        }

        // Subtracting the mean of the kept samples removes the constant offset before the
        // transform, while padding stays zero.
        float average = (float)((double)total / index);

        for (int j = 0; j < index; j++)
        {
            data[j] -= average;
        }

        // Sets every element after the kept samples, the padding region, to zero.
        for (int j = index; j < data.Length; j++)
        {
            data[j] = 0;
        }

        return await Task.FromResult(new TransientInfo(headers, data, count, bytes));
    }

    /// <summary>
    /// Builds the same TransientInfo as the .dat path from a RawFileReader scan, synthesising the
    /// headers ConvertDataToStoriBytes reads so both sources share one conversion; throws
    /// InvalidOperationException when the scan has no transient subsection.
    /// </summary>
    internal static async Task<TransientInfo> OpenEmbeddedTransient(
        RawFileReader reader,
        int scanNumber,
        bool pad,
        int numberPointsToIgnore = 0)
    {
        var transientData = reader.GetTransientSubsection(scanNumber)
            ?? throw new InvalidOperationException(
                $"Could not find transient data for scan number '{scanNumber}'.");

        byte[] rawData = transientData.Data;

        IScanInfo scanInfo = await reader.GetScanInfo(scanNumber);

        (double calB, double calC) = await reader.GetCalibrationCoeffients(scanNumber);

        long total = 0;

        // The raw bytes hold 16-bit samples, so the count is half the byte length less the skipped
        // points; padding follows the same power-of-two rule as the .dat reader.
        int bytes = rawData.Length / 2 - numberPointsToIgnore;
        long count = bytes;

        if (pad)
        {
            double raw = Math.Log(bytes, 2);
            bytes = (int)Math.Pow(2, Math.Ceiling(raw));
        }

        float[] data = new float[bytes + 2];
        int index = 0;

        // Starts at the first kept sample and reads each two-byte pair with BitConverter, which
        // uses the machine's byte order.
        for (int i = numberPointsToIgnore, i2 = (rawData.Length / 2); i < i2; i++)
        {
            short datum = BitConverter.ToInt16(rawData, i * 2);

            data[index++] = datum;
            total += datum;
        }

        float average = (float)((double)total / index);

        for (int j = 0; j < index; j++)
        {
            data[j] -= average;
        }

        for (int j = index; j < data.Length; j++)
        {
            data[j] = 0;
        }

        // Uses the kept sample count before padding over the recorded duration, e.g. 4000 points
        // over 500 ms gives 8000 samples per second, and half of that is stored as Bandwidth.
        float samplesPerSecond = count / (transientData.TransientTimeMs / 1000f);

        // Values are formatted invariantly so the invariant-culture parsing in
        // ConvertDataToStoriBytes reads them back.
        IDictionary<string, string> headers = new Dictionary<string, string>()
        {
            { "Filename", reader.FilePath },
            { "User SN", scanInfo.ScanNumber.ToString() },
            { "Conversion Parameter B", FormattableString.Invariant($"{calB}") },
            { "Conversion Parameter C", FormattableString.Invariant($"{calC}") },
            { "Bandwidth", FormattableString.Invariant($"{samplesPerSecond / 2}") },
            { "Range", FormattableString.Invariant($"{scanInfo.StartMz},{scanInfo.EndMz}") }
        };

        return new TransientInfo(headers, data, count, bytes);
    }

    /// <summary>
    /// Reads one header line character by character, accepting LF, CR or CRLF endings; at end of
    /// stream it returns whatever was collected, possibly empty.
    /// </summary>
    private static string ReadLine(BinaryReader binaryReader)
    {
        StringBuilder sb = new StringBuilder();

        while (binaryReader.PeekChar() != -1)
        {
            char readChar = binaryReader.ReadChar();

            if (readChar == '\n') // Check for line feed
            {
                return sb.ToString();
            }
            else if (readChar == '\r') // Look for carriage return
            {
                // 10 is the line feed, so a CRLF pair is consumed as one ending.
                if (binaryReader.PeekChar() == 10) // Check if next character is line feed
                {
                    // Read and skip the next character
                    _ = binaryReader.ReadChar();
                }

                return sb.ToString();
            }
            else
            {
                sb.Append(readChar);
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// Any exception is swallowed so the failure that triggered cleanup is the one that propagates.
    /// </summary>
    internal static void TryDeleteFile(string filePath)
    {
        try
        {
            File.Delete(filePath);
        }
        catch { /* best effort */ }
    }

    /// <summary>
    /// Data holds PaddedLength + 2 floats, the first OriginalLength of them centred samples;
    /// Headers carries the keys the conversion reads.
    /// </summary>
    internal record TransientInfo(
        IDictionary<string, string> Headers,
        float[] Data,
        long OriginalLength,
        long PaddedLength);

    /// <summary>
    /// Takes magnitudes, splits them into chunks of about min_chunk_size bins and keeps local
    /// maxima above the chunk's median + snr_threshold × MAD. It then drops peaks with a taller
    /// neighbour within distance bins and cuts a complex section around each survivor.
    /// </summary>
    private class FTPeakBasic
    {
        public int distance { get; set; } = 5;

        public int min_chunk_size { get; set; }
        public double snr_threshold { get; set; }
        public int section_hsize { get; set; }

        public IList<PeakInfo> create_ftpeakbasics(Complex[] ffid)
        {
            Span<double> ffidAbs = new double[ffid.Length];

            for (int i = 0; i < ffid.Length; i++)
            {
                ffidAbs[i] = Complex.Abs(ffid[i]);
            }

            int nchunks = _how_many_chunks(ffid.Length);
            var ftpeaks = pick_peaks_chunks(ffidAbs, nchunks, snr_threshold);

            // A distance of 0 or less skips the neighbour filter.
            if (distance > 0)
            {
                ftpeaks = filter_peaks_by_distance(ftpeaks, distance);
            }

            var ftpklst = new List<PeakInfo>(ftpeaks.Count);

            int section_hsize = this.section_hsize;
            int halfSection = section_hsize / 2;
            int second = section_hsize * 2;

            foreach (var (index, height, snr, median, mad) in ftpeaks)
            {
                // Peaks within section_hsize bins of either end are dropped, e.g. with 64 a peak
                // at 40 or at length - 10 is skipped.
                if (index - section_hsize >= 0 && index + section_hsize < ffid.Length)
                {
                    float[] buf = new float[second];

                    int idx = 0;
                    // Copies section_hsize complex bins from index - section_hsize/2 to index +
                    // section_hsize/2 - 1 as interleaved real and imaginary floats.
                    for (int i = index - halfSection; i < index + halfSection; i++)
                    {
                        // one index = real, second index = imaginary
                        buf[idx++] = (float)ffid[i].Real;
                        buf[idx++] = (float)ffid[i].Imaginary;
                    }

                    ftpklst.Add(new PeakInfo(index, height, snr, median, mad, buf, section_hsize, index - section_hsize));
                }
            }

            return ftpklst;
        }

        private int _how_many_chunks(int len_ffid)
        {
            // Integer division, so 2500 bins with a 1000 minimum give 2 chunks of 1250; fewer bins
            // than min_chunk_size give 0 and throw.
            int chunks = len_ffid / min_chunk_size;

            if (chunks <= 0)
            {
                throw new ArgumentException("length of ft spectrum cannot be smaller than minimum chunk size: " +
                                            "{self.min_chunk_size}");
            }

            return chunks;
        }

        private IList<Tuple<int, double, float, double, double>> pick_peaks_chunks(Span<double> ffid_abs, int nchunk, double alpha = 1.644)
        {
            // Boundaries are tracked in double and rounded, so uneven lengths spread the remainder
            // instead of piling it into the last chunk.
            double chunk_size = (double)ffid_abs.Length / nchunk;

            Dictionary<int, Tuple<int, double, float, double, double>> peak_value_pairs = new();
            double current_point = 0.0;

            // Non-final chunks extend 2 bins into the next so a maximum at the boundary, which
            // needs a neighbour on each side, is still tested; e.g. 2500 bins in 2 chunks give
            // slices 0–1251 and 1250–2499.
            int potentially_skipped_size = 2;

            for (int i = 0; i < nchunk; i++)
            {
                int curRoundIdx = (int)Math.Round(current_point);

                Span<double> ffid_chunk;
                if (i == nchunk - 1)
                {
                    ffid_chunk = ffid_abs.Slice(curRoundIdx);
                }
                else
                {
                    int roundedEndChunk = (int)Math.Round(current_point + chunk_size);

                    int length = roundedEndChunk - curRoundIdx + potentially_skipped_size;

                    ffid_chunk = ffid_abs.Slice(curRoundIdx, length);
                }

                // The chunk start is passed as offset so the shared dictionary is keyed by
                // absolute bin.
                pick_peaks_robust(ffid_chunk, peak_value_pairs, alpha, curRoundIdx);

                current_point += chunk_size;
            }

            return peak_value_pairs.Values.ToList();
        }

        /// <summary>
        /// Local maxima are points strictly above both neighbours; a slice's first and last points
        /// are never candidates. Median and MAD use element Count/2 of the sorted maxima heights,
        /// the upper middle for even counts, and a slice with no maxima makes that lookup throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        private void pick_peaks_robust(
            Span<double> ffid_abs,
            Dictionary<int, Tuple<int, double, float, double, double>> agg,
            double alpha = 1.644,
            int left_offset = 0)
        {
            int length = ffid_abs.Length - 1;
            List<int> peakIndexes = new List<int>();
            List<double> peaks = new List<double>();

            for (int index = 1; index < length; index++)
            {
                if (ffid_abs[index - 1] < ffid_abs[index] && ffid_abs[index] > ffid_abs[index + 1])
                {
                    peakIndexes.Add(index);
                    peaks.Add(ffid_abs[index]);
                }
            }

            peaks.Sort();
            int midIndex = peaks.Count / 2;
            double median = peaks[midIndex];

            for (int j = 0; j < peaks.Count; j++)
            {
                peaks[j] = Math.Abs(peaks[j] - median);
            }

            peaks.Sort();
            double mad = peaks[midIndex];

            // E.g. maxima 2, 3, 4, 10 give median 4 and sorted deviations 0, 1, 2, 6, so MAD 2;
            // alpha 14 gives threshold 32 and none pass, while alpha 2 gives 8 and only 10 passes
            // with SNR 3.
            double thres = median + alpha * mad;

            for (int i = 0; i < peakIndexes.Count; i++)
            {
                int value = peakIndexes[i];
                int offset = value + left_offset;

                // A bin already recorded by an earlier, overlapping chunk keeps that chunk's
                // statistics.
                if (!agg.ContainsKey(offset))
                {
                    double height = ffid_abs[value];
                    
                    if (ffid_abs[value] >= thres)
                    {
                        float snr = (float)((height - median) / mad);
                        agg.Add(offset, Tuple.Create(offset, height, snr, median, mad));
                    }
                }
            }
        }

        /// <summary>
        /// Keeps a peak only when no peak within distance bins on either side is strictly taller,
        /// so equal heights all stay. Each scan compares against the unfiltered list and stops at
        /// the first neighbour beyond distance, which assumes index order. E.g. distance 5 with
        /// peaks 100 (5), 103 (8), 110 (6): 100 is dropped; 103 and 110 are 7 apart and both kept.
        /// </summary>
        private IList<Tuple<int, double, float, double, double>> filter_peaks_by_distance(
            IList<Tuple<int, double, float, double, double>> ftpeaks,
            int distance = 10)
        {
            List<Tuple<int, double, float, double, double>> filteredPeaks 
                = new List<Tuple<int, double, float, double, double>>(ftpeaks.Count);

            for (int i = 0; i < ftpeaks.Count; i++)
            {
                var curPeak = ftpeaks[i];
                bool isValid = true;

                for (int j = (i - 1); j >= 0; j--)
                {
                    var prevPeak = ftpeaks[j];

                    if (Math.Abs(prevPeak.Item1 - curPeak.Item1) > distance)
                        break;

                    if (prevPeak.Item2 > curPeak.Item2)
                    {
                        isValid = false;
                        break;
                    }
                }

                if (isValid)
                {
                    for (int j = (i + 1); j < ftpeaks.Count; j++)
                    {
                        var nextPeak = ftpeaks[j];
                        if (nextPeak.Item1 > curPeak.Item1 + distance)
                            break;

                        if (nextPeak.Item2 > curPeak.Item2)
                        {
                            isValid = false;
                            break;
                        }
                    }
                }

                if (isValid)
                    filteredPeaks.Add(curPeak);
            }

            return filteredPeaks;
        }
    }

    /// <summary>
    /// ftsection holds 2 × section_hsize interleaved floats; ftsection_offset is index -
    /// section_hsize, relative to the selected bin range.
    /// </summary>
    private record PeakInfo(
        int index,
        double height,
        float snr,
        double noise_med,
        double noise_mad,
        float[] ftsection,
        int ftsection_pk_index,
        int ftsection_offset);

    /// <summary>
    /// Pairs an output entry name with a deferred loader, so inputs are read only when a parallel
    /// worker reaches them.
    /// </summary>
    private record StoriInput(
        string Name,
        Func<Task<TransientInfo>> GetTransientInfo
    );
}
