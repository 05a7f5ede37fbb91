/*
 * The two client roles, STANDBY as 0 and ACTIVE as 1.
 */
namespace HAUtility.DataDefinition
{
    public enum HAClientMode
    {
        STANDBY = 0,
        ACTIVE = 1
    }
}
