/*
 * Holds one module's firmware state. An update counts as available when either the new version or
 * the download URL is non-empty.
 */
namespace alraBex.ViewModels
{
    public class FirmwareUpdate
    {
        public string ModuleType { get; set; }
        public string CurrentVersion { get; set; }
        public string NewFirmwareVersion { get; set; }
        public string NewFirmwareUrl { get; set; }
        public bool IsUpdateEnabled
        {
            get => !string.IsNullOrEmpty(NewFirmwareVersion) || !string.IsNullOrEmpty(NewFirmwareUrl);
        }
    }
}
