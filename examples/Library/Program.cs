// One short run of the library on values from the command line:
// <text with \x escapes> <analog target> <flag directory> <list mode>
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;

using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.Virtual.PowerController;
using SOLNOTEC.Support;

if (args.Length < 4)
{
    Console.WriteLine("usage: <text with \\x escapes> <analog target> <flag directory> <list mode>");
    return;
}

Console.WriteLine("dump " + SOLNOTECDump.Hex("", SOLNOTECCopy.ToBinaryString(args[0])));

// ushort.Parse throws unless the target is a whole number from 0 to 65535.
ushort target = ushort.Parse(args[1]);
using (SOLNOTECAnalog analog = new SOLNOTECAnalog() { Max = ushort.MaxValue })
{
    analog.onAnalog += value => Console.WriteLine("analog " + value);
    analog.Ramp(target);
    // SpinUntil gives up after ten seconds and its result is ignored, so the ramp is disposed
    // either way.
    SpinWait.SpinUntil(() => analog.uShortValue == target, TimeSpan.FromSeconds(10));
}

using (SOLNOTECFileFlag flag = new SOLNOTECFileFlag(args[2], "flag"))
{
    flag.onChanged = state => Console.WriteLine("flag " + state);
    flag.onException = (message, ex) => Console.WriteLine(message + ": " + ex.Message);
    flag.Start();
    // Sets and then clears the flag the watcher was started on, waiting up to ten seconds each
    // time for isSet to follow.
    SOLNOTECFile.SetFlag(args[2], "flag", true);
    SpinWait.SpinUntil(() => flag.isSet, TimeSpan.FromSeconds(10));
    SOLNOTECFile.SetFlag(args[2], "flag", false);
    SpinWait.SpinUntil(() => !flag.isSet, TimeSpan.FromSeconds(10));
}

// The driver is built from EntryPoint directly rather than through the assembly attribute; the
// cast below needs it to implement ICPLLCOwner.
using (DriverController driver = new EntryPoint().CreateDriverControllerInstance(new DriverControllerCreationArgs("library")))
{
    CPLLCSDKDeviceListInterlock list = new CPLLCSDKDeviceListInterlock((ICPLLCOwner)driver, new SOLNOTECListButtonsDevice() { Name = "inputs", coverType = "list" }, "Input", 3);
    list.setMode(args[3]);
    // Keeps only the keys under entity 100, the id that CPLLCSDKDeviceButtonList passes when it
    // builds its list.
    foreach (KeyValuePair<string, DriverEntityValue?> v in driver.Values.Where(v => v.Key.StartsWith("100.")).OrderBy(v => v.Key, StringComparer.Ordinal))
        Console.WriteLine(v.Key + " = " + v.Value);
    Console.WriteLine("current " + list.Current);
}
