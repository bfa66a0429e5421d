/*
 * A power bank device whose capabilities, a power bank and a component label, are created with it
 * and never replaced, so references to them stay valid.
 */
using SOLNOTEC.BaseClass.EntityModel;

namespace SOLNOTEC.BaseClass
{
    public class SOLNOTECPowerBankDevice : SOLNOTECBaseDevice
    {
        public class DeviceCapabilities
        {
            public SOLNOTECPowerBank powerBank { get; } = new SOLNOTECPowerBank();
            public SOLNOTECDeviceComponentLabel deviceComponentLabel { get; } = new SOLNOTECDeviceComponentLabel();
        }

        public DeviceCapabilities Capabilities { get; } = new DeviceCapabilities();
    }
}
