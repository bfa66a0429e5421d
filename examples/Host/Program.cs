// Does the host's part for a try of the driver: finds its entry point through the assembly
// attribute, creates it, prints its prompts and values, and passes on commands read from
// standard input: values, send <command> <entity id>, apply <step> <item>=<value> ...,
// refresh, wait <seconds>, quit.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;

// The assembly must carry DriverAssemblyEntryPointAttribute, and the type it names needs a public
// parameterless constructor for the next line.
Type entryType = Assembly.Load("SOLNOTEC").GetCustomAttribute<DriverAssemblyEntryPointAttribute>().EntryPoint;
DriverAssemblyEntryPoint entryPoint = (DriverAssemblyEntryPoint)Activator.CreateInstance(entryType);
// The first argument is the controller id, or "controller" when none is given.
DriverController driver = entryPoint.CreateDriverControllerInstance(new DriverControllerCreationArgs(args.Length > 0 ? args[0] : "controller"));

void printValues()
{
    // The ordinal sort keeps the listing in the same order on every run.
    foreach (KeyValuePair<string, DriverEntityValue?> v in driver.Values.OrderBy(v => v.Key, StringComparer.Ordinal))
        Console.WriteLine(v.Key + " = " + v.Value);
}

foreach (string item in driver.ConfigurationController.Items) Console.WriteLine("prompt " + item);
printValues();
// This is subscribed after the first listing, so only later changes are echoed, including those
// that arrive while the loop waits for input.
driver.ValueChanged += (key, value) => Console.WriteLine(key + " = " + value);

string line;
while ((line = Console.ReadLine()) != null)
{
    // Runs of spaces collapse, so '  send  cyclePower  b1 ' gives three words.
    string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) continue;
    try
    {
        switch (words[0])
        {
            case "values":
                printValues();
                break;
            case "send":
                // Example: 'send cyclePower b1' sends 'b1.cyclePower'; the words after the second
                // rejoin with single spaces as the entity id.
                driver.SendCommand(string.Join(' ', words.Skip(2)) + "." + words[1]);
                break;
            case "apply":
                // Each word splits at its first '=': 'debug=true' gives bool true and
                // 'debug=maybe' gives the string 'maybe'. A word without '=' throws
                // IndexOutOfRangeException, which is caught below.
                Dictionary<string, DriverEntityValue?> values = words.Skip(2).Select(w => w.Split('=', 2)).ToDictionary(p => p[0], p => (DriverEntityValue?)new DriverEntityValue(bool.TryParse(p[1], out bool b) ? b : p[1]));
                ConfigurationItemErrors errors = driver.ConfigurationController.ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction.Apply, words[1], values);
                // A null result means no item failed.
                Console.WriteLine(errors == null ? "ok" : string.Join(Environment.NewLine, errors.Errors.Select(e => "error " + e.Key + ": " + e.Value)));
                break;
            case "refresh":
                // The handler echoes the values that Refresh changes, and then they are listed
                // again with the rest.
                driver.Refresh();
                printValues();
                break;
            case "wait":
                // A count that is not a number throws FormatException and prints the usage.
                Thread.Sleep(TimeSpan.FromSeconds(double.Parse(words[1])));
                break;
            case "quit":
                driver.Dispose();
                return;
            default:
                Console.WriteLine("unknown command " + words[0]);
                break;
        }
    }
    catch (Exception ex) when (ex is IndexOutOfRangeException || ex is FormatException)
    {
        Console.WriteLine("usage: values | send <command> <entity id> | apply <step> <item>=<value> ... | refresh | wait <seconds> | quit");
    }
}
// Reached when standard input ends without quit.
driver.Dispose();
