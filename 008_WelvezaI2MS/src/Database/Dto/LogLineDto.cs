/*
 * Persists one timestamped log line. The loader opens its connection to store DateTime as ticks,
 * so DateStamp is written as a tick count.
 */
using SQLite;

namespace Welveza.I2MS.Database.Dto;

[Table("LogLine")]
internal class LogLineDto : ILogLine
{
	[PrimaryKey]
	[AutoIncrement]
	public int Id { get; set; }

	public DateTime DateStamp { get; set; }

	public string Line { get; set; }

	public LogLineDto(DateTime dateStamp, string line)
	{
		DateStamp = dateStamp;
		Line = line;
	}

	public static LogLineDto Wrap(ILogLine logLine)
	{
		return new LogLineDto(logLine.DateStamp, logLine.Line);
	}
}
