/*
 * Builds a virtual power controller with four switchable banks, hands it to a power controller
 * wrapper that links it to the host, and carries out each bank's power-cycle action in software. A
 * cycle request turns the bank off and starts a timer keyed by the bank's ID. When that timer
 * fires, the bank is turned back on and the timer is removed. cycleTimers is shared by these
 * callbacks and Dispose under timerLock. State changes are published by calling Update on the
 * wrapper, so the wrapper must exist before any bank is cycled, any license change arrives or any
 * update is requested.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;

using SOLNOTEC.BaseClass;
using SOLNOTEC.BaseClass.EntityModel;
using SOLNOTEC.SDK.Host;
using SOLNOTEC.SDK.EntityModel;
using SOLNOTEC.Support;
namespace SOLNOTEC.SDK.Virtual.PowerController
{
    public class Extension : CPLLCSDKExtension
    {
        /// <summary>
        /// Created in the constructor once the banks are wired. The handlers below call its Update
        /// to publish bank state.
        /// </summary>
        private CPLLCSDKDevicePowerController powerController;
        private SOLNOTECPowerControllerDevice controllerDevice;
        /// <summary>
        /// Holds one pending restore timer per bank ID. Each access below takes timerLock first.
        /// </summary>
        private readonly Dictionary<string, SOLNOTECTimer> cycleTimers = new Dictionary<string, SOLNOTECTimer>();
        private readonly object timerLock = new object();

        /// <summary>
        /// The device model and the settings come from static helpers because they have to exist
        /// before the base constructor runs.
        /// </summary>
        public Extension(DriverControllerCreationArgs args, DriverImplementationResources resources) : base(args, resources, createController(), createSettings(), aa.hm(-825085807))
        {
            try
            {
                onConsole?.Invoke(string.Format(aa.hm(-825085772), aa.hm(-825085807), isTesting));

                controllerDevice = (SOLNOTECPowerControllerDevice)Device;

                // Each bank's onCyclePower calls cyclePower with the bank's ID copied into a
                // local. The callback therefore looks the bank up by ID later instead of holding
                // the device.
                foreach (SOLNOTECPowerBankDevice bank in getBanks())
                {
                    SOLNOTECPowerBank pb = bank.Capabilities.powerBank;
                    string id = bank.ID;
                    pb.onCyclePower = () => cyclePower(id);
                }
                // The power-on sequence is built in bank order, one entry per bank, from
                // sequenceId.
                controllerDevice.Capabilities.powerBankContainer.powerOnSequence = getBanks().Select(sequenceId).ToList();

                powerController = new CPLLCSDKDevicePowerController(this, controllerDevice);
                powerController.onConsole = toConsole;
                powerController.onException = onException;

                buildConfiguration();

                // Link runs last, after the callbacks, the console and exception hooks, and the
                // configuration are in place.
                powerController.Link();
            }
            catch (Exception ex)
            {
                // A failure during setup is reported through onException instead of being thrown,
                // so fields assigned after the failing step stay unset.
                onException(aa.hm(-825085744), ex);
            }
        }

        public override void Dispose()
        {
            onConsole?.Invoke(aa.hm(-825085701));
            // Timers are disposed and cleared under the lock, so a concurrent cyclePower cannot
            // add one in the middle of the clear.
            lock (timerLock)
            {
                foreach (SOLNOTECTimer tmr in cycleTimers.Values) tmr.Dispose();
                cycleTimers.Clear();
            }
            powerController?.Dispose();
            base.Dispose();
        }

        private static SOLNOTECPowerControllerDevice createController()
        {
            SOLNOTECPowerControllerDevice controller = new SOLNOTECPowerControllerDevice() { Name = aa.hm(-825085146), Manufacturer = aa.hm(-825085113), Model = aa.hm(-825085083), URL = aa.hm(-825085077), isAvailable = true };
            List<SOLNOTECBaseDevice> banks = controller.Capabilities.powerBankContainer.banks;
            // Banks are numbered 1 to 4. The number feeds each bank's ID, name and label.
            for (int i = 1; i <= 4; i++) banks.Add(createBank(i));
            return controller;
        }

        private static SOLNOTECPowerBankDevice createBank(int number)
        {
            SOLNOTECPowerBankDevice dev = new SOLNOTECPowerBankDevice() { ID = string.Format(aa.hm(-825085015), number), Name = string.Format(aa.hm(-825084999), number), Manufacturer = aa.hm(-825085113), Model = aa.hm(-825085083), isAvailable = true };
            SOLNOTECPowerBank pb = dev.Capabilities.powerBank;
            pb.isOn = false;
            pb.numberOfLoads = 1;
            pb.controlMode = SOLNOTECPowerBankControlMode.FullControl;
            // The default cycle delay of 5.0 lies inside the allowed range of 1.0 to 60.0 in steps
            // of 1.0.
            pb.cyclePowerDelay = 5.0;
            pb.cyclePowerDelayRange = new SOLNOTECRange() { min = 1.0, max = 60.0, step = 1.0 };
            SOLNOTECDeviceComponentLabel label = dev.Capabilities.deviceComponentLabel;
            label.number = number;
            label.text = string.Format(aa.hm(-825084999), number);
            return dev;
        }

        private static CPLLCSDKDeviceSettings createSettings()
        {
            CPLLCSDKDeviceSettings settings = new CPLLCSDKDeviceSettings();
            settings.isExtension = true;
            settings.licenseKey = aa.hm(-825084984);
            settings.licenseBundle = aa.hm(-825006754);
            settings.isDevice = false;
            settings.hasActions = false;
            settings.hasEvents = false;
            settings.hasEnableDisable = false;
            settings.useSaveState = false;
            settings.promptPolling = false;
            return settings;
        }

        private IEnumerable<SOLNOTECPowerBankDevice> getBanks()
        {
            // Narrows the container's base-device list to power bank devices. Any other device
            // type in the list is skipped.
            return controllerDevice.Capabilities.powerBankContainer.banks.OfType<SOLNOTECPowerBankDevice>();
        }

        public override void licenseStateChanged(bool state)
        {
            onConsole?.Invoke(string.Format(aa.hm(-825084961), aa.hm(-825085807), state));
            // Availability follows the license state. The wrapper is then told, and a refresh is
            // pushed.
            controllerDevice.isAvailable = state;
            powerController.licenseStateChanged(state);
            powerController.Update();
        }

        private void buildConfiguration()
        {
            onConsole?.Invoke(aa.hm(-825084935));

            // Configuration opens an extension section, adds the standard prompts, and closes with
            // ApplyConfigurationItems as the handler for applied values.
            beginExtension(true, true);

            standardPromptsExtension();

            endExtension(ApplyConfigurationItems);
        }

        private void cyclePower(string id)
        {
            onConsole?.Invoke(aa.hm(-825085400) + id);
            SOLNOTECPowerBankDevice dev = getBanks().FirstOrDefault(b => b.ID == id);
            // A bank ID that is no longer in the container is ignored.
            if (dev == null) return;
            SOLNOTECPowerBank pb = dev.Capabilities.powerBank;

            lock (timerLock)
            {
                // A second request on the same bank replaces its pending timer, so the delay
                // restarts from the latest request.
                if (cycleTimers.TryGetValue(id, out SOLNOTECTimer tmr)) tmr.Dispose();
                pb.isOn = false;
                // The delay is floored at 1.0, so a configured 0 or 0.5 still waits 1.0. When the
                // timer fires it calls restorePower with the same ID.
                cycleTimers[id] = new SOLNOTECTimer(() => restorePower(id), System.Math.Max(1.0, pb.cyclePowerDelay), false, false) { onException = onException };
            }

            // Update runs after timerLock is released.
            powerController.Update();
        }

        private void restorePower(string id)
        {
            onConsole?.Invoke(aa.hm(-825085357) + id);
            SOLNOTECPowerBankDevice dev = getBanks().FirstOrDefault(b => b.ID == id);
            if (dev == null) return;

            lock (timerLock)
            {
                // The fired timer is disposed and removed before the bank turns on, so the map
                // only holds cycles that are still pending.
                if (cycleTimers.TryGetValue(id, out SOLNOTECTimer tmr)) tmr.Dispose();
                cycleTimers.Remove(id);
                dev.Capabilities.powerBank.isOn = true;
            }

            powerController.Update();
        }

        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            try
            {
                onConsole?.Invoke(string.Format(aa.hm(-825085317), aa.hm(-825085807), action, stepId));

                // This one step ID is answered with null without running the base handling.
                if (stepId == aa.hm(-825014908)) return null;
                base.ApplyConfigurationItems(action, stepId, values);

                // The configuration counts as finished only when eDict is empty after the base
                // handling. State is then pushed, onEnd is called and completion is logged.
                if (eDict.Count == 0)
                {
                    powerController.Update();
                    onEnd();
                    onConsole?.Invoke(aa.hm(-825085271));
                }
            }
            catch (Exception ex)
            {
                onException(aa.hm(-825085213), ex);
            }
            // The result comes from handleApplyConfigurationItemsReturn even when an exception was
            // caught above.
            return handleApplyConfigurationItemsReturn();
        }

        public override void onUpdate()
        {
            onConsole?.Invoke(aa.hm(-825084642));
            powerController.Update();
        }

        private string sequenceId(SOLNOTECPowerBankDevice dev)
        {
            // The entry is the controller ID, a fixed separator, then the bank ID.
            return ControllerId + aa.hm(-825069678) + dev.ID;
        }
    }
}
