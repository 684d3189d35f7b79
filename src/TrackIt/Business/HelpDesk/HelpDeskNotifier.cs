/*
 * Builds unsent messages about a work order for a technician to send by hand: an e-mail or text
 * message to the assigned technician, or an e-mail to the requestor. Each public method finds the
 * recipient's address, then calls Build. Build opens a HelpDesk on the session's credentials,
 * takes the manual template for the recipient type and fills its %FIELD% names from the work order
 * with an empty note text. An address that cannot be found leaves the To list empty instead of
 * failing.
 */
using System.Linq;
using TrackIt.Business.Administration;
using TrackIt.Core.BOM.ChangeManagement;
using TrackIt.Core.BOM.HelpDesk;
using TrackIt.Core.BOM.Notification;
using TrackIt.Core.DataAccess;

namespace TrackIt.Business.HelpDesk
{
    /// <summary>
    /// Builds the messages a technician sends by hand about a work order, from the message
    /// templates: to the assigned technician by e-mail or text message, or to the requestor.
    /// </summary>
    public static class HelpDeskNotifier
    {
        public static Message BuildAssignedTechnicianManualEmailMessage(DBSession session, WorkOrder workOrder, RequestForChange requestForChange)
        {
            string address = null;
            var technician = FindAssignedTechnician(session, workOrder);
            if (technician != null)
            {
                technician.TryGetEmailAddress(out address);
            }
            return Build(session, workOrder, RecipientType.Responder, false, address);
        }

        public static Message BuildAssignedTechnicianManualTextMessage(DBSession session, WorkOrder workOrder, RequestForChange requestForChange)
        {
            string address = null;
            // The limit is 160 characters unless the technician's text message settings, passed by
            // reference, replace it; a 200-character body is then cut to its first 160, and the
            // subject is left whole.
            int maxLength = 160;
            var technician = FindAssignedTechnician(session, workOrder);
            if (technician != null)
            {
                technician.TryGetTextMessageAddress(ref address, ref maxLength);
            }
            var message = Build(session, workOrder, RecipientType.Responder, true, address);
            if (message.Body != null && message.Body.Length > maxLength)
            {
                message.Body = message.Body.Substring(0, maxLength);
            }
            return message;
        }

        public static Message BuildRequestorManualEmailMessage(DBSession session, WorkOrder workOrder, RequestForChange requestForChange)
        {
            string address;
            workOrder.Requestor.TryGetEmailAddress(out address);
            var message = Build(session, workOrder, RecipientType.Requestor, false, address);
            // Cc and Bcc come from the work order's notification fields, split on ; or , by
            // AddAddresses.
            HelpDesk.AddAddresses(message.CcAddresses, workOrder.NotificationCcAddress);
            HelpDesk.AddAddresses(message.BccAddresses, workOrder.NotificationBccAddress);
            return message;
        }

        private static Core.BOM.Administration.Technician FindAssignedTechnician(DBSession session, WorkOrder workOrder)
        {
            // The assigned technician is held only as a name, so the full record is looked up by
            // name without regard to case; the first match wins, and no match gives null.
            return workOrder.AssignedTechnician == null ? null
                : session.Query<Core.BOM.Administration.Technician>().FirstOrDefault(t => string.Equals(t.Name, workOrder.AssignedTechnician.Name, System.StringComparison.OrdinalIgnoreCase));
        }

        private static Message Build(DBSession session, WorkOrder workOrder, RecipientType recipientType, bool isTextMessage, string address)
        {
            using (var helpDesk = HelpDeskFactory.GetInstance(session.Credentials))
            {
                // Takes the first template for the recipient type whose text message flag matches,
                // else any template of that type, and throws HelpDeskException when there is none.
                var template = helpDesk.GetManualNotificationTemplate(session, recipientType, isTextMessage);
                var message = new Message
                {
                    Subject = HelpDesk.FillTemplate(template.Subject, workOrder, string.Empty),
                    Body = HelpDesk.FillTemplate(template.Body, workOrder, string.Empty),
                };
                HelpDesk.AddAddresses(message.ToAddresses, address);
                return message;
            }
        }
    }
}
