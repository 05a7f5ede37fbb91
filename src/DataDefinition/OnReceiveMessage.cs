/*
 * Defines a callback that receives a message as an untyped object.
 */
namespace HAUtility.DataDefinition
{
    public delegate void OnReceiveMessage(object message);
}
