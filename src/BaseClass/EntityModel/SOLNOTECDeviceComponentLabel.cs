/*
 * A numbered text label; each bank publishes it as labelNumber and labelText.
 */
namespace SOLNOTEC.BaseClass.EntityModel
{
    public class SOLNOTECDeviceComponentLabel
    {
        public int number { get; set; }
        public string text { get; set; }
    }
}
