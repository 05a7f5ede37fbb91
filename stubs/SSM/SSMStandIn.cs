// Stand-in for the server-management service (SSM), a server that commands other machines and is
// not rebuilt: an HttpListener on 127.0.0.1 that keeps in memory what WebServiceStub's calls need.
// Its licence route always refuses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using WebServiceStubDll;

namespace SSM
{
    public class SSMStandIn : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, string> components = new Dictionary<string, string>();
        private readonly HashSet<string> sessions = new HashSet<string>();
        private int lastUID = 0;

        public List<EventMessageStubModel> Events { get; } = new List<EventMessageStubModel>();
        private string serverGuid;
        public int RestartCount { get; private set; }

        public SSMStandIn(int port)
        {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            listener.BeginGetContext(OnRequest, null);
        }

        private void OnRequest(IAsyncResult ar)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(ar);
                listener.BeginGetContext(OnRequest, null);
            }
            catch (Exception)
            {
                return;
            }

            string request;
            using (StreamReader reader = new StreamReader(context.Request.InputStream))
            {
                request = reader.ReadToEnd();
            }
            string response = string.Empty;
            int status;
            try
            {
                lock (this)
                {
                    status = Handle(context.Request.HttpMethod, context.Request.Url.AbsolutePath, context.Request.Headers[WebServiceStub.SESSION_HEADER], request, out response);
                }
            }
            catch (InvalidOperationException)
            {
                status = 400;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(response);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/xml";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private int Handle(string method, string path, string session, string request, out string response)
        {
            response = string.Empty;
            if (method == "POST" && path == "/V1/component/status")
            {
                ComponentStubModel component = StubXml.Read<ComponentStubModel>(request);
                if (string.IsNullOrEmpty(component.oid))
                {
                    return 400;
                }
                RegisterResStubModel registered = new RegisterResStubModel { UID = (++lastUID).ToString(), PID = "0" };
                components[registered.UID] = component.oid;
                response = StubXml.Write(registered);
                return 200;
            }
            if (method == "POST" && path.StartsWith("/V1/session/"))
            {
                if (!components.ContainsKey(path.Substring("/V1/session/".Length)))
                {
                    return 401;
                }
                LoginResponseStubModel login = new LoginResponseStubModel { SessionId = Guid.NewGuid().ToString() };
                sessions.Add(login.SessionId);
                response = StubXml.Write(login);
                return 200;
            }
            if (path == "/V1/report/license/status")
            {
                return 403;
            }
            if (session == null || !sessions.Contains(session))
            {
                return 401;
            }

            switch (method + " " + path)
            {
                case "POST /V1/event":
                    Events.Add(StubXml.Read<EventMessageStubModel>(request));
                    return 200;
                case "GET /V1/server/guid":
                    response = StubXml.Write(serverGuid ?? string.Empty);
                    return 200;
                case "PUT /V1/server/guid":
                    serverGuid = StubXml.Read<string>(request);
                    return 200;
                case "PUT /V1/server/restart":
                    // A restarting server drops every session.
                    RestartCount++;
                    sessions.Clear();
                    return 200;
            }
            return 404;
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
