/*
 * Carries one error: an ERROR_CODE, the fully qualified name of the method that created it, and an
 * optional payload whose kind is given by ErrorMessageType. The code-bearing constructors record
 * the creator through a stack walk. GetErrorMessage joins the method, the translated code text and
 * the payload into one log line. Clone copies every field and passes a REDIS_MESSAGE payload
 * through that type's own Clone.
 */
using HAUtility.LangLib;
using System;
using System.Diagnostics;
using System.Reflection;

namespace HAUtility.DataDefinition
{
    [Serializable]
    public class ErrorInfo : ICloneable
    {
        /// <summary>
        /// Set by the two code-bearing constructors and by Clone; the parameterless constructor
        /// leaves it null, so GetErrorMethod then returns null.
        /// </summary>
        private string _errorMethod { get; set; }
        public string GetErrorMethod { get { return _errorMethod; } }
        public ERROR_CODE errorType { get; set; }

        public ErrorMessageType errorMessageType { get; set; }
        public object errorMessage { get; set; }

        public string GetErrorMessage()
        {
            // The numeric value of errorType is used as the text ID for LangManager. Example with
            // a string payload: ERR_METHOD[Ns.Type.Start] ERR[translated text]ERR_MSG[timeout].
            string msg = "ERR_METHOD[" + _errorMethod + "] ERR[" + LangManager.TransLanguage((int)errorType) + "]";
            // Payload types other than STRING and REDIS_MESSAGE, such as NULL, add nothing after
            // ERR[...].
            switch (errorMessageType)
            {
                case ErrorMessageType.STRING:
                    {
                        msg += "ERR_MSG[" + errorMessage.ToString() + "]";
                        break;
                    }
                case ErrorMessageType.REDIS_MESSAGE:
                    {
                        // Only the message's MessageType is printed, not the rest of the payload.
                        msg += "ERR_MSG[" + ((REDIS_MESSAGE)errorMessage).MessageType.ToString() + "]";
                        break;
                    }
            }
            return msg;
        }

        public ErrorInfo()
        {
            this._errorMethod = null;
            errorType = ERROR_CODE.ERROR_0000;
            errorMessageType = ErrorMessageType.NULL;
            errorMessage = null;
        }

        public ErrorInfo(ERROR_CODE errorType, ErrorMessageType errorMessageType, object errorMessage)
        {
            _errorMethod = GetCaller();
            this.errorType = errorType;
            this.errorMessageType = errorMessageType;
            // With a NULL payload type the given payload is dropped, so the type and the stored
            // payload agree.
            if (errorMessageType == ErrorMessageType.NULL)
            {
                this.errorMessage = null;
                return;
            }
            this.errorMessage = errorMessage;
        }

        public ErrorInfo(ERROR_CODE errorType)
        {
            _errorMethod = GetCaller();
            this.errorType = errorType;
            errorMessageType = ErrorMessageType.NULL;
            errorMessage = null;
        }

        public object Clone()
        {
            ErrorInfo temp = new ErrorInfo();
            temp._errorMethod = this._errorMethod;
            temp.errorType = errorType;
            temp.errorMessageType = errorMessageType;
            // NULL payloads need no case here, because the parameterless constructor has already
            // set errorMessage to null.
            switch (errorMessageType)
            {
                case ErrorMessageType.REDIS_MESSAGE:
                    {
                        temp.errorMessage = (this.errorMessage as REDIS_MESSAGE).Clone();
                        break;
                    }
                case ErrorMessageType.STRING:
                    {
                        // A string payload is copied as its ToString text.
                        temp.errorMessage = this.errorMessage.ToString();
                        break;
                    }
            }
            return temp;
        }

        private static string GetCaller()
        {
            StackTrace ss = new StackTrace();  // 내부 엑세스
            // Frame 0 is GetCaller and frame 1 is the ErrorInfo constructor, so frame 2 is the
            // method that built the ErrorInfo, giving a result such as Namespace.Type.Method;
            // calling GetCaller one level deeper would name the wrong method.
            StackFrame sf = ss.GetFrame(2);
            MethodBase mb = sf.GetMethod();
            return mb.ReflectedType.FullName + "." + mb.Name;
        }
    }
}
