// Stand-in for the DllWebService library, which is not to be had: only the member that
// HAUtility's WebServiceClientRequest sets.
namespace DllWebService
{
    public class EventMetaInfo
    {
        public string Message { get; set; }
    }
}
