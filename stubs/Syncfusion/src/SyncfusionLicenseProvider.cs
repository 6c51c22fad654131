// Stand-in for Syncfusion's licence provider. Registering a key does nothing and unlocks nothing.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        /// <summary>Accepts the key and ignores it: the stand-in controls have nothing to unlock.</summary>
        public static void RegisterLicense(string licenseKey)
        {
        }
    }
}
