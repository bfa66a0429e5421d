/*
 * Runs the driver the way a host does and checks it through the values and commands it publishes.
 * start builds it from the assembly's entry-point attribute with controller id ctl, so the
 * controller's keys start with ctl. The helpers read a published value, reach the bank devices and
 * poll for up to ten seconds. The tests cover the initial state, cyclePower timing and restart,
 * Dispose during a cycle, configuration apply and Refresh.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;

using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Host;
using SOLNOTEC.SDK.Virtual.PowerController;
using Xunit;

namespace SOLNOTEC.Tests
{
    public class DriverTests
    {
        // As the host does it: the entry point that the assembly's attribute names creates the driver.
        internal static CPLLCSDKExtension start()
        {
            Type entryPoint = typeof(EntryPoint).Assembly.GetCustomAttribute<DriverAssemblyEntryPointAttribute>().EntryPoint;
            return (CPLLCSDKExtension)((DriverAssemblyEntryPoint)Activator.CreateInstance(entryPoint)).CreateDriverControllerInstance(new DriverControllerCreationArgs("ctl"));
        }

        internal static object value(DriverController driver, string key)
        {
            // Gives null both for a missing key and for a value that is null.
            return driver.Values.TryGetValue(key, out DriverEntityValue? v) ? v?.Value : null;
        }

        private static List<SOLNOTECPowerBankDevice> banks(CPLLCSDKExtension driver)
        {
            // Cast assumes every container entry is a bank device and throws otherwise.
            return ((SOLNOTECPowerControllerDevice)driver.Device).Capabilities.powerBankContainer.banks.Cast<SOLNOTECPowerBankDevice>().ToList();
        }

        internal static bool waitFor(Func<bool> condition)
        {
            // Returns false after ten seconds, so a failed wait fails the assert instead of
            // hanging.
            return SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(10));
        }

        [Fact]
        public void StartShowsFourUnavailableBanksAndThePrompts()
        {
            using CPLLCSDKExtension driver = start();
            List<string> ids = banks(driver).Select(b => b.ID).ToList();
            Assert.Equal(4, ids.Distinct().Count());
            Assert.Equal(4, ((string)value(driver, "ctl.powerOnSequence")).Split(", ").Length);
            Assert.Equal(new[] { "debug", "testing" }, driver.ConfigurationController.Items);
            // With LicenseServer.Check returning false, the controller and each bank show
            // isAvailable as false.
            Assert.Equal(false, value(driver, "ctl.isAvailable"));
            for (int n = 0; n < 4; n++)
            {
                Assert.Equal(n + 1, value(driver, ids[n] + ".labelNumber"));
                // 5.0, not 5: the value is a boxed double, and Assert.Equal on objects would not
                // match a boxed int.
                Assert.Equal(5.0, value(driver, ids[n] + ".cyclePowerDelay"));
                Assert.Equal("1, 60, 1", value(driver, ids[n] + ".cyclePowerDelayRange"));
                Assert.Equal(false, value(driver, ids[n] + ".isAvailable"));
            }
        }

        [Fact]
        public void CyclePowerTurnsOneBankOffAndOnAfterAtLeastOneSecond()
        {
            using CPLLCSDKExtension driver = start();
            List<SOLNOTECPowerBankDevice> all = banks(driver);
            all.ForEach(b => b.Capabilities.powerBank.isOn = true);
            // A delay of 0 is below the published range minimum of 1, yet the last assert expects
            // the bank to stay off for about a second.
            all[1].Capabilities.powerBank.cyclePowerDelay = 0;
            // Publishes the banks as on before the command, so the check below sees only the
            // cycled bank off.
            driver.Refresh();
            Stopwatch clock = Stopwatch.StartNew();
            driver.SendCommand(all[1].ID + ".cyclePower");
            // Bank 1 already shows off when SendCommand returns, while the others stay on.
            Assert.Equal(new object[] { true, false, true, true }, all.Select(b => value(driver, b.ID + ".isOn")));
            Assert.True(waitFor(() => (bool)value(driver, all[1].ID + ".isOn")));
            Assert.True(clock.Elapsed >= TimeSpan.FromSeconds(0.9));
        }

        [Fact]
        public void RepeatedCycleRestartsTheDelay()
        {
            using CPLLCSDKExtension driver = start();
            SOLNOTECPowerBankDevice bank = banks(driver)[0];
            // With a delay of 3 s, the second command at about 2 s restarts it, so the bank is
            // still off at about 4 s and comes back on near 5 s.
            bank.Capabilities.powerBank.cyclePowerDelay = 3;
            driver.SendCommand(bank.ID + ".cyclePower");
            Thread.Sleep(2000);
            driver.SendCommand(bank.ID + ".cyclePower");
            Thread.Sleep(2000);
            Assert.Equal(false, value(driver, bank.ID + ".isOn"));
            Assert.True(waitFor(() => (bool)value(driver, bank.ID + ".isOn")));
        }

        [Fact]
        public void DisposeLeavesACyclingBankOff()
        {
            // No using here, because the test disposes the driver mid-cycle and reads it
            // afterwards.
            CPLLCSDKExtension driver = start();
            SOLNOTECPowerBankDevice bank = banks(driver)[2];
            bank.Capabilities.powerBank.cyclePowerDelay = 1;
            driver.SendCommand(bank.ID + ".cyclePower");
            driver.Dispose();
            // Waits past the 1 s delay; after Dispose, neither the model nor the published value
            // turns back on.
            Thread.Sleep(2000);
            Assert.False(bank.Capabilities.powerBank.isOn);
            Assert.Equal(false, value(driver, bank.ID + ".isOn"));
        }

        [Fact]
        public void ApplyTakesBoolsAndReportsAnyOtherValue()
        {
            using CPLLCSDKExtension driver = start();
            DataDrivenConfigurationController.ApplyConfigurationAction apply = DataDrivenConfigurationController.ApplyConfigurationAction.Apply;
            // The string 'maybe' is rejected for debug while testing=false is accepted, so only
            // debug is reported.
            ConfigurationItemErrors errors = driver.ConfigurationController.ApplyConfigurationItems(apply, "step", new Dictionary<string, DriverEntityValue?> { ["debug"] = new DriverEntityValue("maybe"), ["testing"] = new DriverEntityValue(false) });
            Assert.Equal(new[] { "debug" }, errors.Errors.Keys);
            Assert.Null(value(driver, "ctl.configured"));
            Assert.Null(driver.ConfigurationController.ApplyConfigurationItems(apply, "step", new Dictionary<string, DriverEntityValue?> { ["debug"] = new DriverEntityValue(false), ["testing"] = new DriverEntityValue(false) }));
            // configured appears only after an apply with no errors.
            Assert.Equal(true, value(driver, "ctl.configured"));
            Assert.False(driver.isTesting);
        }

        [Fact]
        public void RefreshShowsTheDeviceAgain()
        {
            using CPLLCSDKExtension driver = start();
            SOLNOTECPowerBankDevice bank = banks(driver)[3];
            // Changing the model alone publishes nothing; Refresh sends the new Name.
            bank.Name = "renamed";
            driver.Refresh();
            Assert.Equal("renamed", value(driver, bank.ID + ".Name"));
        }
    }
}
