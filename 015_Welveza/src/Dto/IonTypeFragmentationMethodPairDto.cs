/*
 * One row per pairing of an ion type id with a fragmentation method id. The constructor sets both
 * ids, and Id is assigned on insert.
 */
using SQLite;

namespace Welveza.Dto;

[SQLite.Table("IonPairFragmentationMethodMap")]
internal class IonTypeFragmentationMethodPairDto
{
    public IonTypeFragmentationMethodPairDto(string ionTypeId, string fragmentationMethodId)
    {
        IonTypeId = ionTypeId;
        FragmentationMethodId = fragmentationMethodId;
    }

    [SQLite.PrimaryKey]
    [SQLite.AutoIncrement]
    public int Id { get; set; }


    public string IonTypeId { get; set; }


    public string FragmentationMethodId { get; set; }
}
