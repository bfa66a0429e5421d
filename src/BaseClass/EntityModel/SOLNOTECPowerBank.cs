/*
 * Settings and state of one power bank as the power controller publishes them; onCyclePower is the
 * action its cyclePower command invokes.
 */
using System;

namespace SOLNOTEC.BaseClass.EntityModel
{
    public class SOLNOTECPowerBank
    {
        public bool isOn { get; set; }
        public int numberOfLoads { get; set; }
        public SOLNOTECPowerBankControlMode controlMode { get; set; }
        public double cyclePowerDelay { get; set; }
        public SOLNOTECRange cyclePowerDelayRange { get; set; }
        public Action onCyclePower { get; set; }
    }
}
