/*
 * Plain settable description of a StoriGroup's file path, scan count and offset. The parameterless
 * constructor leaves the path empty and both numbers at 0.
 */
namespace Welveza.I2MS.Database.I2MS;

public class StoriGroup : IStoriGroup
{
	public string FilePath { get; set; } = string.Empty;

	public StoriGroup()
	{
	}

	public StoriGroup(string filePath, int scanCount, int offset)
	{
		FilePath = filePath;
		ScanCount = scanCount;
		Offset = offset;
	}

	public int ScanCount { get; set; }

	public int Offset { get; set; }
}
