/*
 * Carries a request as a ulong ID and a FileRequestType.
 */
namespace HAUtility.HAFileInterface.FileMessage
{
    public class RequestToClient
    {
        public ulong ID { get; set; }
        public FileRequestType RequestType { get; set; }
    }
}
