using System;
using System.Web.Mvc;
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Application.Web.Framework.Common
{
    /// <summary>
    /// The failure of an action, answered to the client as
    /// {success: false, errorCode, errorMessage}: the action's message, then the cause's.
    /// </summary>
    public class JsonActionException : Exception
    {
        /// <summary>
        /// A failure the action found itself, with no exception behind it.
        /// </summary>
        public JsonActionException(ErrorCode errorCode, params object[] args)
            : this(null, errorCode, args)
        {
        }

        public JsonActionException(Exception innerException, ErrorCode errorCode, params object[] args)
            : base(BuildMessage(innerException, errorCode, args), innerException)
        {
            ErrorCode = errorCode;
        }

        public ErrorCode ErrorCode { get; private set; }

        public JsonResult ToJsonResult()
        {
            return new JsonResult
            {
                Data = new { success = false, errorCode = ErrorCode.Code, errorMessage = Message },
                JsonRequestBehavior = JsonRequestBehavior.AllowGet,
            };
        }

        private static string BuildMessage(Exception innerException, ErrorCode errorCode, object[] args)
        {
            var message = errorCode.FormatMessage(args);
            var cause = innerException is JsonActionException ? null : innerException;
            return cause == null ? message : message + " " + cause.Message;
        }
    }
}
