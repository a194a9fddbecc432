// Stand-in for the Syncfusion.Licensing package (not served here): only the member LorraZo calls.
using System;

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        // No key can be validated here, so the controls stay unlicensed and say so, as the vendor's do.
        public static void RegisterLicense(string licenseKey)
        {
            Console.WriteLine("[syncfusion] licence key not validated: the controls run unlicensed");
        }
    }
}
