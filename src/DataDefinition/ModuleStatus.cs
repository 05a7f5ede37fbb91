/*
 * Module lifecycle states, numbered from 1, plus Error.
 */
namespace HAUtility.DataDefinition
{
    public enum ModuleStatus
    {
        Stopping = 1,
        Stopped = 2,
        Starting = 3,
        Started = 4,
        Error = 5,
    }
}
