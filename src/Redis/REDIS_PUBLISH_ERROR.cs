/*
 * Redis publish results: no error, not started, or an exception.
 */
namespace HAUtility.Redis
{
    public enum REDIS_PUBLISH_ERROR
    {
        ERROR_NO = 0,
        ERROR_NOT_START,
        ERROR_PUBLISH_EXCEPTION
    }
}
