/*
 * Defines a callback that receives an ErrorInfo.
 */
namespace HAUtility.DataDefinition
{
    public delegate void ErrorCallback(ErrorInfo errorInfo);
}
