/*
 * A power controller device; its get-only capabilities hold the bank container, so banks are added
 * to that one list in place.
 */
using SOLNOTEC.BaseClass.EntityModel;

namespace SOLNOTEC.BaseClass
{
    public class SOLNOTECPowerControllerDevice : SOLNOTECBaseDevice
    {
        public class DeviceCapabilities
        {
            public SOLNOTECPowerBankContainer powerBankContainer { get; } = new SOLNOTECPowerBankContainer();
        }

        public DeviceCapabilities Capabilities { get; } = new DeviceCapabilities();
    }
}
