/*
 * Stores one isotope as an Isotope row, tagged with its element's atomic number, which Wrap takes
 * separately. AtomicMass is stored in the Mass column.
 */
using System;

using TopDownProteomics.Chemistry;

using SQLite;

namespace Welveza.Dto;

[SQLite.Table("Isotope")]
[Serializable]
internal class IsotopeDto : IIsotope
{
    public static IsotopeDto Wrap(IIsotope isotope, int atomicNumber)
    {
        return new IsotopeDto
        {
            AtomicNumber = atomicNumber,
            AtomicMass = isotope.AtomicMass,
            RelativeAbundance = isotope.RelativeAbundance,
            NeutronCount = isotope.NeutronCount
        };
    }

    /// <summary>
    /// Left out of JSON output, though it is still a column in the table.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public int AtomicNumber { get; set; }

    [SQLite.Column("Mass")]
    public double AtomicMass { get; set; }

    public double RelativeAbundance { get; set; }

    public int NeutronCount { get; set; }
}
