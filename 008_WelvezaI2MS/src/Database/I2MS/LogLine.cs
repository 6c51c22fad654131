/*
 * Pairs one line of log text with its timestamp, exposed through ILogLine.
 */
using System;

namespace Welveza.I2MS.Database.I2MS
{
    public class LogLine : ILogLine
    {
        public LogLine(DateTime dateStamp, string line)
        {
            DateStamp = dateStamp;
            Line = line;
        }

        public DateTime DateStamp { get; set; }
        public string Line { get; set; }
    }
}
