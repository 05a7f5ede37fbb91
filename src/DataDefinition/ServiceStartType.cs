/*
 * Service start types; SYSTEM is 1, and the later values continue from AUTO.
 */
namespace HAUtility.DataDefinition
{
    public enum ServiceStartType
    {
        SYSTEM = 1,
        AUTO = 2,
        DEMAND,
        DISABLED,
    }
}
