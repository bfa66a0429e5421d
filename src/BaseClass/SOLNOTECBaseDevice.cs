/*
 * Fields that every device shares; ID keys each published value, and the power controller's show
 * publishes the other five.
 */
namespace SOLNOTEC.BaseClass
{
    public class SOLNOTECBaseDevice
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string URL { get; set; }
        public bool isAvailable { get; set; }
    }
}
