using Crestron.DeviceDrivers.SDK;

[assembly: DriverAssemblyEntryPoint(typeof(SOLNOTEC.SDK.Virtual.PowerController.EntryPoint))]

namespace SOLNOTEC.SDK.Virtual.PowerController
{
    /// <summary>
    /// Where the host starts the driver: it creates one Extension for each controller.
    /// </summary>
    public class EntryPoint : DriverAssemblyEntryPoint
    {
        public override DriverController CreateDriverControllerInstance(DriverControllerCreationArgs args)
        {
            return new Extension(args, DriverImplementationResources.FromCreationArgs(args, typeof(EntryPoint)));
        }
    }
}
