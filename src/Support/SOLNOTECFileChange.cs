/*
 * The kinds of change a file event reports.
 */
namespace SOLNOTEC.Support
{
    public enum SOLNOTECFileChange { Created, Deleted, Renamed }
}
