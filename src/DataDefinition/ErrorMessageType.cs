/*
 * Lists the kinds of error message payload: none, Redis message or string.
 */
namespace HAUtility.DataDefinition
{
    public enum ErrorMessageType
    {
        NULL = 0,
        REDIS_MESSAGE = 1,
        STRING = 2
    }
}
