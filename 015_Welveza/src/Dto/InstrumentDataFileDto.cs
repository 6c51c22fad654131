/*
 * Stores an instrument data file's creator, creation date, name, description and path as a
 * DataFile row. Wrap copies these values from any IInstrumentDataFile. It leaves Id at 0, so the
 * database assigns the Id on insert.
 */
using System;

using SQLite;

using Welveza.MassSpectrometry;

namespace Welveza.Dto;

[SQLite.Table("DataFile")]
internal class InstrumentDataFileDto : IInstrumentDataFile
{
    public static InstrumentDataFileDto Wrap(IInstrumentDataFile instrumentDataFile)
    {
        return new InstrumentDataFileDto
        {
            Creator = instrumentDataFile.Creator,
            CreationDate = instrumentDataFile.CreationDate,
            Name = instrumentDataFile.Name,
            Description = instrumentDataFile.Description,
            FilePath = instrumentDataFile.FilePath
        };
    }

    [SQLite.PrimaryKey]
    [SQLite.AutoIncrement]
    public int Id { get; set; }


    public string Creator { get; set; }


    public DateTime CreationDate { get; set; }


    public string Name { get; set; }


    public string? Description { get; set; }


    public string? FilePath { get; set; }
}
