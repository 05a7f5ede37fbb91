/*
 * Names for stored Redis keys, numbered from 0 in the order shown.
 */
namespace HAUtility.DataDefinition
{
    public enum REDIS_KEY_DEF
    {
        STATE = 0, 
        RECOVERY_STATE,
        MODE,
        REPLACE,
        TARGETIP1, 
        TARGETIP2, 
        FAILURE_TIME, 
        RECOVERY_TIME,
        ISHA_ENABLE
    }
}
