/*
 * Builds the editing model for a knowledge-base solution from a Solution and the caller's
 * credentials. The constructor copies the solution's text fields and resolves its topic into an
 * id, a node path and a display name through SolutionTreeHelper. It also decides whether the
 * current user may edit the solution. Unsaved solutions get a temporary InstanceId, and every
 * instance gets a new Guid.
 */
using System;
using TrackIt.Application.Web.TrackItWeb.Models.Common;
using TrackIt.Business.HelpDesk;
using TrackIt.Core.BOM;
using TrackIt.Core.BOM.HelpDesk;
using TrackIt.Core.Credential;

namespace TrackIt.Application.Web.TrackItWeb.Models.Solutions
{
    public class SolutionDTO : BaseDTO
    {
        public Int32 Id
        {
            get;
            set;
        }

        public Int32 InstanceId
        {
            get;
            set;
        }

        public String Summary
        {
            get;
            set;
        }

        public String Description
        {
            get;
            set;
        }

        public Boolean IsPrivate
        {
            get;
            set;
        }

        public Int32 TopicId
        {
            get;
            set;
        }

        public String TopicDisplayName
        {
            get;
            set;
        }

        public String TopicNodePath
        {
            get;
            set;
        }

        public Boolean WasLocked
        {
            get;
            set;
        }

        public String LockedBy
        {
            get;
            set;
        }

        public Boolean IsReadOnly
        {
            get;
            set;
        }

        public Guid Guid
        {
            get;
            set;
        }

        public Int32 AttachmentCount
        {
            get;
            set;
        }

        public SolutionDTO(Solution solution, SecurityCredentials credentials)
        {
            this.Id = solution.Id;
            // A saved solution's InstanceId equals its Id; for Id 0 the value comes from
            // TemporaryIdGenerator.NextId.
            this.InstanceId = (solution.Id == 0) ? TemporaryIdGenerator.NextId : this.Id;
            this.Summary = solution.Summary;
            this.Description = solution.Description;
            this.IsPrivate = solution.IsPrivate;

            if (solution.KnowledgeBaseType != null)
            {
                // TopicId keeps the topic's Id with its sign, while the node path built next holds
                // negated ids, e.g. topic 3 gives TopicId 3 and a path ending in /-3.
                this.TopicId = solution.KnowledgeBaseType.Id;
                this.TopicNodePath = SolutionTreeHelper.BuildNodePath(solution.KnowledgeBaseType);
                this.TopicDisplayName = SolutionTreeHelper.BuildDisplayName(solution.KnowledgeBaseType);
            }
            else
            {
                this.TopicId = 0;
                // With no topic the solution sits at the root: TopicId 0 and path "/0", because
                // RootNodeId is 0 and the char '/' concatenates with the string.
                this.TopicNodePath = '/' + SolutionTreeHelper.RootNodeId.ToString();
                this.TopicDisplayName = string.Empty;
            }

            this.WasLocked = solution.WasLocked;
            this.LockedBy = solution.LockedBy;

            // Editable when unsaved, or when a lock flag is set and the user is authorized for
            // ModifyWorkOrder, which is the operation checked here for solutions.
            var isEditable = (solution.Id == 0 || (solution.WasLocked || solution.WasAlreadyLockedBySelf) &&
                IsAuthorizedForExecution(credentials, HelpDeskSecurableOperations.ModifyWorkOrder));

            this.IsReadOnly = !isEditable;
            this.Guid = Guid.NewGuid();
            this.AttachmentCount = solution.Attachments.Count;
        }
    }
}
