namespace Welveza
{
    /// <summary>
    /// Zero is reserved for Unknown.
    /// </summary>
    public enum InjectionModeType
    {
        Unknown = 0,
        Normal = 1,
        High = 2
    }
}
