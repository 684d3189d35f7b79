/*
 * Models a knowledge-base topic for editing and supplies SolutionTreeHelper, which turns a topic's
 * parent chain into a path string of ids and a readable breadcrumb. Tree ids are negated topic ids
 * under a root id of 0, and both the path and the breadcrumb are built by walking Parent links to
 * the top. The credentials constructor of TopicDTO chains to the name-and-parent constructor for
 * the parent details, then adds its own id, lock state and editability.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TrackIt.Application.Web.TrackItWeb.Models.Common;
using TrackIt.Core.BOM;
using TrackIt.Core.BOM.HelpDesk;
using TrackIt.Core.Credential;
using TrackIt.Business.HelpDesk;

namespace TrackIt.Application.Web.TrackItWeb.Models.Solutions
{
    public class TopicDTO : BaseDTO
    {
        public Int32 Id
        {
            get;
            set;
        }

        public String Name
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

        public Int32 ParentId
        {
            get;
            set;
        }

        public String ParentDisplayName
        {
            get;
            set;
        }

        public String ParentNodePath
        {
            get;
            set;
        }

        /// <summary>
        /// The chained constructor runs first and fills Name and the Parent properties. Id is
        /// stored negated, e.g. topic 7 becomes -7, matching the ids in node paths.
        /// </summary>
        public TopicDTO(KnowledgeBaseType topic, SecurityCredentials credentials) : this(topic.Name, topic.Parent)
        {
            this.Id = -topic.Id;
            this.WasLocked = topic.WasLocked;
            this.LockedBy = topic.LockedBy;

            // Editable when unsaved, or when a lock flag is set and the user holds
            // ModifyWorkOrder; && binds before ||.
            var isEditable = (topic.Id == 0 || (topic.WasLocked ||
                topic.WasAlreadyLockedBySelf) && IsAuthorizedForExecution(credentials, HelpDeskSecurableOperations.ModifyWorkOrder));

            this.IsReadOnly = !isEditable;
        }

        public TopicDTO(String name, KnowledgeBaseType parent)
        {
            this.Name = name;

            // A topic with no parent hangs from the root: ParentId 0 and ParentNodePath "/0".
            if (parent != null)
            {
                this.ParentId = -parent.Id;
                this.ParentNodePath = SolutionTreeHelper.BuildNodePath(parent);
                this.ParentDisplayName = SolutionTreeHelper.BuildDisplayName(parent);
            }
            else
            {
                this.ParentId = SolutionTreeHelper.RootNodeId;
                this.ParentNodePath = '/' + SolutionTreeHelper.RootNodeId.ToString();
                this.ParentDisplayName = string.Empty;
            }
        }
    }

    static class SolutionTreeHelper
    {
        internal const String NodePathSeparator = "/";
        public const Int32 RootNodeId = 0;

        /// <summary>
        /// Walks up from the topic, prepending each parent's negated id, then prepends the root.
        /// E.g. topic 7 under topic 3, which has no parent: [-7] becomes [-3, -7], then [0, -3,
        /// -7], giving "/0/-3/-7". The parent chain must end in null, or the loop never finishes.
        /// </summary>
        internal static String BuildNodePath(KnowledgeBaseType topic)
        {
            var ids = new IdCollection(new[] { -topic.Id });

            while (topic.Parent != null)
            {
                ids.Insert(0, -topic.Parent.Id);
                topic = topic.Parent;
            }

            ids.Insert(0, RootNodeId);

            // Invariant culture keeps the minus sign and digits the same whatever the thread's
            // culture is.
            return NodePathSeparator + String.Join(NodePathSeparator, ids.ConvertAll(id =>
                id.ToString(CultureInfo.InvariantCulture)).ToArray());
        }

        /// <summary>
        /// Same walk as the topic overload, starting from the solution's topic, which must not be
        /// null. The path ends with an s- segment carrying the solution id, e.g. solution 12 in
        /// topic 7 under topic 3 gives "/0/-3/-7/s-12".
        /// </summary>
        internal static String BuildNodePath(Solution solution)
        {
            var topic = solution.KnowledgeBaseType;
            var ids = new IdCollection(new[] { -topic.Id });

            while (topic.Parent != null)
            {
                ids.Insert(0, -topic.Parent.Id);
                topic = topic.Parent;
            }

            ids.Insert(0, RootNodeId);

            return String.Format("{0}{1}{0}s-{2}", NodePathSeparator, String.Join(NodePathSeparator, ids.ConvertAll(id =>
                id.ToString(CultureInfo.InvariantCulture)).ToArray()), solution.Id);
        }

        /// <summary>
        /// Collects names from the top of the chain down and joins them with " &gt; ", e.g.
        /// "Hardware &gt; Printers" for Printers under Hardware. Unlike the paths, it adds no root
        /// entry.
        /// </summary>
        internal static String BuildDisplayName(KnowledgeBaseType topic)
        {
            var nameCollection = new List<String>();
            nameCollection.Add(topic.Name);

            while (topic.Parent != null)
            {
                nameCollection.Insert(0, topic.Parent.Name);
                topic = topic.Parent;
            }

            return String.Join(" > ", nameCollection.ToArray());
        }
    }
}
