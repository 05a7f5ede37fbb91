/*
 * Talks to an SSM web service through WebServiceStub, and to a license endpoint over plain HTTP.
 * The constructor only creates the stub. The first request that needs SSM calls CheckSSMLogin,
 * which registers the component to get a UID and PID, then opens a session, and stores the three
 * values. A failed request clears them with SSMReset, so the next request registers and logs in
 * again. LicenseRequest bypasses the stub and sends a GET signed with an HMAC-SHA256 Authorization
 * header.
 */
using System;
using System.Linq;
using HAUtility.DataDefinition;
using log4net;
using System.Threading;
using HAUtility.Encryption;
using System.Net;
using System.Net.NetworkInformation;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace HAUtility.WebServiceClient
{
	public class WebServiceClientRequest
	{
		#region[LOGGER]
		private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		#endregion

		#region    [variable]

		/// <summary>
		/// Session state: while any of SSM_UID, SSM_PID and SSM_SessionID is empty, CheckSSMLogin
		/// registers and logs in again before a request.
		/// </summary>
		private string SSM_UID = string.Empty;
		private string SSM_PID = string.Empty;
		private string SSM_SessionID = string.Empty;
		private string HA_IP = string.Empty;
		private string SSM_IP = string.Empty;

		private int HA_Port;
		private int SSM_Port;
		/// <summary>
		/// Milliseconds; used only as the HttpWebRequest timeout in LicenseRequest.
		/// </summary>
		private int LOGIN_LOGOUT_TIMEOUT = 3000;

		/// <summary>
		/// Not assigned in this class, so it stays 0 unless a caller sets it; it becomes the user
		/// part of the Authorization header.
		/// </summary>
		public long LoginUID;

		#endregion

		/// <summary>
		/// SSM ID Reset
		/// </summary>
		private void SSMReset() {
			SSM_UID = string.Empty;
			SSM_PID = string.Empty;
			SSM_SessionID = string.Empty; //아이디 발급 실패시 리셋
		}

		/// <summary>
		/// SSM Send Register및 Login...
		/// </summary>
		/// <returns></returns>
		private bool ReqSSMStart() {
			// Login runs only after registration succeeded, since registration fills SSM_UID and
			// SSM_PID and sets the stub's LOGIN_ID. If either step fails, all three values are
			// cleared.
			bool isSuccess = false;

			if(ReqSSMRegister( )) {
				if(ReqSSMLogin( )) {
					isSuccess = true;
				}
			}

			if(!isSuccess) {
				SSMReset( );
			}

			return isSuccess;
		}

		/// <summary>
		/// Returns true at once when all three values are set, without asking the server whether
		/// the session is still valid. A stale session shows up only as a failed request, which
		/// then clears them.
		/// </summary>
		private bool CheckSSMLogin() {
			if(String.IsNullOrEmpty(SSM_UID)
			    || String.IsNullOrEmpty(SSM_PID)
			    || String.IsNullOrEmpty(SSM_SessionID)) {
				if(!ReqSSMStart()) {
					SSMReset();
					log.Error("[WebServiceClientRequest] CheckSSMLogin : SSM is not Started");
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// SSMRegister 인증 획득
		/// </summary>
		/// <returns></returns>
		private bool ReqSSMRegister() {
			// SSMInit left no stub: no SSM address or port was given.
			if(m_WebServiceStub == null) {
				return false;
			}

			WebServiceStubDll.RegisterResStubModel rtnVal = new WebServiceStubDll.RegisterResStubModel();

			WebServiceStubDll.ComponentStubModel compStubModel = new WebServiceStubDll.ComponentStubModel();
			compStubModel.oid = DefaultServerConfig.OID_SSM_EVENT;
			string strReq = "";
			string strRes = "";
			// rtnVal, strReq and strRes are filled by the stub through ref; strReq and strRes are
			// only logged.
			WebServiceStubDll.HTTP_STATUS_CODE httpStatusCode = m_WebServiceStub.POST_COMPONENT_STATUS(compStubModel, ref rtnVal, ref strReq, ref strRes);

			log.Error(string.Format("[WebServiceClientRequest] SSMRegister Code: {0}", httpStatusCode));
			log.Error(string.Format("[WebServiceClientRequest] REQ : {0}", strReq));
			log.Error(string.Format("[WebServiceClientRequest] RES: {0}", strRes));

			if(rtnVal == null || httpStatusCode != WebServiceStubDll.HTTP_STATUS_CODE.HTTP_OK) {
				SSMReset( );
				string err = string.Format("ErrCode({0})", httpStatusCode);

				log.Error(string.Format("[WebServiceClientRequest] SSMRegister Err : {0}", err));

				return false;
			}

			m_WebServiceStub.LOGIN_ID = rtnVal.UID;
			SSM_UID = rtnVal.UID;
			SSM_PID = rtnVal.PID;

			log.Error(string.Format("[WebServiceClientRequest] SSMRegister : OK - SSM_UID={0}", SSM_UID));

			return true;
		}

		/// <summary>
		/// SSM  현재 사용자 로그인 - OK 완료
		/// 이 서버는 SSM에 정상 로그인 접속되었다
		/// </summary>
		/// <returns></returns>
		private bool ReqSSMLogin() {
			// Does not check m_WebServiceStub for null: it is called only from ReqSSMStart after
			// ReqSSMRegister succeeded, which requires the stub.
			WebServiceStubDll.LoginResponseStubModel loginResponseStubModel = new WebServiceStubDll.LoginResponseStubModel( );
			string strReq = "";
			string strRes = "";
			WebServiceStubDll.HTTP_STATUS_CODE httpStatusCode = m_WebServiceStub.POST_SESSION(ref loginResponseStubModel, ref strReq, ref strRes);

			if(httpStatusCode != WebServiceStubDll.HTTP_STATUS_CODE.HTTP_OK) {
				log.Error(string.Format("[WebServiceClientRequest] ReqSSMLogin : Exception - {0}", httpStatusCode));
				log.Error(string.Format("[WebServiceClientRequest] ReqSSMLogin : REQ - {0}", strReq));
				log.Error(string.Format("[WebServiceClientRequest] ReqSSMLogin : RES - {0}", strRes));

				return false;
			}

			log.Error("[WebServiceClientRequest] ReqSSMLogin : OK - Session established");
			SSM_SessionID = loginResponseStubModel.SessionId;

			return true;
		}
        /// <summary>
        /// Null when SSMInit rejected its arguments or the stub constructor threw.
        /// </summary>
        public WebServiceStubDll.WebServiceStub m_WebServiceStub;
        public WebServiceClientRequest(
               string HAIP,
               int HAPort,
               string SSMIP,
               int SSMPort) {
           // The bool from SSMInit is dropped, so construction succeeds even with no stub.
           this.SSMInit(HAIP, HAPort, SSMIP, SSMPort);
       }

		public bool ReqSSMEvent(
			string eventType,
			string eventName,
			string eventMessage)
		{
			// Returns true only when POST_EVENT answers HTTP_OK; a thrown exception or any other
			// status clears the session state and returns false.
			if (!this.CheckSSMLogin())
			{
				return false;
			}
			WebServiceStubDll.EventMessageStubModel eventMessageModel = new WebServiceStubDll.EventMessageStubModel();
			eventMessageModel.Operation = 161L;
			// eventType must be a decimal integer string. Null gives 0, and other text makes
			// Convert.ToInt32 throw here, outside the try, so the exception reaches the caller.
			eventMessageModel.Type = Convert.ToInt32(eventType);
			eventMessageModel.Classification = eventName;
			WebServiceStubDll.EvtMsgParam item = new WebServiceStubDll.EvtMsgParam
			{
				Key = "message",
				Value = eventMessage
			};
			eventMessageModel.Parameter.Add(item);
			eventMessageModel.Status = 2L;
			eventMessageModel.SourceType = 7000L;
			// Source ids come from the last successful registration, which CheckSSMLogin has just
			// ensured are non-empty.
			eventMessageModel.SourceID = this.SSM_UID;
			eventMessageModel.SourceParentID = this.SSM_PID;
			DateTime now = DateTime.UtcNow;
			DateTime epochTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			// Seconds since the Unix epoch, both sides in UTC.
			eventMessageModel.OccurrenceTime = Convert.ToInt64((now - epochTime).TotalSeconds);
			WebServiceStubDll.HTTP_STATUS_CODE httpStatusCode;
			try
			{
				httpStatusCode = this.m_WebServiceStub.POST_EVENT(eventMessageModel);
			}
			catch (Exception exception)
			{
				this.SSMReset();
				string err = string.Format("{0} - {1} - {2} - {3}", new object[]{
					exception.Message, 
					eventType, 
					eventName, 
					eventMessage
				});
				this.log.Error(string.Format("[WebServiceClientRequest] ReqSSMEvent : Exception - {0}", err));
				return false;
			}
			if (httpStatusCode != WebServiceStubDll.HTTP_STATUS_CODE.HTTP_OK)
			{
				this.SSMReset();
				this.log.Error(string.Format("[WebServiceClientRequest] SSMLogin Err : {0}", httpStatusCode.ToString()));
				return false;
			}
			return true;
		}

		/// <summary>
		/// serverGuid is written by the stub through ref. Returns true only with HTTP_OK, and any
		/// other status clears the session state.
		/// </summary>
		public bool ReqSSMGetServerGuid(ref string serverGuid)
		{
			if (!this.CheckSSMLogin())
			{
				this.log.Error(string.Format("[WebServiceClientRequest] ReqSSMGetServerGuid Err : CheckSSMLogin is false"));
				return false;
			}
			WebServiceStubDll.HTTP_STATUS_CODE httpStatusCode = this.m_WebServiceStub.GET_SERVER_GUID(ref serverGuid);
			if (httpStatusCode != WebServiceStubDll.HTTP_STATUS_CODE.HTTP_OK)
			{
				this.SSMReset();
				this.log.Error(string.Format("[WebServiceClientRequest] ReqSSMGetServerGuid Err : {0}", httpStatusCode.ToString()));
				return false;
			}
			this.log.Error(string.Format("[WebServiceClientRequest] ReqSSMGetServerGuid is OK"));
			return true;
		}

		public bool ReqSSMSetServerGuid(string serverGuid)
		{
			// A null or empty GUID fails before any login attempt or request.
			if (string.IsNullOrEmpty(serverGuid))
			{
				return false;
			}
			if (!this.CheckSSMLogin())
			{
				this.log.Error(string.Format("[WebServiceClientRequest] ReqSSMSetServerGuid Err : CheckSSMLogin is false"));
				return false;
			}
			WebServiceStubDll.HTTP_STATUS_CODE httpStatusCode = this.m_WebServiceStub.PUT_SERVER_GUID(serverGuid);
			// Blocks the calling thread for 4 seconds after the PUT, whether or not it succeeded,
			// before the status is checked.
			Thread.Sleep(4000);
			if (httpStatusCode != WebServiceStubDll.HTTP_STATUS_CODE.HTTP_OK)
			{
				this.SSMReset();
				this.log.Error(string.Format("[WebServiceClientRequest] ReqSSMSetServerGuid Err : {0}", httpStatusCode.ToString()));
				return false;
			}
			this.log.Error(string.Format("[WebServiceClientRequest] ReqSSMSetServerGuid is OK"));
			return true;
		}

		public bool ReqSSMServerRestart()
		{
			if (!this.CheckSSMLogin())
			{
				this.log.Error(string.Format("[WebServiceClientRequest] ReqSSMServerRestart Err : CheckSSMLogin is false"));
				return false;
			}
			// The returned status is not checked: after a successful login this always waits 4
			// seconds, clears the session state and returns true, so the next request registers
			// again.
			this.m_WebServiceStub.PUT_SERVER_RESTART();
			Thread.Sleep(4000);
			this.SSMReset();
			this.log.Error(string.Format("[WebServiceClientRequest] ReqSSMServerRestart is OK"));
			return true;
		}

		public void ReqSSMClose()
		{
		}

		/// <summary>
		/// Returns false and leaves m_WebServiceStub null when SSMIP is empty or the port is 0; the
		/// constructor ignores that result, and later requests return false at registration.
		/// </summary>
		private bool SSMInit(
			string HAIP,
               int HAPort,
			string SSMIP,
			int SSMPort)
		{
			if (string.IsNullOrEmpty(SSMIP) || SSMPort == 0)
			{
				return false;
			}
			try
			{
				// Fields are stored only after the stub constructor returns, so a throw leaves
				// them and m_WebServiceStub unchanged.
				this.m_WebServiceStub = new WebServiceStubDll.WebServiceStub(SSMIP, SSMPort.ToString(), null, DefaultServerConfig.OID_SSM_EVENT, false);
				this.HA_IP = HAIP;
				this.HA_Port = HAPort;
				this.SSM_IP = SSMIP;
				this.SSM_Port = SSMPort;
			}
			catch (Exception exception)
			{
				this.log.Error(string.Format("[WebServiceClientRequest] SSMInit : Exception - {0}", exception.Message));
				return false;
			}
			return true;
		}

		/// <summary>
		/// Returns the response body on HTTP 200 and null otherwise. GetResponse throws
		/// WebException for error statuses and on the 3000 ms timeout, and those land in the catch
		/// and also give null.
		/// </summary>
		public string LicenseRequest(string SMAddress, int SMPort)
		{
			byte[] requestBody = XMLSerializeManager.SerializeObject<HA>(new HA
			{
				Type = 772L,
				ParentUID = 2L,
				Name = "HAServer",
				OID = DefaultServerConfig.OID_SSM_EVENT,
				Address = "127.0.0.1",
				Port = 0L
			});
			System.Net.HttpWebRequest httpWebRequest = null;
			System.Net.HttpWebResponse httpWebResponse = null;
			StreamReader streamReader = null;
			string url = string.Concat(new object[]
			{
				"http://",
				SMAddress,
				":",
				SMPort,
				"/V1/report/license/status?type="
			});
			try
			{
				Encoding.UTF8.GetString(requestBody, 0, requestBody.Length);
				httpWebRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
				httpWebRequest.Credentials = System.Net.CredentialCache.DefaultCredentials;
				httpWebRequest.Method = "GET";
				httpWebRequest.CookieContainer = new System.Net.CookieContainer();
				httpWebRequest.KeepAlive = false;
				httpWebRequest.Timeout = this.LOGIN_LOGOUT_TIMEOUT;
				// Headers must be added before GetResponse sends the request; the signature covers
				// this url's path.
				this.AddAuthorizationHeader(httpWebRequest, url);
				httpWebResponse = (System.Net.HttpWebResponse)httpWebRequest.GetResponse();
				if (httpWebResponse.StatusCode == System.Net.HttpStatusCode.OK)
				{
					Stream responseStream = httpWebResponse.GetResponseStream();
					streamReader = new StreamReader(responseStream);
					string responseText = streamReader.ReadToEnd();
					return responseText;
				}
				return null;
			}
			catch (Exception ex)
			{
				this.log.Error(string.Format("[WebServiceClientRequest] LicenseRequest : EXCEPTION - {0}", ex.Message));
				return null;
			}
			finally
			{
				if (streamReader != null)
				{
					streamReader.Dispose();
					streamReader = null;
				}
				if (httpWebResponse != null)
				{
					httpWebResponse.Close();
					httpWebResponse = null;
				}
			}
		}

		/// <summary>
		/// Returns whole seconds since the Unix epoch, truncated: a Utc value 90.7 seconds after
		/// the epoch gives 90. For a non-Utc value, the current zone's offset at dt is subtracted,
		/// so a UTC+2 reading of 2 hours past the epoch gives 0.
		/// </summary>
		public long ConvertDateTimeToTimeT(DateTime dt)
		{
			TimeSpan timeSpan = dt.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, 0));
			if (dt.Kind == DateTimeKind.Utc)
			{
				return (int)(timeSpan.Ticks / 10000000L);
			}
			TimeSpan utcOffset = TimeZone.CurrentTimeZone.GetUtcOffset(dt);
			return (int)((timeSpan.Ticks - utcOffset.Ticks) / 10000000L);
		}

		public void AddAuthorizationHeader(System.Net.HttpWebRequest request, string strURL)
		{
			DateTime dt = DateTime.Now;
			// ToUniversalTime makes the Kind Utc, so ConvertDateTimeToTimeT takes its first branch
			// and the header carries UTC epoch seconds.
			string time = string.Format("{0}", this.ConvertDateTimeToTimeT(dt.ToUniversalTime()));
			string userID = string.Format("{0}", this.LoginUID);
			string url = strURL.Substring(strURL.IndexOf('/', 8), strURL.Length - strURL.IndexOf('/', 8));
			string value = this.GenerateHttpAuthorization("TALLEVIK", userID, url, time, DefaultServerConfig.OID_SSM_EVENT);
			request.Headers.Add("x-ssm-date", time);
			request.Headers.Add("Authorization", value);
			request.Headers.Add("ComponentType", "HA");
		}

		/// <summary>
		/// Computes HMAC-SHA256 over url:time with key as the secret and writes the 32-byte hash as
		/// 64 lowercase hex digits. It then returns tsm, a space, and the Base64 of userID:hex.
		/// </summary>
		public string GenerateHttpAuthorization(string tsm, string userID, string url, string time, string key)
		{
			byte[] data = Encoding.Default.GetBytes(url + ":" + time);
			byte[] keyBytes = Encoding.Default.GetBytes(key);
			string result = "";
			using (HMACSHA256 hmac = new HMACSHA256(keyBytes))
			{
				hmac.ComputeHash(data);
				StringBuilder stringBuilder = new StringBuilder(hmac.Hash.Length * 2);
				byte[] hash = hmac.Hash;
				for (int i = 0; i < hash.Length; i++)
				{
					byte b = hash[i];
					stringBuilder.AppendFormat("{0:x2}", b);
				}
				hmac.Dispose();
				result = tsm + " " + Convert.ToBase64String(Encoding.UTF8.GetBytes(userID + ":" + stringBuilder.ToString()));
			}
			return result;
		}

		/// <summary>
		/// Returns the address of the first interface, in enumeration order, that is Ethernet and
		/// Up; wireless and other types are skipped, and null means none qualified.
		/// </summary>
		public PhysicalAddress GetMacAddress()
		{
			NetworkInterface[] allNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
			for (int i = 0; i < allNetworkInterfaces.Length; i++)
			{
				NetworkInterface networkInterface = allNetworkInterfaces[i];
				if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet && networkInterface.OperationalStatus == OperationalStatus.Up)
				{
					return networkInterface.GetPhysicalAddress();
				}
			}
			return null;
		}
	}
}
