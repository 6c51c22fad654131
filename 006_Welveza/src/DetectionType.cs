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

        Any = 6
    }
}
