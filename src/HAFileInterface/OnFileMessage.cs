/*
 * Defines a callback that receives a RequestFileInfo message.
 */
namespace HAUtility.HAFileInterface
{
    public delegate void OnFileMessage(RequestFileInfo messageInfo);
}
