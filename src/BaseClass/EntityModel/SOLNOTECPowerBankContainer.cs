/*
 * Holds a controller's banks and power-on order; only entries that are SOLNOTECPowerBankDevice get
 * published.
 */
using System.Collections.Generic;

namespace SOLNOTEC.BaseClass.EntityModel
{
    public class SOLNOTECPowerBankContainer
    {
        public List<SOLNOTECBaseDevice> banks { get; } = new List<SOLNOTECBaseDevice>();
        public List<string> powerOnSequence { get; set; } = new List<string>();
    }
}
