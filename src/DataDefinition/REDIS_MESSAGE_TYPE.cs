/*
 * Redis message types: client login and logout, role change commands, heartbeats for each role,
 * connection checks, and recovery enable, disable, failover and failback notices.
 */
namespace HAUtility.DataDefinition
{
    public enum REDIS_MESSAGE_TYPE
    {
        NULL = 0,
        CLIENT_LOGIN_ACTIVE = 1,
        CLIENT_LOGIN_STANDBY = 2,
        CLIENT_LOGOUT = 3,
        CMD_CLIENT_CHANGE_ACTIVE = 4,
        CMD_CLIENT_CHANGE_STANDBY = 5,
        HEARTBEAT_ACTIVE = 6,
        HEARTBEAT_FAKEACTIVE = 7,
        HEARTBEAT_STANDBY = 8,
        CHECK_CONNECTION = 9,
        HA_RECOVERY_ENABLE = 10,
        HA_RECOVERY_DISABLE = 11,
        HA_RECOVERY_FAILOVER_SUCCESS = 12,
        HA_RECOVERY_FAILBACK_SUCCESS = 13,
        HA_RECOVERY_REDIS_MESSAGE = 14
    }
}
