// Stand-in for WebServiceStubDll's WebServiceStub, the SSM web service client, which is not to
// be had: only the calls that HAUtility's WebServiceClientRequest makes. Each call is a real HTTP
// request to http://ip:port/V1/ with an XML body; stubs/SSM/SSMStandIn.cs answers them here.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml.Serialization;

namespace WebServiceStubDll
{
    public class WebServiceStub
    {
        public const string SESSION_HEADER = "x-ssm-session";

        private readonly string baseUrl;
        private string sessionId;

        /// <summary>
        /// The UID the component registered with; POST_SESSION logs in with it.
        /// </summary>
        public string LOGIN_ID { get; set; }

        public WebServiceStub(string ip, string port, object unused, string oid, bool unusedFlag)
        {
            baseUrl = "http://" + ip + ":" + port + "/V1/";
        }

        public HTTP_STATUS_CODE POST_COMPONENT_STATUS(ComponentStubModel component, ref RegisterResStubModel result, ref string request, ref string response)
        {
            HTTP_STATUS_CODE code = Send("POST", "component/status", component, ref request, ref response);
            result = code == HTTP_STATUS_CODE.HTTP_OK ? StubXml.Read<RegisterResStubModel>(response) : null;
            return code;
        }

        public HTTP_STATUS_CODE POST_SESSION(ref LoginResponseStubModel result, ref string request, ref string response)
        {
            HTTP_STATUS_CODE code = Send("POST", "session/" + LOGIN_ID, null, ref request, ref response);
            if (code == HTTP_STATUS_CODE.HTTP_OK)
            {
                result = StubXml.Read<LoginResponseStubModel>(response);
                sessionId = result.SessionId;
            }
            return code;
        }

        public HTTP_STATUS_CODE POST_EVENT(EventMessageStubModel eventMessage)
        {
            string request = null, response = null;
            return Send("POST", "event", eventMessage, ref request, ref response);
        }

        public HTTP_STATUS_CODE GET_SERVER_GUID(ref string serverGuid)
        {
            string request = null, response = null;
            HTTP_STATUS_CODE code = Send("GET", "server/guid", null, ref request, ref response);
            if (code == HTTP_STATUS_CODE.HTTP_OK)
            {
                serverGuid = StubXml.Read<string>(response);
            }
            return code;
        }

        public HTTP_STATUS_CODE PUT_SERVER_GUID(string serverGuid)
        {
            string request = null, response = null;
            return Send("PUT", "server/guid", serverGuid, ref request, ref response);
        }

        public HTTP_STATUS_CODE PUT_SERVER_RESTART()
        {
            string request = null, response = null;
            return Send("PUT", "server/restart", null, ref request, ref response);
        }

        /// <summary>
        /// Fills request and response with the texts sent and received; no answer at all gives
        /// HTTP_NO_RESPONSE.
        /// </summary>
        private HTTP_STATUS_CODE Send(string method, string route, object body, ref string request, ref string response)
        {
            request = body == null ? string.Empty : StubXml.Write(body);
            response = string.Empty;
            try
            {
                HttpWebRequest http = (HttpWebRequest)WebRequest.Create(baseUrl + route);
                http.Method = method;
                http.Timeout = 3000;
                http.KeepAlive = false;
                if (sessionId != null)
                {
                    http.Headers.Add(SESSION_HEADER, sessionId);
                }
                if (method != "GET")
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(request);
                    http.ContentType = "application/xml";
                    http.ContentLength = bytes.Length;
                    using (Stream stream = http.GetRequestStream())
                    {
                        stream.Write(bytes, 0, bytes.Length);
                    }
                }
                using (HttpWebResponse answer = (HttpWebResponse)http.GetResponse())
                {
                    return Receive(answer, ref response);
                }
            }
            catch (WebException e)
            {
                HttpWebResponse answer = e.Response as HttpWebResponse;
                return answer == null ? HTTP_STATUS_CODE.HTTP_NO_RESPONSE : Receive(answer, ref response);
            }
        }

        private static HTTP_STATUS_CODE Receive(HttpWebResponse answer, ref string response)
        {
            using (StreamReader reader = new StreamReader(answer.GetResponseStream()))
            {
                response = reader.ReadToEnd();
            }
            return (HTTP_STATUS_CODE)(int)answer.StatusCode;
        }
    }

    /// <summary>
    /// The XML form of the bodies, shared with the SSM stand-in.
    /// </summary>
    public static class StubXml
    {
        public static string Write(object body)
        {
            using (StringWriter writer = new StringWriter())
            {
                new XmlSerializer(body.GetType()).Serialize(writer, body);
                return writer.ToString();
            }
        }

        public static T Read<T>(string xml)
        {
            using (StringReader reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
