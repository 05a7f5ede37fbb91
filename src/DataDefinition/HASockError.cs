/*
 * Codes passed to deleOnDisconnected: none, closed by the user, closed by the remote side, or
 * client corrupt.
 */
namespace HAUtility.DataDefinition
{
    public enum HASockError
    {
        SOCK_ERROR_NULL = 0,
        SOCK_ERROR_DISCONNECTED_BY_USER = 1,
        SOCK_ERROR_DISCONNECTED_REMOTE_CLOSE = 2,
        SOCK_ERROR_DISCONNECTED_CLIENT_CORRUPT = 3,
    }
}
