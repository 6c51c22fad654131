namespace Welveza
{
    /// <summary>
    /// Value 5 is unused, and Any sits apart at 6.
    /// </summary>
    public enum DetectionType
    {
        Unknown = 0,
        FourierTransform = 1,
        TimeOfFlight = 2,
        IonTrap = 3,
        Astral = 4,

        Any = 6,

        // Activation types that one raw-file reader reports through this enum.
        ECD = 7,
        ETD = 8,
        CID = 9,
        HighEnergyDissociation = 10,
        PQD = 11,

        // Names the callers use for the members above.
        Unspecified = Unknown,
        FTMS = FourierTransform,
        Fticr = FourierTransform,
        TOF = TimeOfFlight,
        TOFMS = TimeOfFlight,
        Tof = TimeOfFlight,
        ITMS = IonTrap,
        Trap = IonTrap,
        ASTMS = Astral
    }
}
