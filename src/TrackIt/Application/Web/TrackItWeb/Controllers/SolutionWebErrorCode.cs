/*
 * Defines the knowledge base error codes as static instances, each with a code string from
 * Web.Solution.001 to 016 and a default message in its attribute. Only this class can create them,
 * because the constructor is private.
 */
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Application.Web.TrackItWeb.Controllers
{
    /// <summary>
    /// Error codes of the knowledge base actions. Messages with {0} take the solution id, or the
    /// Guid of the pending uploads.
    /// </summary>
    public sealed class SolutionWebErrorCode : ErrorCode
    {
        /// <summary>
        /// Covers loading the knowledge base as a whole and takes no argument.
        /// </summary>
        [DefaultErrorMessage("Error loading the knowledge base.")]
        public static readonly SolutionWebErrorCode Get = new SolutionWebErrorCode("Web.Solution.001");

        /// <summary>
        /// {0} is the solution being previewed.
        /// </summary>
        [DefaultErrorMessage("Error previewing Solution {0}.")]
        public static readonly SolutionWebErrorCode GetPreview = new SolutionWebErrorCode("Web.Solution.002");

        [DefaultErrorMessage("Failed to print Solution {0}.")]
        public static readonly SolutionWebErrorCode PrintSolution = new SolutionWebErrorCode("Web.Solution.003");

        /// <summary>
        /// The topic codes, 004 to 008, cover creating, opening, saving, unlocking and deleting a
        /// topic, and none take arguments.
        /// </summary>
        [DefaultErrorMessage("Error creating new Topic.")]
        public static readonly SolutionWebErrorCode NewTopic = new SolutionWebErrorCode("Web.Solution.004");

        [DefaultErrorMessage("Failed to open Topic.")]
        public static readonly SolutionWebErrorCode OpenTopic = new SolutionWebErrorCode("Web.Solution.005");

        [DefaultErrorMessage("Error saving Topic.")]
        public static readonly SolutionWebErrorCode SaveTopic = new SolutionWebErrorCode("Web.Solution.006");

        [DefaultErrorMessage("Failed to unlock Topic.")]
        public static readonly SolutionWebErrorCode UnlockTopic = new SolutionWebErrorCode("Web.Solution.007");

        [DefaultErrorMessage("Error deleting Topic.")]
        public static readonly SolutionWebErrorCode DeleteTopic = new SolutionWebErrorCode("Web.Solution.008");

        /// <summary>
        /// The solution codes, 009 to 013, follow the same order as the topic codes.
        /// </summary>
        [DefaultErrorMessage("Error creating new Solution.")]
        public static readonly SolutionWebErrorCode NewSolution = new SolutionWebErrorCode("Web.Solution.009");

        [DefaultErrorMessage("Failed to open Solution.")]
        public static readonly SolutionWebErrorCode OpenSolution = new SolutionWebErrorCode("Web.Solution.010");

        [DefaultErrorMessage("Error saving Solution.")]
        public static readonly SolutionWebErrorCode SaveSolution = new SolutionWebErrorCode("Web.Solution.011");

        [DefaultErrorMessage("Failed to unlock Solution.")]
        public static readonly SolutionWebErrorCode UnlockSolution = new SolutionWebErrorCode("Web.Solution.012");

        [DefaultErrorMessage("Error deleting Solution.")]
        public static readonly SolutionWebErrorCode DeleteSolution = new SolutionWebErrorCode("Web.Solution.013");

        /// <summary>
        /// Covers a single solution; SetSolutionStateForTopic below covers the solutions of a
        /// topic.
        /// </summary>
        [DefaultErrorMessage("Error changing the state of the Solution.")]
        public static readonly SolutionWebErrorCode SetSingleSolutionState = new SolutionWebErrorCode("Web.Solution.014");

        [DefaultErrorMessage("Error changing the state of the Solutions of the Topic.")]
        public static readonly SolutionWebErrorCode SetSolutionStateForTopic = new SolutionWebErrorCode("Web.Solution.015");

        /// <summary>
        /// Numbered like the rest of this class, unlike the help desk code of the same name.
        /// </summary>
        [DefaultErrorMessage("Failed to discard the attachments waiting under {0}.")]
        public static readonly SolutionWebErrorCode ClearPendingAttachments = new SolutionWebErrorCode("Web.Solution.016");

        /// <summary>
        /// Declared after the fields, yet their initializers can still call it, since C# lets a
        /// static initializer call a constructor declared anywhere in the class.
        /// </summary>
        private SolutionWebErrorCode(string code) : base(code) { }
    }
}
