/*
 * Scan acquisition modes; Full through SRM take implicit values 1 to 3, and Targeted takes 4.
 */
namespace Welveza
{
    public enum ScanMode
    {
        Unknown = 0,
        Full,
        SIM,
        SRM,

        Targeted
    }
}
