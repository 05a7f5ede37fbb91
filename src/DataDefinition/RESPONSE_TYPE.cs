/*
 * Response kinds numbered from 0: no, wait, ok, approval, error, signal.
 */
namespace HAUtility.DataDefinition
{
    public enum RESPONSE_TYPE
    {
        NO = 0,
        WAIT,
        OK,
        APPROVAL,
        ERROR,
        SIGNAL
    }
}
