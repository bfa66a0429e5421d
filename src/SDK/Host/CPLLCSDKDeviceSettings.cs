/*
 * Flags and licence strings for a driver; CPLLCSDKExtension passes licenseKey and licenseBundle to
 * LicenseServer.Check.
 */
namespace SOLNOTEC.SDK.Host
{
    public class CPLLCSDKDeviceSettings
    {
        public bool isExtension;
        public string licenseKey;
        public string licenseBundle;
        public bool isDevice;
        public bool hasActions;
        public bool hasEvents;
        public bool hasEnableDisable;
        public bool useSaveState;
        public bool promptPolling;
    }
}
