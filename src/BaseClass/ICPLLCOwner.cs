using System;

namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// The host side of a device: shows its values and takes its commands.
    /// </summary>
    public interface ICPLLCOwner
    {
        void setValue(string id, string name, object value);

        void addCommand(string id, string name, Action command);
    }
}
