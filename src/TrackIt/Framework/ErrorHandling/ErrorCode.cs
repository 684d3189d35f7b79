using System;
using System.Linq;
using System.Reflection;

namespace TrackIt.Framework.ErrorHandling
{
    /// <summary>
    /// Base of the error code classes: each code is a static field of its class, and the
    /// field's <see cref="DefaultErrorMessageAttribute"/> gives its message.
    /// </summary>
    public abstract class ErrorCode
    {
        protected ErrorCode(string code)
        {
            Code = code;
        }

        public string Code { get; private set; }

        /// <summary>
        /// Gets the code of an error nothing more is known of.
        /// </summary>
        public static ErrorCode UnknownError
        {
            get { return GeneralErrorCode.UnknownError; }
        }

        /// <summary>
        /// Gets the message of the code's field, or the code itself when it has none.
        /// </summary>
        public string DefaultMessage
        {
            get
            {
                var codeField = GetType().GetFields(BindingFlags.Public | BindingFlags.Static)
                    .FirstOrDefault(f => ReferenceEquals(f.GetValue(null), this));
                var attribute = codeField == null ? null : (DefaultErrorMessageAttribute)Attribute.GetCustomAttribute(codeField, typeof(DefaultErrorMessageAttribute));
                return attribute != null ? attribute.Message : Code;
            }
        }

        /// <summary>
        /// Formats the message with the arguments; a message that does not take them is left as
        /// it is.
        /// </summary>
        public string FormatMessage(params object[] args)
        {
            var message = DefaultMessage;
            try
            {
                return args == null || args.Length == 0 ? message : string.Format(message, args);
            }
            catch (FormatException)
            {
                return message;
            }
        }

        public override string ToString()
        {
            return Code;
        }
    }
}
