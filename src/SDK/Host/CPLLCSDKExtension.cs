/*
 * A base driver controller that is also the ICPLLCOwner of its device. setValue and addCommand
 * join id and name with a dot, so id ctl and name isOn give the host key ctl.isOn. The constructor
 * gives the device the controller id as its ID. Setup runs beginExtension, optionally
 * standardPromptsExtension, then endExtension, which creates the configuration controller from the
 * prompts and reports the licence check through licenseStateChanged. Refresh calls onUpdate, and
 * ApplyConfigurationItems handles the debug and testing prompts.
 */
using System;
using System.Collections.Generic;

using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Licensing;

using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Host
{
    /// <summary>
    /// Base of a driver extension: holds its device, shows values and takes commands for it on the
    /// host, builds the configuration prompts and checks the licence.
    /// </summary>
    public abstract class CPLLCSDKExtension : DriverController, ICPLLCOwner
    {
        private const string debugPrompt = "debug";
        private const string testingPrompt = "testing";

        public Action<string> onConsole;
        public bool isTesting;

        /// <summary>
        /// Configuration item id to its error message, filled by ApplyConfigurationItems.
        /// </summary>
        protected readonly Dictionary<string, string> eDict = new Dictionary<string, string>();

        private readonly CPLLCSDKDeviceSettings settings;
        private readonly string name;
        private bool debug;
        private List<string> prompts;

        protected CPLLCSDKExtension(DriverControllerCreationArgs args, DriverImplementationResources resources, SOLNOTECBaseDevice device, CPLLCSDKDeviceSettings settings, string name) : base(args)
        {
            Device = device;
            Device.ID = ControllerId;
            this.settings = settings;
            this.name = name;
            // By default, messages go to toConsole, which prints only while debug is on.
            onConsole = toConsole;
        }

        public SOLNOTECBaseDevice Device { get; }

        public void toConsole(string message)
        {
            if (debug) Console.WriteLine(name + ": " + message);
        }

        /// <summary>
        /// Prints whatever debug is set to.
        /// </summary>
        public void onException(string message, Exception ex)
        {
            Console.WriteLine(name + ": " + message + ": " + ex);
        }

        public void setValue(string id, string name, object value)
        {
            SetValue(id + "." + name, new DriverEntityValue(value));
        }

        public void addCommand(string id, string name, Action command)
        {
            AddCommand(id + "." + name, command);
        }

        public override void Refresh()
        {
            onUpdate();
        }

        public virtual void onUpdate()
        {
        }

        public virtual void licenseStateChanged(bool state)
        {
        }

        protected void beginExtension(bool debug, bool testing)
        {
            this.debug = debug;
            isTesting = testing;
            // prompts is null until this runs, so standardPromptsExtension and endExtension must
            // come after it.
            prompts = new List<string>();
        }

        protected void standardPromptsExtension()
        {
            prompts.Add(debugPrompt);
            prompts.Add(testingPrompt);
        }

        protected void endExtension(Func<DataDrivenConfigurationController.ApplyConfigurationAction, string, IDictionary<string, DriverEntityValue?>, ConfigurationItemErrors> apply)
        {
            ConfigurationController = new DataDrivenConfigurationController(prompts, apply);
            // Runs once at the end of setup; an overriding licenseStateChanged receives the check
            // result.
            licenseStateChanged(LicenseServer.Check(settings.licenseKey, settings.licenseBundle));
        }

        protected virtual ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            // Cleared first so that a call reports only its own errors; an override that adds
            // errors before calling this base version loses them.
            eDict.Clear();
            foreach (KeyValuePair<string, DriverEntityValue?> item in values)
            {
                if (item.Key != debugPrompt && item.Key != testingPrompt) continue;
                // Only a boxed bool passes. Debug set to the string 'maybe' records 'debug must be
                // true or false', and a null value is an error too. Other keys are left to
                // overrides.
                if (item.Value?.Value is bool b)
                {
                    if (item.Key == debugPrompt) debug = b;
                    else isTesting = b;
                }
                else
                    eDict[item.Key] = item.Key + " must be true or false";
            }
            return handleApplyConfigurationItemsReturn();
        }

        protected ConfigurationItemErrors handleApplyConfigurationItemsReturn()
        {
            // Returns a copy, so the next Clear cannot change it; null means every item was
            // accepted.
            return eDict.Count == 0 ? null : new ConfigurationItemErrors(new Dictionary<string, string>(eDict));
        }

        /// <summary>
        /// Publishes &lt;controller id&gt;.configured as true; nothing in this class calls it.
        /// </summary>
        protected void onEnd()
        {
            setValue(ControllerId, "configured", true);
        }
    }
}
