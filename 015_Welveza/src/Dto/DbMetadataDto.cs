/*
 * Key-value pairs in DbMetadata, one row per key, with the key stored in the MetadataKey column.
 */
using SQLite;

namespace Welveza.Dto;

[SQLite.Table("DbMetadata")]
internal class DbMetadataDto
{
    [SQLite.Column("MetadataKey")]
    [SQLite.PrimaryKey]
    public string Key { get; set; }


    public string Value { get; set; }
}
