// Stands in for the vendor data library: scan filter enumerations.
namespace BrimerelFisher.CommonCore.Data.FilterEnums
{
    /// <summary>Mass analyzer of a scan.</summary>
    public enum MassAnalyzerType
    {
        MassAnalyzerITMS = 0,
        MassAnalyzerTQMS = 1,
        MassAnalyzerSQMS = 2,
        MassAnalyzerTOFMS = 3,
        MassAnalyzerFTMS = 4,
        MassAnalyzerSector = 5,
        MassAnalyzerASTMS = 6,
        Any = 7,
    }

    /// <summary>Polarity of a scan.</summary>
    public enum PolarityType
    {
        Negative = 0,
        Positive = 1,
        Any = 2,
    }

    /// <summary>Profile or centroid data.</summary>
    public enum ScanDataType
    {
        Centroid = 0,
        Profile = 1,
        Any = 2,
    }

    /// <summary>Scan mode of a scan.</summary>
    public enum ScanModeType
    {
        Full = 0,
        Zoom = 1,
        SIM = 2,
        SRM = 3,
        CRM = 4,
        Any = 5,
        Q1MS = 6,
        Q3MS = 7,
    }

    /// <summary>MS order of a scan; the value is the level (ms = 1, ms2 = 2 ...).</summary>
    public enum MSOrderType
    {
        Ng = -3,
        Nl = -2,
        Par = -1,
        Any = 0,
        Ms = 1,
        Ms2 = 2,
        Ms3 = 3,
        Ms4 = 4,
        Ms5 = 5,
        Ms6 = 6,
        Ms7 = 7,
        Ms8 = 8,
        Ms9 = 9,
        Ms10 = 10,
    }

    /// <summary>Activation of a reaction.</summary>
    public enum ActivationType
    {
        CollisionInducedDissociation = 0,
        MultiPhotonDissociation = 1,
        ElectronCaptureDissociation = 2,
        PQD = 3,
        ElectronTransferDissociation = 4,
        HigherEnergyCollisionalDissociation = 5,
        Any = 6,
        SAactivation = 7,
        ProtonTransferReaction = 8,
        NegativeElectronTransferDissociation = 9,
        NegativeProtonTransferReaction = 10,
        UltraVioletPhotoDissociation = 11,
        ModeA = 12,
        ModeB = 13,
        ModeC = 14,
    }

    /// <summary>Ionization mode of a scan.</summary>
    public enum IonizationModeType
    {
        ElectronImpact = 0,
        ChemicalIonization = 1,
        FastAtomBombardment = 2,
        ElectroSpray = 3,
        AtmosphericPressureChemicalIonization = 4,
        NanoSpray = 5,
        FieldDesorption = 7,
        MatrixAssistedLaserDesorptionIonization = 8,
        GlowDischarge = 9,
        Any = 10,
        PaperSprayIonization = 11,
        CardNanoSprayIonization = 12,
    }

    /// <summary>Unit of a mass tolerance for chromatograms.</summary>
    public enum ToleranceUnits
    {
        amu = 0,
        mmu = 1,
        ppm = 2,
    }

    /// <summary>Kind of chromatogram trace.</summary>
    public enum TraceType
    {
        MassRange = 0,
        TIC = 1,
        BasePeak = 2,
        ChannelA = 10,
        ChannelB = 11,
        ChannelC = 12,
        ChannelD = 13,
        ChannelE = 14,
        ChannelF = 15,
        ChannelG = 16,
        ChannelH = 17,
    }

    /// <summary>Kind of device in a raw file.</summary>
    public enum Device
    {
        None = -1,
        MS = 0,
        MSAnalog = 1,
        Analog = 2,
        UV = 3,
        Pda = 4,
        Other = 5,
    }
}
