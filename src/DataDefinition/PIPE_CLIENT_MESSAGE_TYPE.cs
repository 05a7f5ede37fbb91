/*
 * Pipe message types numbered from 0, split into UI requests and notifications and service
 * notifications about status, config, file information and progress.
 */
namespace HAUtility.DataDefinition
{
    public enum PIPE_CLIENT_MESSAGE_TYPE
    {
        UI_REQUEST_REGISTRATION = 0,
        UI_REQUEST_UNREGISTRATION,
        UI_REQUEST_SERVICE_STATUS,
        UI_REQUEST_HA_DISABLE,
        UI_REQUEST_HA_TARGET_SERVICE_LIST,
        UI_NOTIFY_CONFIG_UPDATED,

        SERVICE_NOTIFY_STATUS_UPDATED,
        SERVICE_NOTIFY_CONFIG_UPDATED,
        SERVICE_NOTIFY_FILEINFO_UPDATED,
        SERVICE_NOTIFY_PROGRESS_UPDATED,
    }
}
