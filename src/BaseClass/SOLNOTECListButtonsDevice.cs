/*
 * A device shown as a button list; its coverType is published with the list.
 */
namespace SOLNOTEC.BaseClass
{
    public class SOLNOTECListButtonsDevice : SOLNOTECBaseDevice
    {
        public string coverType { get; set; }
    }
}
