/*
 * Two row types for quantification. The first holds per-file intensity values for a biological
 * proteoform. The second holds a per-file normalization factor with its scan count and total
 * intensity. Neither declares a key.
 */
using SQLite;
using TopDownProteomics.Chemistry;

namespace Welveza.Dto;

[Table("QuantDataFileObservation")]
public class QuantDataFileObservationDto
{
    public int BiologicalProteoformId { get; set; }
    public int DataFileId { get; set; }
    public double ZScore { get; set; }
    public double SumIntensity { get; set; }
    public double NormalizedSumIntensity { get; set; }
    public double Log2TransformedIntensity { get; set; }
}

[Table("QuantNormalization")]
public class QuantNormalizationDto
{
    public int DataFileId { get; set; }
    public int ScanCount { get; set; }
    public double TotalSumIntensity { get; set; }
    public double NormalizationFactor { get; set; }
}
