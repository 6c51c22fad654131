/*
 * A CommonMass row that pairs an id with a monoisotopic mass and an average mass.
 */
using SQLite;

namespace Welveza.Dto;

[SQLite.Table("CommonMass")]
internal class CommonMassDto
{
    public string Id { get; set; }


    public double MonoisotopicMass { get; set; }


    public double AverageMass { get; set; }
}
