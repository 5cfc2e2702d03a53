// Stand-in for Syncfusion.Licensing (package not served here): own code, not the vendor's. The licence check stays in
// force: no key is accepted as valid and nothing is unlocked or recorded.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string licenseKey) { }
    }
}
