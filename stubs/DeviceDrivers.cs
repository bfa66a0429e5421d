// Stand-in for the Crestron Home driver SDK, the host that loads drivers, which no registry
// serves: only the members that the driver and examples/Host call.
using System;
using System.Collections.Generic;

using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;

namespace Crestron.DeviceDrivers.EntityModel.Data
{
    public struct DriverEntityValue
    {
        public DriverEntityValue(object value)
        {
            Value = value;
        }

        public object Value { get; }

        public override string ToString()
        {
            return Convert.ToString(Value);
        }
    }
}

namespace Crestron.DeviceDrivers.EntityModel
{
    public class ConfigurationItemErrors
    {
        public ConfigurationItemErrors(IDictionary<string, string> errors)
        {
            Errors = errors;
        }

        /// <summary>
        /// Configuration item id to its error message.
        /// </summary>
        public IDictionary<string, string> Errors { get; }
    }
}

namespace Crestron.DeviceDrivers.SDK.EntityModel
{
    public class DataDrivenConfigurationController
    {
        public enum ApplyConfigurationAction { Apply }

        private readonly Func<ApplyConfigurationAction, string, IDictionary<string, DriverEntityValue?>, ConfigurationItemErrors> apply;

        public DataDrivenConfigurationController(IList<string> items, Func<ApplyConfigurationAction, string, IDictionary<string, DriverEntityValue?>, ConfigurationItemErrors> apply)
        {
            Items = items;
            this.apply = apply;
        }

        /// <summary>
        /// The prompts the host shows.
        /// </summary>
        public IList<string> Items { get; }

        public ConfigurationItemErrors ApplyConfigurationItems(ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            return apply(action, stepId, values);
        }
    }
}

namespace Crestron.DeviceDrivers.SDK
{
    public class DriverControllerCreationArgs
    {
        public DriverControllerCreationArgs(string controllerId)
        {
            ControllerId = controllerId;
        }

        public string ControllerId { get; }
    }

    public class DriverImplementationResources
    {
        public static DriverImplementationResources FromCreationArgs(DriverControllerCreationArgs args, Type entryPoint)
        {
            return new DriverImplementationResources();
        }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public class DriverAssemblyEntryPointAttribute : Attribute
    {
        public DriverAssemblyEntryPointAttribute(Type entryPoint)
        {
            EntryPoint = entryPoint;
        }

        public Type EntryPoint { get; }
    }

    public abstract class DriverAssemblyEntryPoint
    {
        public abstract DriverController CreateDriverControllerInstance(DriverControllerCreationArgs args);
    }

    /// <summary>
    /// A driver as the host sees it: its values by key, raised when they change, and its commands by
    /// key. Timers set values, so the stores are locked.
    /// </summary>
    public abstract class DriverController : IDisposable
    {
        private readonly Dictionary<string, DriverEntityValue?> values = new Dictionary<string, DriverEntityValue?>();
        private readonly Dictionary<string, Action> commands = new Dictionary<string, Action>();
        private readonly object storeLock = new object();

        protected DriverController(DriverControllerCreationArgs args)
        {
            ControllerId = args.ControllerId;
        }

        public event Action<string, DriverEntityValue?> ValueChanged;

        public string ControllerId { get; }

        public DataDrivenConfigurationController ConfigurationController { get; protected set; }

        public IDictionary<string, DriverEntityValue?> Values
        {
            get { lock (storeLock) return new Dictionary<string, DriverEntityValue?>(values); }
        }

        protected void SetValue(string key, DriverEntityValue? value)
        {
            lock (storeLock)
            {
                if (values.TryGetValue(key, out DriverEntityValue? old) && Equals(old, value)) return;
                values[key] = value;
            }
            ValueChanged?.Invoke(key, value);
        }

        protected void AddCommand(string key, Action command)
        {
            lock (storeLock) commands[key] = command;
        }

        public void SendCommand(string key)
        {
            Action command;
            lock (storeLock) commands.TryGetValue(key, out command);
            command?.Invoke();
        }

        public virtual void Refresh()
        {
        }

        public virtual void Dispose()
        {
        }
    }
}
