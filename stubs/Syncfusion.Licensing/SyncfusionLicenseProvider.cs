// Stand-in for the Syncfusion.Licensing package (not served here): only the member LorraZo calls.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        // The key is neither kept nor checked: the stand-in controls carry no licence of their own.
        public static void RegisterLicense(string licenseKey)
        {
        }
    }
}
