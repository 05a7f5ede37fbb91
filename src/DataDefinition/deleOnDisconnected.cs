/*
 * Defines a callback raised with the HASockError reason for a disconnect.
 */
namespace HAUtility.DataDefinition
{
    public delegate void deleOnDisconnected(HASockError enErrorCode);
}
