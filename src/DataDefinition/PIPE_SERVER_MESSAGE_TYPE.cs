/*
 * Server-side pipe message types: UI requests to enable or disable, and notifications about
 * status, config and clients.
 */
namespace HAUtility.DataDefinition
{
    public enum PIPE_SERVER_MESSAGE_TYPE
    {
        UI_NOTIFY_CONFIG_UPDATED = 0,
        UI_REQUEST_HA_SERVER_DISABLE,
        UI_REQUEST_HA_SERVER_ENABLE,
        UI_REQUEST_SERVICE_STATUS,
        SERVICE_NOTIFY_CONFIG_UPDATED,
        SERVICE_NOTIFY_STATUS_UPDATED,
        SERVICE_NOTIFY_CLIENT_UPDATED,
    }
}
