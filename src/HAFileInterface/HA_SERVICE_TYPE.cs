/*
 * Tells the server service (0) apart from the client service (1).
 */
namespace HAUtility.HAFileInterface
{
    public enum HA_SERVICE_TYPE
    {
        SERVER_SERVICE = 0,
        CLIENT_SERVICE = 1,
    }
}
