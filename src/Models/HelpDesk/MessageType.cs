/*
 * Byte-backed message kinds numbered 1 to 4; the default value 0 names none of them.
 */
namespace TrackIt.Application.Web.TrackItWeb.Models.HelpDesk
{
    public enum MessageType : byte
    {
        EmailTechnician = 1,
        TextTechnician = 2,
        EmailRequestor = 3,
        EmailApprover = 4
    }
}
