using System;

namespace TrackIt.Framework.ErrorHandling
{
    /// <summary>
    /// Gives an error code field its message; {0}, {1}... take the arguments of the error.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class DefaultErrorMessageAttribute : Attribute
    {
        public DefaultErrorMessageAttribute(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }
}
