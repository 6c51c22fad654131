/*
 * Reads byte ranges of one remote resource through HTTP Range requests and hands each range back
 * as a stream keyed by its Chunk. GetStream fetches one range, and its progress overload copies
 * the body into memory while reporting how far it has got. GetStreams first probes the server once
 * with a two-range request and caches the answer in _multiRangeSupported. If the answer is yes, it
 * parses batched multipart/byteranges replies; otherwise it sends one request per chunk in groups.
 * GetTotalLength caches the resource size from a HEAD request, falling back to the headers of a
 * GET, and Dispose releases the HttpClient only when a constructor created it.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Components.WebAssembly.Http;

namespace Welveza.IO;

/// <summary>
/// ISubStreamFactory that allows pulling chunks of a file in a remote http location any platform.
/// </summary>
public class HttpSubStreamFactory : ISubStreamFactory, IDisposable
{
    private Uri   _url;
    private HttpClient? _httpClient;
    /// <summary>
    /// Set to true only by the constructors that create their own HttpClient, so Dispose leaves a
    /// caller-supplied client alive.
    /// </summary>
    private bool _ownsHttpClient;

    /// <summary>
    /// Null until the first GetStreams call runs MultiRangeTest; after that the cached answer picks
    /// the fetch path for the rest of this instance's life.
    /// </summary>
    private bool? _multiRangeSupported = null;
    /// <summary>
    /// Only a non-null length counts as cached, so if the server reports no length, the next
    /// GetTotalLength call sends its requests again.
    /// </summary>
    private long? _totalLength = null;

    /// <summary>
    /// Number of chunks GetStreamsParallel gathers before yielding them.
    /// </summary>
    private int _parallelBatchSize = 5; // parallel http calls
    /// <summary>
    /// Ranges per multi-range request; for example, 45 chunks become three requests of 20, 20 and 5
    /// ranges.
    /// </summary>
    private int _MultiRangeBatchSize = 20; // batch ranges

    private Regex _multiRangeRegex = new("--([a-z-0-9/]+)");

    public HttpSubStreamFactory(string url, TimeSpan? httpTimeout = null)
    {
        // A relative or malformed URL fails here with ArgumentException instead of at the first
        // request.
        if (!Uri.TryCreate(url, UriKind.Absolute, out _url))
        {
            throw new ArgumentException("Url is not valid");
        }

        _ownsHttpClient = true;
        // Without a given timeout the client never times out, so long range downloads are not cut
        // off by HttpClient's default limit.
        _httpClient = new HttpClient()
        {
            Timeout = httpTimeout ?? Timeout.InfiniteTimeSpan
        };
    }

    /// <summary>
    /// The client belongs to the caller: _ownsHttpClient stays false, so Dispose does not touch it.
    /// </summary>
    public HttpSubStreamFactory(string url, HttpClient httpClient)
    {
        if (!Uri.TryCreate(url, UriKind.Absolute, out _url))
        {
            throw new ArgumentException("Url is not valid");
        }

        _httpClient = httpClient;
    }

    /// <summary>
    /// The Uri is used as given; unlike the string constructors, it is not checked to be absolute.
    /// </summary>
    public HttpSubStreamFactory(Uri uri, HttpClient httpClient)
    {
        _url        = uri;
        _httpClient = httpClient;
    }

    public HttpSubStreamFactory(Uri uri)
    {
        _url        = uri;
        _ownsHttpClient = true;
        _httpClient = new HttpClient();
    }

    public void Dispose()
    {
        if (_ownsHttpClient)
            _httpClient.Dispose();
    }

    /// <summary>
    /// The Range end is inclusive, so start 100 and length 50 request bytes=100-149; without
    /// ResponseHeadersRead, SendAsync waits until the whole body has arrived.
    /// </summary>
    public async Task<Stream> GetStream(long start, long length, CancellationToken cancellationToken = default)
    {
        using var message = new HttpRequestMessage(HttpMethod.Get, _url);
        // On Blazor WebAssembly this lets the browser hand over the body as a stream instead of
        // buffering it.
        message.SetBrowserResponseStreamingEnabled(true);
        message.Headers.Range = new RangeHeaderValue(start, start + length - 1);

        var response = await _httpClient.SendAsync(message, cancellationToken);

        response.EnsureSuccessStatusCode();
        return await response.Content.ReadAsStreamAsync();
    }

    /// <summary>
    /// Returns once headers arrive, then pulls the body itself into memory so that progress can be
    /// reported during the download.
    /// </summary>
    public async Task<Stream> GetStream(long start,
                                        long length,
                                        CancellationToken cancellationToken = default,
                                        IProgress<double>? progress = null)
    {
        using var message = new HttpRequestMessage(HttpMethod.Get, _url);
        message.SetBrowserResponseStreamingEnabled(true);
        message.Headers.Range = new RangeHeaderValue(start, start + length - 1);
        progress?.Report(0);
        var response = await _httpClient.SendAsync(message,
                                                   HttpCompletionOption.ResponseHeadersRead,
                                                   cancellationToken);

        response.EnsureSuccessStatusCode();

        // data is read in pieces of a 100th of the length (a 10th for small lengths),
        // progress is reported after each read.
        //
        // A memory backed stream will be returned
        var TotalBytes       = length;
        var CurrentTotalBytes = 0;
        // Worked sizes: length 5000 gives 5000/100 = 50, which is over 10, so a 50-byte buffer;
        // length 800 gives 8, so 800/10 = 80 bytes; length 5 gives 0, which Math.Max raises to 1.
        var buffer           = new byte[Math.Max(1, TotalBytes / 100 > 10 ? TotalBytes / 100 : TotalBytes / 10)];

        var netStream = await response.Content.ReadAsStreamAsync();
        var ms        = new MemoryStream();
        var r         = 1;

        // The loop ends once length bytes have arrived or the body ends early (r == 0); a short
        // body therefore gives a shorter stream, not an error.
        while (CurrentTotalBytes != TotalBytes)
        {
            cancellationToken.ThrowIfCancellationRequested();
            r = await netStream.ReadAsync(buffer, cancellationToken);
            if (r == 0)
                break;
            ms.Write(buffer, 0, r);

            CurrentTotalBytes += r;
            // Progress runs from 0 to 1 as a fraction of the requested length.
            progress?.Report((double)CurrentTotalBytes / TotalBytes);
        }

        // Rewound so the caller reads the buffered range from its first byte.
        ms.Seek(0, SeekOrigin.Begin);
        return ms;
    }

    /// <summary>
    /// Tests once whether the server supports multi-range requests. If it does, the chunks are fetched
    /// in batched multi-range requests, in the order they were requested.
    ///
    /// Otherwise use an IAsyncEnumerable, in batches of single range http calls.
    /// </summary>
    /// <param name="ranges"></param>
    /// <returns></returns>
    public async IAsyncEnumerable<KeyValuePair<Chunk, Stream>> GetStreams(IEnumerable<Chunk> ranges,
                                                                          [EnumeratorCancellation]
                                                                          CancellationToken cancellationToken = default)
    {
        // Only the first call pays for the probe; later calls reuse the cached result.
        _multiRangeSupported ??= await MultiRangeTest();


        if (_multiRangeSupported is true)
            await foreach (var item in GetStreamsMultiRange(ranges.ToArray()))
            {
                yield return item;
            }
        else
            await foreach (var item in GetStreamsParallel(ranges.ToArray()))
            {
                yield return item;
            }
    }

    // batches of multirange requests, concatenates the streams into an IAsync
    private async IAsyncEnumerable<KeyValuePair<Chunk, Stream>> GetStreamsMultiRange(Chunk[] ranges)
    {
        foreach (var chunks in Batch(ranges, _MultiRangeBatchSize))
        {
            using var message = new HttpRequestMessage(HttpMethod.Get, _url);

            var rangeHeader = new RangeHeaderValue();

            foreach (var chunk in chunks)
            {
                rangeHeader.Ranges.Add(new RangeItemHeaderValue(chunk.Start,
                                                                (chunk.Start + chunk.Length -
                                                                 1))); //RangeHeaderValue is start-end inclusive
            }

            message.Headers.Range = rangeHeader;

            // The default completion option buffers the whole multipart body before parsing
            // starts.
            using var response = await _httpClient.SendAsync(message);
            response.EnsureSuccessStatusCode();

            using var stream = await response.Content.ReadAsStreamAsync();

            var batch = chunks.ToArray();

            // A single range is answered with a plain 206 body holding only that chunk.
            if (response.Content.Headers.ContentType?.MediaType != "multipart/byteranges")
            {
                // Copied into memory so the data stays readable after the using declarations
                // dispose the response and its stream at the end of the iteration.
                var single = new MemoryStream();
                await stream.CopyToAsync(single);
                single.Seek(0, SeekOrigin.Begin);
                yield return new KeyValuePair<Chunk, Stream>(batch[0], single);
                continue;
            }

            //pseudo:
            //read line, parse chunk boundary.
            //read 4 more lines (the header)
            //read x bytes
            //return new stream from bytes for that chunk
            _ = await ReadHeaderLineAsync(stream);
            // Parts are matched to chunks by position and sized by the requested length, not by
            // their Content-Range, so this relies on the server sending every part in request
            // order with exactly four header lines (boundary, Content-Type, Content-Range, blank)
            // and exactly the requested byte count.
            for (int i = 0; i < batch.Length; i++)
            {
                _ = await ReadHeaderLineAsync(stream); //boundary= line
                _ = await ReadHeaderLineAsync(stream); //Content-Type header
                _ = await ReadHeaderLineAsync(stream); //Content-Range header
                _ = await ReadHeaderLineAsync(stream); //blank line
                byte[] b = new byte[batch[i].Length];
                // Reads exactly batch[i].Length payload bytes from the stream.
                await stream.ReadExactlyAsync(b);
                // The CRLF that ends the payload belongs to the next boundary line.
                _ = await ReadHeaderLineAsync(stream);

                // Each part gets its own MemoryStream, so it stays valid after the response is
                // disposed.
                yield return new KeyValuePair<Chunk, Stream>(batch[i], new MemoryStream(b));
            }
        }
    }

    
    /// <summary>
    /// Reads one byte at a time so that no payload bytes past the line end are consumed, which a
    /// buffered reader would do. CR is dropped and LF ends the line. It returns null only when the
    /// stream ends with nothing read, and each byte becomes one char, so only single-byte header
    /// text comes through unchanged.
    /// </summary>
    private static async Task<string?> ReadHeaderLineAsync(Stream stream)
    {
        var sb  = new StringBuilder();
        var one = new byte[1];
        while (await stream.ReadAsync(one) == 1)
        {
            if (one[0] == (byte)'\n')
                return sb.ToString();
            if (one[0] != (byte)'\r')
                sb.Append((char)one[0]);
        }
        return sb.Length > 0 ? sb.ToString() : null;
    }

    /// <summary>
    /// With 7 items and size 5 this yields the full 5-element array, then a 2-element copy. A fresh
    /// bucket is allocated after each full one, so batches already yielded are never overwritten.
    /// </summary>
    private   IEnumerable<IEnumerable<Chunk>> Batch<Chunk>(Chunk[] items, int size)
    {
        Chunk[]? bucket = null;
        var count = 0;

        foreach (var item in items)
        {
            bucket ??= new Chunk[size];

            bucket[count++] = item;

            if (count != size)
                continue;

            yield return bucket;

            bucket = null;
            count = 0;
        }

        // Return the last bucket with all remaining elements
        if (bucket != null && count > 0)
            yield return bucket.Take(count).ToArray();
    }

    // batches of http calls.
    private async IAsyncEnumerable<KeyValuePair<Chunk, Stream>> GetStreamsParallel(Chunk[] ranges)
    {
        await Task.Delay(0);

        foreach (var chunks in Batch(ranges, _parallelBatchSize))
        {
            // A ConcurrentBag does not keep insertion order, so within a group the streams can
            // come out in any order; callers have to match them by the Chunk key.
            ConcurrentBag<KeyValuePair<Chunk, Stream>> bag = new();
            foreach (var chunk in chunks)
            {
                // Only the request message is disposed per chunk; the response is kept open
                // because its stream is handed to the caller.
                using var request = new HttpRequestMessage(HttpMethod.Get, _url);
                request.SetBrowserResponseStreamingEnabled(true);

                
                request.Headers.Range = new RangeHeaderValue(chunk.Start,
                                                              chunk.Start + chunk.Length - 1);
                
                // ResponseHeadersRead leaves the body unread, so each returned stream reads
                // straight from the network.
                var response     = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);
                response.EnsureSuccessStatusCode();
                var stream = await response.Content.ReadAsStreamAsync();
                
                
                bag.Add(new KeyValuePair<Chunk, Stream>(chunk, stream));
            }

            foreach (var item in bag)
            {
                yield return item;
            }
        }
    }
    
    // checks whether the server answers a two-range request with Content-Range parts
    private async Task<bool> MultiRangeTest()
    {
        // Requests bytes 0-100 and 100-200. A server that honours several ranges answers with
        // multipart parts, each carrying a Content-Range header in its part header. A server that
        // serves one range or ignores Range sends a plain body instead.
        using var message = new HttpRequestMessage(HttpMethod.Get, _url);
        message.SetBrowserResponseStreamingEnabled(true);
        
        var rangeHeader = new RangeHeaderValue();

        rangeHeader.Ranges.Add(new RangeItemHeaderValue(0,
                                                        100));
        rangeHeader.Ranges.Add(new RangeItemHeaderValue(100,
                                                        200));

        message.Headers.Range = rangeHeader;

        using var response = await _httpClient.SendAsync(message, HttpCompletionOption.ResponseHeadersRead);

        response.EnsureSuccessStatusCode();

        using var stream = await response.Content.ReadAsStreamAsync();

        byte[] buffer = new byte[300];
        // Only what this single read returns is searched; any unfilled part of the buffer stays
        // zero.
        await stream.ReadAsync(buffer);

        if (Regex.IsMatch(Encoding.ASCII.GetString(buffer), "Content-Range: bytes [-0-9/]+"))
            return true;

        return false;
    }

    /// <summary>
    /// Packs two or three chunks into an array and then takes the same probe and the same choice of
    /// path as the enumerable overload.
    /// </summary>
    public async IAsyncEnumerable<KeyValuePair<Chunk, Stream>> GetStreams(Chunk range1,
                                                                           Chunk range2,
                                                                           Chunk? range3                     = null,
                                                                           [EnumeratorCancellation]
                                                                           CancellationToken cancellationToken = default)
    {
        Chunk[] ranges;
        if (range3 == null)
        {
            ranges = [range1, range2];
        }
        else
        {
            ranges = [range1, range2, (Chunk)range3];
        }

        _multiRangeSupported ??= await MultiRangeTest();

        if (_multiRangeSupported is true)
            await foreach (var item in GetStreamsMultiRange(ranges.ToArray()))
            {
                yield return item;
            }
        else
            await foreach (var item in GetStreamsParallel(ranges.ToArray()))
            {
                yield return item;
            }
    }

    /// <summary>
    /// Tries HEAD first. Any failure, including an error status, falls back to a GET that waits
    /// only for headers. A failure of that GET propagates to the caller, and the result is null if
    /// the server sends no Content-Length.
    /// </summary>
    public async Task<long?> GetTotalLength(CancellationToken cancellationToken = default)
    {
        if (_totalLength is not null)
            return _totalLength;
        
       
        long? totalLength;
        try
        {
            using var message = new HttpRequestMessage(HttpMethod.Head, _url);
            using var response = await _httpClient.SendAsync(message);

            response.EnsureSuccessStatusCode();
            totalLength = response.Content.Headers.ContentLength;
        }
        catch
        {
            using var message = new HttpRequestMessage(HttpMethod.Get, _url);
            message.SetBrowserResponseStreamingEnabled(true);
            using var response = await _httpClient.SendAsync(message,
                                                             HttpCompletionOption.ResponseHeadersRead);

            response.EnsureSuccessStatusCode();
            totalLength = response.Content.Headers.ContentLength;
        }
        
        _totalLength = totalLength;
        return totalLength;
    }
}
