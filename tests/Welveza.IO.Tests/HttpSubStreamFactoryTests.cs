/*
 * Tests HttpSubStreamFactory against RangeServer, an HttpListener on a free loopback port that
 * serves the same 1000 bytes as data.txt. Serve reads the Range header and answers with one slice,
 * a multipart/byteranges body or the whole file. Each test compares what the factory's streams
 * read with the matching slice of Content. One server answers several ranges in one reply and the
 * other ignores them, so both paths are covered; any other path gets a 404, which the factory must
 * raise as HttpRequestException.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace Welveza.IO.Tests;

/// <summary>
/// A loopback HTTP server with byte ranges: one range gives a 206 with that slice; several give a
/// multipart/byteranges reply as servers write it (CRLF before each boundary), or, with
/// multiRange off, the whole file as servers that ignore them do.
/// </summary>
sealed class RangeServer : IDisposable
{
    /// <summary>
    /// 100 records of three digits and seven letters, 10 bytes each, so record i starts at byte 10
    /// × i: bytes 10 to 19 read "001abcdefg" and the whole is 1000 bytes.
    /// </summary>
    public static readonly byte[] Content = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Range(0, 100).Select(i => $"{i:D3}abcdefg")));
    readonly HttpListener _listener = new();
    readonly bool _multiRange;

    public RangeServer(bool multiRange)
    {
        _multiRange = multiRange;
        // Port 0 lets the system pick a free port; the probe is stopped so HttpListener can bind
        // that same port, since its prefix needs a concrete one.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/data.txt";
        probe.Stop();
        // The prefix is the directory URL with its trailing slash, so every path below it reaches
        // Serve, the 404 case included.
        _listener.Prefixes.Add(Url.Replace("data.txt", ""));
        _listener.Start();
        _ = Task.Run(Serve);
    }

    public string Url { get; }

    async Task Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            // Once Dispose closes the listener, GetContextAsync throws and the loop ends.
            try { context = await _listener.GetContextAsync(); } catch { return; }
            var response = context.Response;
            var range = context.Request.Headers["Range"];
            // "bytes=0-4,500-519" becomes [[0, 4], [500, 519]], each range with both ends given.
            // Without a Range header ranges stays null and the whole file goes out with status
            // 200.
            var ranges = range?.Substring("bytes=".Length).Split(',').Select(r => r.Split('-').Select(long.Parse).ToArray()).ToArray();
            byte[] body = Content;
            if (!context.Request.Url!.AbsolutePath.EndsWith("data.txt"))
                response.StatusCode = 404;
            else if (ranges?.Length == 1)
            {
                response.StatusCode = 206;
                // The end is inclusive, hence the + 1: bytes=10-19 gives 10 bytes.
                body = Content[(int)ranges[0][0]..(int)(ranges[0][1] + 1)];
            }
            else if (ranges?.Length > 1 && _multiRange)
            {
                response.StatusCode = 206;
                // Each part is CRLF, the boundary line, its own Content-Type and Content-Range, a
                // blank line and the slice; the closing boundary ends with two dashes.
                response.ContentType = "multipart/byteranges; boundary=b0123";
                var text = new StringBuilder();
                foreach (var r in ranges)
                    text.Append($"\r\n--b0123\r\nContent-Type: text/plain\r\nContent-Range: bytes {r[0]}-{r[1]}/{Content.Length}\r\n\r\n")
                        .Append(Encoding.ASCII.GetString(Content, (int)r[0], (int)(r[1] - r[0] + 1)));
                body = Encoding.ASCII.GetBytes(text.Append("\r\n--b0123--\r\n").ToString());
            }
            // The length is set before the HEAD check, so a HEAD reply still reports 1000 bytes
            // without sending them.
            response.ContentLength64 = body.Length;
            if (context.Request.HttpMethod != "HEAD")
                await response.OutputStream.WriteAsync(body);
            response.Close();
        }
    }

    public void Dispose() => _listener.Close();
}

public class HttpSubStreamFactoryTests
{
    static string Read(Stream stream) => new StreamReader(stream).ReadToEnd();

    static string Slice(long start, int length) => Encoding.ASCII.GetString(RangeServer.Content, (int)start, length);

    [Fact]
    public async Task Ranges_come_from_a_loopback_server()
    {
        using var server = new RangeServer(multiRange: true);
        using var factory = new HttpSubStreamFactory(server.Url);
        // The readers go through the interface (on the class the two GetStream overloads tie).
        ISubStreamFactory subStreams = factory;

        Assert.Equal(1000, await factory.GetTotalLength());
        Assert.Equal("001abcdefg", Read(await subStreams.GetStream(10, 10)));
        Assert.Equal(Slice(950, 50), Read(await factory.GetStreamFromEnd(50)));

        var reports = new List<double>();
        // SyncProgress stores each report when it is made, so the list is complete as the read
        // returns; the last report is 1.0.
        Assert.Equal(Slice(100, 300), Read(await factory.GetStream(100, 300, default, new SyncProgress(reports))));
        Assert.Equal(1.0, reports[^1]);

        // Three chunks in one multipart request; each part pairs with its chunk.
        Chunk[] chunks = [new(0, 5), new(123, 17), new(990, 10)];
        var parts = new List<(Chunk, string)>();
        await foreach (var part in factory.GetStreams(chunks))
            parts.Add((part.Key, Read(part.Value)));
        // Parts come back in chunk order, each paired with its own chunk.
        Assert.Equal(chunks.Select(c => (c, Slice(c.Start, c.Length))), parts);

        // 21 chunks: the last batch of 20 holds one chunk, which the server answers with a plain 206.
        Chunk[] many = Enumerable.Range(0, 21).Select(i => new Chunk(i * 40, 7)).ToArray();
        var manyParts = new List<string>();
        await foreach (var part in factory.GetStreams(many))
            manyParts.Add(Read(part.Value));
        Assert.Equal(many.Select(c => Slice(c.Start, c.Length)), manyParts);

        // A client the caller passes in stays usable after the factory is disposed.
        using var client = new HttpClient();
        new HttpSubStreamFactory(server.Url, client).Dispose();
        Assert.Equal(1000, await new HttpSubStreamFactory(server.Url, client).GetTotalLength());
    }

    [Fact]
    public async Task Server_without_multiple_ranges_is_read_range_by_range()
    {
        using var server = new RangeServer(multiRange: false);
        using var factory = new HttpSubStreamFactory(server.Url);

        var parts = new Dictionary<Chunk, string>();
        // The server sends all 1000 bytes for the two-range request, and the factory must still
        // give each chunk its own slice; the dictionary leaves the order free.
        await foreach (var part in factory.GetStreams(new Chunk(0, 5), new Chunk(500, 20)))
            parts[part.Key] = Read(part.Value);
        Assert.Equal(Slice(500, 20), parts[new Chunk(500, 20)]);
        Assert.Equal(Slice(0, 5), parts[new Chunk(0, 5)]);
    }

    [Fact]
    public async Task Missing_file_fails()
    {
        using var server = new RangeServer(multiRange: true);
        using var factory = new HttpSubStreamFactory(server.Url.Replace("data.txt", "none.txt"));

        await Assert.ThrowsAsync<HttpRequestException>(() => ((ISubStreamFactory)factory).GetStream(0, 10));
        await Assert.ThrowsAsync<HttpRequestException>(() => factory.GetTotalLength());
    }

    /// <summary>
    /// Progress&lt;T&gt; posts its callback elsewhere, so reports could land after the awaited
    /// read; this one records them inside Report.
    /// </summary>
    sealed class SyncProgress(List<double> reports) : IProgress<double>
    {
        public void Report(double value) => reports.Add(value);
    }
}
