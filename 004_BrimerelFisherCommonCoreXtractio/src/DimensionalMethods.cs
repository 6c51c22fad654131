namespace BrimerelFisher.CommonCore.Xtraction;

/// <summary>
/// Distribution methodology for mapping initial resolutions.
/// </summary>
public enum ResolutionDistribution
{
    /// <summary>
    /// Every m/z bin has the same resolution, as specified.
    /// </summary>
    Constant = 0,
    /// <summary>
    /// The resolution varies as the ratio of the m/z bin value to the reference mass (the resolution parameter).
    /// </summary>
    MassRatio = 1,
    /// <summary>
    /// The resolution varies as the ratio of the reference mass to the m/z bin value.
    /// </summary>
    ReverseMassRatio = 2,
    /// <summary>
    /// The resolution varies as the square root of the ratio of the reference mass to the m/z bin value.
    /// </summary>
    SquareRootReverseMassRatio = 3,
    /// <summary>
    /// FT-ICR analyzer: resolution falls as the reverse mass ratio.
    /// </summary>
    Analyzer_FT = ReverseMassRatio,
    /// <summary>
    /// Orbitrap analyzer: resolution falls as the square root of the reverse mass ratio.
    /// </summary>
    Analyzer_OT = SquareRootReverseMassRatio,
    /// <summary>
    /// Sector analyzer: constant resolution.
    /// </summary>
    Analyzer_Sector = Constant,
    /// <summary>
    /// Quadrupole analyzer: constant peak width, so resolution grows with the mass ratio.
    /// </summary>
    Analyzer_Quad = MassRatio
}

/// <summary>
/// Content of a given spectral peak.
/// </summary>
public enum SpectrumContentType
{
    /// <summary>
    /// No content was specified.
    /// </summary>
    None = 0,
    /// <summary>
    /// No content was specified.
    /// </summary>
    NoContent = None,
    /// <summary>
    /// The content is not known; such a spectrum is not processed.
    /// </summary>
    UnkownContentType = None,
    /// <summary>
    /// Peaks contain position and intensity.
    /// </summary>
    PositionIntensity = 1,
    /// <summary>
    /// Peaks contain position, intensity, and resolution.
    /// </summary>
    PositionIntensityResolution = 2,
    /// <summary>
    /// Peaks contain position, intensity, and noise baseline. Not supported by the instrument.
    /// </summary>
    PositionIntensityNoiseBaseline = 3,
    /// <summary>
    /// Peaks contain position, intensity, resolution, and noise baseline. Not supported by the instrument.
    /// </summary>
    PositionIntensityResolutionNoiseBaseline = 4,
    /// <summary>
    /// Peaks contain position, and noise baseline. Not supported by the instrument.
    /// </summary>
    PositionNoiseBaseline = 5,
    /// <summary>
    /// Peaks contain position, intensity, and peak weight (meaning not specified) values.
    /// </summary>
    PositionIntensityPeakWeight = 6,
    /// <summary>
    /// Peaks contain position, intensity, peak weight (meaning not specified) and signal-to-noise values.
    /// </summary>
    PositionIntensityPeakWeightNoiseRatio = 7,
    /// <summary>
    /// Label peaks: position, intensity, resolution, noise and baseline.
    /// </summary>
    LabelPeaks = PositionIntensityResolutionNoiseBaseline
}

/// <summary>
/// Specifies the of monomer alphabet to be used in a sequencing substitution problem.
/// </summary>
public enum SubstitutionType
{
    /// <summary>
    /// Amino acid monomers are to be used.
    /// </summary>
    Peptide = 0,
    /// <summary>
    /// Nucleotide monomers are to be used.
    /// </summary>
    Nucleotide = 1,
    /// <summary>
    /// The original monomers are kept.
    /// </summary>
    Original = 2,
}
