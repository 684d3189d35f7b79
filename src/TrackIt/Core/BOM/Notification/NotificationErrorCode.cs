/*
 * Defines the two error codes Email raises, each with its code string and default message; the
 * private constructor means only these static instances exist.
 */
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Core.BOM.Notification
{
    /// <summary>
    /// Error codes of sending mail.
    /// </summary>
    public sealed class NotificationErrorCode : ErrorCode
    {
        [DefaultErrorMessage("The message has no recipient.")]
        public static readonly NotificationErrorCode NoRecipient = new NotificationErrorCode("Notification.001");

        /// <summary>
        /// The placeholder takes the rejected address that Email passes along with this code.
        /// </summary>
        [DefaultErrorMessage("The address {0} is not a valid e-mail address.")]
        public static readonly NotificationErrorCode InvalidAddress = new NotificationErrorCode("Notification.002");

        private NotificationErrorCode(string code) : base(code) { }
    }
}
