// Stand-in for the models of WebServiceStubDll, the SSM web service client, which is not to be
// had: only the members that HAUtility's WebServiceClientRequest uses, carried as XML.
using System.Collections.Generic;

namespace WebServiceStubDll
{
    public enum HTTP_STATUS_CODE
    {
        HTTP_NO_RESPONSE = 0,
        HTTP_OK = 200,
        HTTP_BAD_REQUEST = 400,
        HTTP_UNAUTHORIZED = 401,
        HTTP_FORBIDDEN = 403,
        HTTP_NOT_FOUND = 404
    }

    public class ComponentStubModel
    {
        public string oid { get; set; }
    }

    public class RegisterResStubModel
    {
        public string UID { get; set; }
        public string PID { get; set; }
    }

    public class LoginResponseStubModel
    {
        public string SessionId { get; set; }
    }

    public class EvtMsgParam
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

    public class EventMessageStubModel
    {
        public long Operation { get; set; }
        public long Type { get; set; }
        public string Classification { get; set; }
        public List<EvtMsgParam> Parameter { get; set; } = new List<EvtMsgParam>();
        public long Status { get; set; }
        public long SourceType { get; set; }
        public string SourceID { get; set; }
        public string SourceParentID { get; set; }
        public long OccurrenceTime { get; set; }
    }
}
