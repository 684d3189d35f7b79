/*
 * Holds a snapshot of a solution's id, summary, visibility and topic. The constructor sets it
 * once, and Solution.ToSolutionInfo builds it that way.
 */
using System;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// What the knowledge base tree shows of a solution.
    /// </summary>
    [Serializable]
    public class SolutionInfo
    {
        public SolutionInfo(int id, string summary, bool isPrivate, KnowledgeBaseType knowledgeBaseType)
        {
            Id = id;
            Summary = summary;
            IsPrivate = isPrivate;
            // Stores a reference to the topic object itself, so later changes to that topic show
            // through; null means the solution sits at the root.
            KnowledgeBaseType = knowledgeBaseType;
        }

        public int Id { get; private set; }

        public string Summary { get; private set; }

        public bool IsPrivate { get; private set; }

        public KnowledgeBaseType KnowledgeBaseType { get; private set; }
    }
}
