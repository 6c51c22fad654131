/*
 * Wraps a StreamReader and keeps a running character count in Position. Read adds one and
 * ReadAsync adds the requested count, each before passing the call on to the base reader. Peek
 * passes through without changing the count.
 */
namespace Welveza.IO.Mzml;

public class TrackingTextReader: TextReader
{
    private readonly StreamReader _baseReader;
    private long _position = 0;

    public TrackingTextReader(StreamReader baseReader)
    {
        _baseReader = baseReader;
    }
    
    public override int Read()
    {
        _position++;
        return _baseReader.Read();
    }

    public async Task<int> ReadAsync(char[] buffer)
    {
        // Reads at most one character into the start of the buffer.
        return await ReadAsync(buffer, 0, 1);
    }
    
    public override async Task<int> ReadAsync(char[] buffer, int index, int count)
    {
        _position += count;
        return await _baseReader.ReadAsync(buffer, index, count);
    }

    public override int Peek()
    {
        return _baseReader.Peek();
    }
    
    public long Position => _position;
}
