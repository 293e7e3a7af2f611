using System;

namespace TwinCAT.Scope2.ScopeClient
{
    /// <summary>
    /// An error of the scope client. The message is the text the resources hold for the error code,
    /// followed by the tag, the object the error concerns.
    /// </summary>
    public class ScopeClientException : Exception
    {
        private ScopeClientErrorCode errorCode;
        private object tag;

        public ScopeClientException(ScopeClientErrorCode errorCode, object tag)
            : this(errorCode, tag, null)
        {
        }

        public ScopeClientException(ScopeClientErrorCode errorCode, object tag, Exception innerException)
            : base(GetMessage(errorCode, tag), innerException)
        {
            this.errorCode = errorCode;
            this.tag = tag;
        }

        public ScopeClientErrorCode ErrorCode
        {
            get { return errorCode; }
        }

        public object Tag
        {
            get { return tag; }
        }

        private static string GetMessage(ScopeClientErrorCode errorCode, object tag)
        {
            string text = Properties.Resources.ResourceManager.GetString("Exception_ErrorCode_" + errorCode, Properties.Resources.Culture)
                ?? Properties.Resources.Exception_ErrorCode_UnknownError;
            return (tag == null || tag.ToString().Length == 0) ? text : text + " (" + tag + ")";
        }
    }
}
