/*
 * A numeric range, published as 'min, max, step'.
 */
namespace SOLNOTEC.BaseClass.EntityModel
{
    public class SOLNOTECRange
    {
        public double min { get; set; }
        public double max { get; set; }
        public double step { get; set; }
    }
}
