/*
 * Publishes a power controller and its banks to an owner as values keyed by device ID, and gives
 * each bank a cyclePower command. Link registers the commands and then calls Update. Update
 * resends every value and can be called again to refresh them. Container entries that are not
 * SOLNOTECPowerBankDevice are skipped. Dispose makes Update and the registered commands do
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SOLNOTEC.BaseClass;
using SOLNOTEC.BaseClass.EntityModel;

namespace SOLNOTEC.SDK.EntityModel
{
    /// <summary>
    /// Shows a power controller and its banks to the host and takes each bank's cyclePower command.
    /// </summary>
    public class CPLLCSDKDevicePowerController : IDisposable
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;

        private readonly ICPLLCOwner owner;
        private readonly SOLNOTECPowerControllerDevice device;
        /// <summary>
        /// Volatile, so a command running on another thread sees Dispose.
        /// </summary>
        private volatile bool disposed;

        public CPLLCSDKDevicePowerController(ICPLLCOwner owner, SOLNOTECPowerControllerDevice device)
        {
            this.owner = owner;
            this.device = device;
        }

        public void Link()
        {
            foreach (SOLNOTECPowerBankDevice bank in getBanks())
            {
                SOLNOTECPowerBank pb = bank.Capabilities.powerBank;
                // The bank's onCyclePower is read when the command runs, so it can be set after
                // Link.
                owner.addCommand(bank.ID, "cyclePower", () =>
                {
                    if (!disposed) pb.onCyclePower?.Invoke();
                });
            }
            Update();
        }

        public void Update()
        {
            if (disposed) return;
            show(device);
            // Example: a sequence of a and b publishes 'a, b', and an empty sequence publishes an
            // empty string.
            owner.setValue(device.ID, "powerOnSequence", string.Join(", ", device.Capabilities.powerBankContainer.powerOnSequence));
            foreach (SOLNOTECPowerBankDevice bank in getBanks())
            {
                show(bank);
                SOLNOTECPowerBank pb = bank.Capabilities.powerBank;
                SOLNOTECRange range = pb.cyclePowerDelayRange;
                owner.setValue(bank.ID, "isOn", pb.isOn);
                owner.setValue(bank.ID, "numberOfLoads", pb.numberOfLoads);
                owner.setValue(bank.ID, "controlMode", pb.controlMode);
                owner.setValue(bank.ID, "cyclePowerDelay", pb.cyclePowerDelay);
                // Example: min 1, max 60 and step 1 publish '1, 60, 1'.
                owner.setValue(bank.ID, "cyclePowerDelayRange", range.min + ", " + range.max + ", " + range.step);
                owner.setValue(bank.ID, "labelNumber", bank.Capabilities.deviceComponentLabel.number);
                owner.setValue(bank.ID, "labelText", bank.Capabilities.deviceComponentLabel.text);
            }
        }

        /// <summary>
        /// Sets availability on the banks only, not on the controller, and publishes nothing; the
        /// next Update shows it.
        /// </summary>
        public void licenseStateChanged(bool state)
        {
            foreach (SOLNOTECPowerBankDevice bank in getBanks()) bank.isAvailable = state;
        }

        public void Dispose()
        {
            disposed = true;
        }

        private void show(SOLNOTECBaseDevice dev)
        {
            owner.setValue(dev.ID, "Name", dev.Name);
            owner.setValue(dev.ID, "Manufacturer", dev.Manufacturer);
            owner.setValue(dev.ID, "Model", dev.Model);
            owner.setValue(dev.ID, "URL", dev.URL);
            owner.setValue(dev.ID, "isAvailable", dev.isAvailable);
        }

        private IEnumerable<SOLNOTECPowerBankDevice> getBanks()
        {
            // OfType is evaluated on each call, so banks added to the container later are
            // included.
            return device.Capabilities.powerBankContainer.banks.OfType<SOLNOTECPowerBankDevice>();
        }
    }
}
