/*
 * Defines a generic callback that receives one message of type T.
 */
namespace HAUtility.Redis
{
    public delegate void MessageCallback<T>(T message);
}
