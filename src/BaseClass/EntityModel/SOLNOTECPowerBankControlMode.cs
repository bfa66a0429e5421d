/*
 * The control modes a power bank can report; FullControl is the only one.
 */
namespace SOLNOTEC.BaseClass.EntityModel
{
    public enum SOLNOTECPowerBankControlMode { FullControl }
}
