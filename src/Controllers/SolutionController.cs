/*
 * Serves the knowledge-base screens through MVC actions: JSON actions that list, open, save, lock,
 * unlock, delete and change the state of topics and solutions, and HTML actions for a solution
 * preview and a printable report. Most actions open a database session and a help-desk instance
 * built from the client credentials, call into it, and wrap any failure in a JsonActionException
 * tagged with a SolutionWebErrorCode. Topics reach the client as negative ids and solutions as
 * positive ones, so topic parameters pass through Math.Abs. Attachments edited in the browser stay
 * under a Guid key as pending added or deleted sets until a save processes and synchronizes them.
 * The private helpers copy files between the work order and solution repositories into those
 * pending sets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.Mvc;
using TrackIt.Application.Web.Base.Controllers;
using TrackIt.Application.Web.Base.Models;
using TrackIt.Application.Web.Framework.Common;
using TrackIt.Application.Web.Framework.Mvc;
using TrackIt.Application.Web.Framework.Mvc.Attribute;
using TrackIt.Application.Web.TrackItWeb.Models.Solutions;
using TrackIt.Business.Administration;
using TrackIt.Business.Cache;
using TrackIt.Business.HelpDesk;
using TrackIt.Core.BOM;
using TrackIt.Core.BOM.Common;
using TrackIt.Core.BOM.HelpDesk;
using TrackIt.Core.DataAccess;
using TrackIt.Core.FileStorage;
using TrackIt.Framework.ErrorHandling;
using TrackIt.Utility.Common;
using TrackIt.Utility.Common.Logging;

namespace TrackIt.Application.Web.TrackItWeb.Controllers
{
    #region controller
    /// <summary>
    /// Its actions use the DatabaseSession, ClientCredentials, AttachmentService, Localizer and
    /// RollbackTransaction members of the TrackItWebController base. The class declares no fields
    /// of its own, so nothing is kept between requests here.
    /// </summary>
    public class SolutionController : TrackItWebController
    {
        /// <summary>
        /// Returns the preview as HTML rather than JSON, so errors become an HTML error report
        /// instead of being thrown. The body is the help desk's preview, then a style block, then a
        /// list of links for the solution's attachments when it has any.
        /// </summary>
        [RequiresDBSession]
        [Compress]
        public ContentResult GetPreview(int id)
        {
            string htmlReport = null;

            try
            {
                // The variable dbSession is never read; the using block only scopes the
                // connection, and every call below goes through the DatabaseSession property.
                using (DBSession dbSession = DatabaseSession.Connect())
                {
                    using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(ClientCredentials))
                    {
                        htmlReport = helpDesk.GetSolutionPreview(DatabaseSession, id);
                        
                        // String.Format is called with no arguments so that each doubled brace
                        // collapses to the single brace CSS needs; a lone brace in this text would
                        // make Format throw a FormatException.
                        htmlReport += String.Format(
                        @"<style type=""text/css"">
                            .solution-attachments
                            {{
                                font-family: Verdana, Arial, Helvetica, sans-serif;
                                padding-left: 4px;
                                padding-right: 12px;
                                font-size: 10px;
                            }}
                            .solution-attachments-header
                            {{
                                padding-left: 4px;
                                padding-top: 10px;
                                padding-bottom: 4px;
                                text-decoration: underline;
                                font-weight: bold;
                                border-top: medium double GrayText;
                                margin-top: 10px;
                            }}
                            a.solution-attachment:link, a.solution-attachment:visited
                            {{
                                padding-left: 12px;
                                color: Blue;
                                text-decoration: none;
                            }}
                        </style>");

                        // The solution is loaded again with the two-argument overload, only to
                        // read its Attachments collection.
                        var solution = helpDesk.GetSolution(DatabaseSession, id);
                        if (solution.Attachments.Count > 0)
                        {
                            var sb = new StringBuilder();
                            sb.AppendLine("<div class='solution-attachments'>");
                            sb.AppendFormat("<div class='solution-attachments-header'>{0}</div>", FormatFieldLabel(8131));
                            sb.AppendLine();

                            foreach (var attachment in solution.Attachments)
                            {
                                // Zero-size attachments get no link, so a solution whose
                                // attachments are all empty still emits the header and an empty
                                // list.
                                if (attachment.Size > 0)
                                {
                                    // The query for Attachment/Open names the file by attachment
                                    // type, the solution id and the file name, and sends an empty
                                    // Guid as entityGuid.
                                    var @params = new NameValueCollection();
                                    @params["attachmentType"] = ((int)BaseAttachmentType.SolutionAttachment).ToString();
                                    @params["entityId"] = id.ToString();
                                    @params["entityGuid"] = Guid.Empty.ToString();
                                    @params["fileName"] = attachment.Name;

                                    var href = BuildUrl("Attachment/Open", @params);

                                    // Href, name and formatted size are each HTML-encoded, so
                                    // quotes or angle brackets in a file name come out as entities
                                    // inside the attribute and the link text.
                                    sb.AppendFormat("<a class='solution-attachment' href='{0}'>{1} ({2})</a><br>",
                                        System.Web.HttpUtility.HtmlEncode(href),
                                        System.Web.HttpUtility.HtmlEncode(attachment.Name),
                                        System.Web.HttpUtility.HtmlEncode(StringUtility.FormatFileSize(attachment.Size)));
                                }
                            }

                            sb.AppendLine("</div><br>");

                            htmlReport += sb.ToString();
                        }
                    }
                }
            }
            catch (JsonActionException jsonException)
            {
                // A JsonActionException already carries its error code and is rendered as it is;
                // any other failure is first wrapped with the GetPreview code and the solution id.
                htmlReport = BuildErrorHtmlReport(jsonException);
            }
            catch (Exception exception)
            {
                htmlReport = BuildErrorHtmlReport(new JsonActionException(exception, SolutionWebErrorCode.GetPreview, id));
            }

            return Content(htmlReport);
        }

        /// <summary>
        /// Feeds the tree from the entity cache rather than the database. It returns the child
        /// topics of one topic, or the root topics when topicId is 0, and optionally the solutions
        /// filed directly under that level.
        /// </summary>
        [Compress]
        public JsonResult GetChildren(int topicId, bool includeSolutions)
        {
            // BuildTreeData sends topic ids negated, so -7 posted back becomes 7 here, while 0
            // still means the root.
            topicId = Math.Abs(topicId);

            try
            {
                using (var cache = CacheFactory.GetInstance()) 
                {
                    // A refresh=true request parameter sets the refresh flag on cached topics, and
                    // on cached solutions when they are requested, before GetEntities reads them;
                    // an absent or false value leaves the cache flags alone.
                    var refreshCache = GetNullableRequestParam<bool>(Request, "refresh");
                    if (refreshCache == true)
                    {
                        cache.SetRefreshCacheFlag(CachedEntityType.KnowledgeBaseTypeEntityType, true);
                        if (includeSolutions) cache.SetRefreshCacheFlag(CachedEntityType.SolutionInfoEntityType, true);
                    }
                        
                    IEnumerable<KnowledgeBaseType> topics = null;
                    var allTopics = (KnowledgeBaseTypeCollection)cache.GetEntities(CachedEntityType.KnowledgeBaseTypeEntityType);

                    IEnumerable<SolutionInfo> solutions = null;
                    SolutionInfoCollection allSolutions = null;
                    // Solutions are read only when requested; otherwise solutions stays null and
                    // BuildTreeData adds none.
                    if (includeSolutions)
                        allSolutions = (SolutionInfoCollection)cache.GetEntities(CachedEntityType.SolutionInfoEntityType);

                    if (topicId != 0)
                    {
                        // Single throws when the cache holds no topic with this id, for example
                        // one deleted since the tree was drawn, and the catch below wraps that as
                        // a JsonActionException. Child topics are sorted by name.
                        topics = from t in allTopics.Single(t => t.Id == topicId).KnowledgeBaseTypes orderby t.Name select t;
                        if (includeSolutions)
                            solutions = from s in allSolutions where s.KnowledgeBaseType != null && s.KnowledgeBaseType.Id == topicId select s;
                    }
                    else
                    {
                        // At the root, the method returns topics with no parent and solutions with
                        // no topic, and the topics keep cache order with no sorting.
                        topics = from t in allTopics where t.Parent == null select t;
                        if (includeSolutions)
                            solutions = from s in allSolutions where s.KnowledgeBaseType == null select s;
                    }

                    return JsonSuccessResult(BuildTreeData(topics, solutions));
                }
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, SolutionWebErrorCode.Get);
            }
        }

        /// <summary>
        /// Renders the SOL_solution.rpt report as an embedded PDF, passing id as the value of the
        /// SOLUTION.SOLUTIONID field. Like GetPreview, it returns error HTML instead of throwing.
        /// </summary>
        [Compress]
        public ContentResult PrintSolution(int id)
        {
            string htmlReport;
 
            try
            {
                var reportService = new ReportControllerService(this);
                htmlReport = reportService.CreateEmbeddedPdfReport("SOL_solution.rpt", "SOLUTION.SOLUTIONID", id);
            }
            catch (Exception exception)
            {
                htmlReport = BuildErrorHtmlReport(exception, SolutionWebErrorCode.PrintSolution, id);
            }

            return Content(htmlReport);
        }

        /// <summary>
        /// Builds a DTO for a topic that is not saved yet. The name is a localized default label,
        /// and the parent is the topic for parentId, or null when parentId is 0. Nothing is
        /// persisted until SaveTopic.
        /// </summary>
        [RequiresDBSession]
        public JsonResult NewTopic(int parentId)
        {
            parentId = Math.Abs(parentId);

            try
            {
                using (var dbSession = DatabaseSession.Connect())
                {
                    using (var helpDesk = HelpDeskFactory.GetInstance(ClientCredentials))
                    {
                        var parentTopic = parentId == 0 ? null : helpDesk.GetKnowledgeBaseType(DatabaseSession, parentId);
                        var label = Localizer.GetLabelLocalized(Label.LBL1873);
                        return JsonSuccessResult(new TopicDTO(label, parentTopic));
                    }
                }
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, SolutionWebErrorCode.NewTopic);
            }
        }

        /// <summary>
        /// Loads the topic with its third argument set to true, the same flag that SaveTopic,
        /// UnlockTopic and DeleteTopic pass. It returns the DTO built with the client credentials.
        /// </summary>
        [RequiresDBSession]
        public JsonResult OpenTopic(int id)
        {
            id = Math.Abs(id);

            try
            {
                using (var dbSession = DatabaseSession.Connect())
                {
                    using (var helpDesk = HelpDeskFactory.GetInstance(ClientCredentials))
                    {
                        var topic = helpDesk.GetKnowledgeBaseType(DatabaseSession, id, true);
                        return JsonSuccessResult(new TopicDTO(topic, ClientCredentials));
                    }
                }
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, SolutionWebErrorCode.OpenTopic);
            }
        }

        /// <summary>
        /// Creates a topic when id is 0; otherwise it renames an existing topic and may move it.
        /// All changes are written by one SaveChanges call. ValidateInput(false) lets the name
        /// contain markup characters without MVC rejecting the request.
        /// </summary>
        [RequiresDBSession]
        [ValidateInput(false)]
        public JsonResult SaveTopic(int id, int parentId, string name)
        {
            id = Math.Abs(id);
            parentId = Math.Abs(parentId);

            try
            {
                using (var dbSession = DatabaseSession.Connect())
                {
                    using (var helpDesk = HelpDeskFactory.GetInstance(ClientCredentials))
                    {
                        var topic = id == 0 ? new KnowledgeBaseType() :
                            helpDesk.GetKnowledgeBaseType(DatabaseSession, id, true);

                        topic.Name = name;
                        // LastUpdated is stored as a UTC file time, a long count of 100-nanosecond
                        // ticks, not as a DateTime.
                        topic.LastUpdated = DateTime.Now.ToFileTimeUtc();
                        // New topics and topics sent to the root start at level 1. A move under a
                        // parent below overwrites this with the parent's level plus one.
                        if (id == 0 || parentId == 0) topic.NestingLevel = 1;

                        // A move is needed whenever the current parent differs from parentId,
                        // including root to parent and parent to root. For example, a topic under
                        // parent 3 saved with parentId 0 gives reparent true. It is removed from
                        // 3, no new parent is added, and it stays at level 1 as a root topic.
                        bool reparent = (topic.Parent != null && topic.Parent.Id != parentId)
                            || (topic.Parent == null && parentId != 0);

                        if (reparent)
                        {
                            // Detaching the topic from the old parent's collection first keeps it
                            // from being listed under two parents.
                            if (topic.Parent != null)
                                topic.Parent.KnowledgeBaseTypes.Remove(topic);

                            if (parentId != 0)
                            {
                                var parent = helpDesk.GetKnowledgeBaseType(DatabaseSession, parentId);
                                // IsValidParent rejects a move into the topic's own subtree, which
                                // would form a cycle. The error message is the localized label
                                // LBL1921.
                                if (IsValidParent(parent, topic))
                                {
                                    // A parent at level 2 gives the moved topic level 3; a parent
                                    // with no level counts as 0 and gives 1.
                                    topic.NestingLevel = parent.NestingLevel.GetValueOrDefault() + 1;
                                    parent.KnowledgeBaseTypes.Add(topic);
                                }
                                else
                                {
                                    throw new ApplicationException(Localizer.GetLabelLocalized(Label.LBL1921));
                                }
                            }
                        }

                        // Only a new topic is passed to PersistKnowledgeBaseType; for an existing
                        // topic, SaveChanges alone writes the changes made above.
                        if (id == 0) helpDesk.PersistKnowledgeBaseType(DatabaseSession, topic);

                        DatabaseSession.SaveChanges();

                        return JsonSuccessResult(new TopicDTO(topic, ClientCredentials));
                    }
                }
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, SolutionWebErrorCode.SaveTopic);
            }
        }

        /// <summary>
        /// Loads the topic with the lock flag and passes it to UnlockKnowledgeBaseType, then
        /// returns an empty success; a failure comes back only as an exception.
        /// </summary>
        [RequiresDBSession]
        public JsonResult UnlockTopic(int id)
        {
            id = Math.Abs(id);

            try
            {
                using (var dbSession = DatabaseSession.Connect())
                {
                    using (var helpDesk = HelpDeskFactory.GetInstance(ClientCredentials))
                    {
                        var topic = helpDesk.GetKnowledgeBaseType(DatabaseSession, id, true);
                        helpDesk.UnlockKnowledgeBaseType(DatabaseSession, topic);

                        return JsonSuccessResult();
                    }
                }
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, SolutionWebErrorCode.UnlockTopic);
            }
        }

        /// <summary>
        /// Releases a solution after editing and always discards the pending attachment changes
        /// kept under guid, even when the unlock step fails.
        /// </summary>
        [RequiresDBSession]
        public JsonResult UnlockSolution(int id, Guid guid)
        {
            Exception unhandledException = null;

            try
            {
                // An id of 0 means the solution was never saved, so nothing is unlocked, but the
                // finally block still clears the pending attachments.
                if (id > 0)
                {
                    using (var dbSession = DatabaseSession.Connect())
                    {
                        using (var helpDesk = HelpDeskFactory.GetInstance(ClientCredentials))
                        {
                            try
                            {
                                // UnlockSolution is called only when WasLocked is true, and a
                                // false return is raised as an EntityUnlockError. A solution that
                                // no longer exists throws ObjectNotFoundException, which is
                                // swallowed so the close still succeeds.
                                var solution = helpDesk.GetSolution(DatabaseSession, id, true);
                                if (solution.WasLocked && !helpDesk.UnlockSolution(DatabaseSession, solution))
                                    throw new HelpDeskException(DataAccessErrorCode.EntityUnlockError, "Solution", solution.Id);
                            }
                            catch (ObjectNotFoundException)
                            {
                                // ignore.
                            }
                        }
                    }
                }

                return JsonSuccessResult();
            }
            catch (Exception exception)
            {
                // The wrapped exception is kept so that the finally block knows a failure is
                // already on its way out.
                unhandledException = new JsonActionException(exception, SolutionWebErrorCode.UnlockSolution);
                throw unhandledException;
            }
            finally
            {
                try 
                {
                    AttachmentService.ClearPendingAttachments(guid, BaseAttachmentType.SolutionAttachment);
                }
                catch(Exception exception) 
                {
                    var jsonActionException = new JsonActionException(exception, SolutionWebErrorCode.ClearPendingAttachments, guid);
                    // A cleanup failure is thrown only when the main work succeeded. Otherwise it
                    // is only logged, so it cannot replace the exception already propagating.
                    if(unhandledException == null) throw jsonActionException;
                    Log.Error(jsonActionException);
                }
            }
        }

        /// <summary>
        /// lockSolution defaults to true; the client can pass false to load the solution without
        /// the lock argument.
        /// </summary>
        [RequiresDBSession]
        public JsonResult OpenSolution(int id, bool lockSolution = true)
        {
            try
            {
                using (var dbSession = DatabaseSession.Connect())
                {
                    using (var helpDesk = HelpDeskFactory.GetInstance(ClientCredentials))
                    {
                        var solution = helpDesk.GetSolution(DatabaseSession, id, lockSolution);
                        var solutionDto = new SolutionDTO(solution, ClientCredentials);
                        return JsonSuccessResult(solutionDto);
                    }
                }
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, SolutionWebErrorCode.OpenSolution);
            }
        }

        /// <summary>
        /// Loads the solution without the lock argument and copies its files into the pending
        /// attachments of the work order keyed by workOrderGuid. It returns the description and the
        /// attachment count. The count is the solution's total, which can exceed the files actually
        /// copied when some copies fail and are only logged. Failures use the OpenSolution error
        /// code.
        /// </summary>
        [RequiresDBSession]
        public JsonResult InsertSolution(int solutionId, int workOrderId, Guid workOrderGuid)
        {
            try
            {
                using (var dbSession = DatabaseSession.Connect())
                {
                    using (var helpDesk = HelpDeskFactory.GetInstance(ClientCredentials))
                    {
                        var solution = helpDesk.GetSolution(DatabaseSession, solutionId, false);
                        
                        CopySolutionAttachmentsToWorkOrder(solution, workOrderId, workOrderGuid);

                        return JsonSuccessResult(new { solution.Description, AttachmentCount = solution.Attachments.Count });
                    }
                }
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, SolutionWebErrorCode.OpenSolution);
            }
        }

        /// <summary>
        /// Creates or updates a solution and commits the pending attachments kept under guid.
        /// ValidateInput(false) allows markup in summary and description.
        /// </summary>
        [RequiresDBSession]
        [ValidateInput(false)]
        public JsonResult SaveSolution(Guid guid, int id, int topicId, string summary, string description, bool isPrivate)
        {
            topicId = Math.Abs(topicId);

            try
            {
                using (var dbSession = DatabaseSession.Connect())
                {
                    using (var helpDesk = HelpDeskFactory.GetInstance(ClientCredentials))
                    {
                        var solution = id == 0 ? new Solution() 
                            : helpDesk.GetSolution(DatabaseSession, id, true);

                        solution.Summary = summary;
                        solution.Description = description;
                        solution.IsPrivate = isPrivate;
                        solution.LastUpdatedDate = DateTime.Now;

                        // The topic is looked up again only when it changed, so a save that keeps
                        // the same topic needs no extra query.
                        if (solution.KnowledgeBaseType == null || solution.KnowledgeBaseType.Id != topicId)
                            solution.KnowledgeBaseType = helpDesk.GetKnowledgeBaseType(DatabaseSession, topicId);

                        // Persisting a new solution and processing its pending attachments share
                        // one transaction. A failure in either step rolls both back through the
                        // base RollbackTransaction and is then rethrown.
                        try
                        {
                            DatabaseSession.BeginTransaction();

                            if (id == 0) helpDesk.PersistSolution(DatabaseSession, solution);

                            AttachmentService.ProcessAttachments(solution.Attachments, guid);

                            DatabaseSession.CommitTransaction();
                        }
                        catch { base.RollbackTransaction(); throw; }

                        // A solution created here is locked after the commit, matching the lock
                        // argument an existing solution was loaded with above.
                        if (id == 0) helpDesk.LockSolution(DatabaseSession, solution);

                        // Attachment synchronization runs outside the transaction and uses the
                        // solution's Id. The response carries that Id and the path built by
                        // SolutionTreeHelper.BuildNodePath.
                        AttachmentService.SynchronizeAttachments(solution.Attachments, BaseAttachmentType.SolutionAttachment, solution.Id, guid);

                        return JsonSuccessResult(new { id = solution.Id, value = SolutionTreeHelper.BuildNodePath(solution) });
                    }
                }
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, SolutionWebErrorCode.SaveSolution);
            }
        }

        /// <summary>
        /// Prepares an unsaved solution for the editor, optionally seeded from a work order. The
        /// DTO supplies the Guid under which the work order's files are staged as pending
        /// attachments, the same kind of key that SaveSolution passes to ProcessAttachments.
        /// </summary>
        [RequiresDBSession]
        [ValidateInput(false)]
        public JsonResult NewSolution(int topicId, string summary, string description, int? workOrderId)
        {
            topicId = Math.Abs(topicId);

            try
            {
                using (var dbSession = DatabaseSession.Connect())
                {
                    using (var helpDesk = HelpDeskFactory.GetInstance(ClientCredentials))
                    {
                        // A topicId of 0 leaves the solution with no topic, which is how
                        // GetChildren finds solutions at the root.
                        var topic = topicId == 0 ? null :
                            helpDesk.GetKnowledgeBaseType(DatabaseSession, topicId);

                        var solution = new Solution() { KnowledgeBaseType = topic, Summary = summary, Description = description };
                        var solutionDto = new SolutionDTO(solution, ClientCredentials);

                        // GetValueOrDefault turns a null workOrderId into 0, so a null or
                        // non-positive value skips the copy.
                        if (workOrderId.GetValueOrDefault() > 0)
                        {
                            var workOrder = helpDesk.GetWorkOrder(DatabaseSession, workOrderId.Value);
                            CopyWorkOrderAttachmentsToSolution(solutionDto.Guid, workOrder);
                        }

                        return JsonSuccessResult(solutionDto);
                    }
                }
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, SolutionWebErrorCode.NewSolution);
            }
        }

        /// <summary>
        /// Deletes the solution only when the load with the lock argument reports WasLocked.
        /// Otherwise nothing is deleted and the response carries LockedBy. That value is null after
        /// a successful delete, so the client can tell the two outcomes apart.
        /// </summary>
        [RequiresDBSession]
        public JsonResult DeleteSolution(int id)
        {
            try
            {
                using (var dbSession = DatabaseSession.Connect())
                {
                    using (var helpDesk = HelpDeskFactory.GetInstance(ClientCredentials))
                    {
                        string lockedBy = null;
                        var solution = helpDesk.GetSolution(DatabaseSession, id, true);

                        if (!solution.WasLocked)
                        {
                            lockedBy = solution.LockedBy;
                        }
                        else
                        {
                            try
                            {
                                // The delete runs in its own transaction; any failure is rolled
                                // back through the base helper and rethrown, to be wrapped below.
                                DatabaseSession.BeginTransaction();
                                
                                helpDesk.DeleteSolution(DatabaseSession, solution);
                                
                                DatabaseSession.CommitTransaction();
                            }
                            catch { base.RollbackTransaction(); throw; }
                        }

                        return JsonSuccessResult(new { lockedBy });
                    }
                }
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, SolutionWebErrorCode.DeleteSolution);
            }
        }

        /// <summary>
        /// Deletes a topic with its subtree in one batch. If WasLocked is false, the response
        /// reports Locked with LockedBy. If the batch delete returns false, the transaction is
        /// rolled back and the response is flagged ClientDataOld. On success, markedTopicIds comes
        /// back as RefreshIds.
        /// </summary>
        [RequiresDBSession]
        public JsonResult DeleteTopic(int id)
        {
            id = Math.Abs(id);
            
            try
            {
                using (var dbSession = DatabaseSession.Connect())
                {
                    using (var helpDesk = HelpDeskFactory.GetInstance(ClientCredentials))
                    {
                        var topic = helpDesk.GetKnowledgeBaseType(DatabaseSession, id, true);
                        if (!topic.WasLocked)
                        {
                            return JsonSuccessResult(new { Locked = true, LockedBy = topic.LockedBy });
                        }

                        IdCollection noRightsTopicIds; 
                        IdCollection markedTopicIds;

                        try
                        {
                            // Children are enumerated before the transaction begins;
                            // markedTopicIds from this call is what a successful delete returns.
                            helpDesk.EnumerateTopicsChildren(DatabaseSession, topic, out noRightsTopicIds, out markedTopicIds);

                            DatabaseSession.BeginTransaction();

                            // A false result is not an exception, so the rollback has to be done
                            // here by hand.
                            var success = helpDesk.DeleteTopicsInBatch(DatabaseSession, topic);
                            if (!success)
                            {
                                try
                                {
                                    // This rollback has its own guard, so a rollback failure is
                                    // only logged and the ClientDataOld reply still goes out
                                    // instead of the outer catch taking over.
                                    DatabaseSession.RollbackTransaction();
                                }
                                catch(Exception ex)
                                {
                                    Log.Error(ex, "Failed to rollback database transaction.");
                                }

                                return JsonSuccessResult(new { ClientDataOld = true });
                            }
                            
                            DatabaseSession.CommitTransaction();

                            return JsonSuccessResult(new { RefreshIds = markedTopicIds });
                        }
                        catch { base.RollbackTransaction(); throw; }
                    }
                }
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, SolutionWebErrorCode.DeleteTopic);
            }
        }

        /// <summary>
        /// Changes one solution's state inside a transaction. An EntityLockError is not treated as
        /// a failure: the transaction is rolled back and the third parameter of the exception comes
        /// back as lockedBy, which stays null when the change succeeds.
        /// </summary>
        [RequiresDBSession]
        public JsonResult SetSingleSolutionState(int id, SolutionStateType state)
        {
            string lockedBy = null;
            
            try
            {
                using (var dbSession = DatabaseSession.Connect())
                {
                    using (var helpDesk = HelpDeskFactory.GetInstance(ClientCredentials))
                    {
                        // The HelpDeskException catch comes first so that lock errors can be told
                        // apart; every other error path rolls back and rethrows.
                        try
                        {
                            DatabaseSession.BeginTransaction();
                            
                            helpDesk.SetSolutionState(DatabaseSession, id, state);
                            
                            DatabaseSession.CommitTransaction();
                        }
                        catch(HelpDeskException exception)
                        {
                            if (exception.ErrorCode ==  DataAccessErrorCode.EntityLockError)
                            {
                                base.RollbackTransaction();
                                lockedBy = exception.GetParameter<string>(2);
                            }
                            else
                            {
                                base.RollbackTransaction();
                                throw;
                            }
                        }
                        catch { base.RollbackTransaction(); throw; }
                    }

                    return JsonSuccessResult(new { lockedBy });
                }
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, SolutionWebErrorCode.SetSingleSolutionState);
            }
        }

        /// <summary>
        /// Applies a state to the solutions of one topic and reports the help desk's boolean as
        /// AllSucceeded.
        /// </summary>
        [RequiresDBSession]
        public JsonResult SetSolutionStateForTopic(int id, SolutionStateType state)
        {
            id = Math.Abs(id);
            var allSucceeded = false;
            
            try
            {
                using (var dbSession = DatabaseSession.Connect())
                {
                    using (var helpDesk = HelpDeskFactory.GetInstance(ClientCredentials))
                    {
                        // BeginTransaction sits outside the try, so a failure to begin is wrapped
                        // by the outer catch without any rollback attempt.
                        DatabaseSession.BeginTransaction();
                        try
                        {
                            allSucceeded = helpDesk.SetSolutionStateForTopic(DatabaseSession, id, state);
                            
                            DatabaseSession.CommitTransaction();
                        }
                        catch { base.RollbackTransaction(); throw; }
                    }
                }

                return JsonSuccessResult(new { AllSucceeded = allSucceeded });
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, SolutionWebErrorCode.SetSolutionStateForTopic);
            }
        }

        #region private
        /// <summary>
        /// Stages copies of a work order's saved files as pending attachments of an unsaved
        /// solution. Each file is read from the work order repository and written into the solution
        /// repository under the temporary directory for guid, then recorded in the added list. A
        /// failed file is logged and skipped. The added list is stored once after the loop, and
        /// entries already pending under guid are kept because the list is read first and appended
        /// to.
        /// </summary>
        private void CopyWorkOrderAttachmentsToSolution(Guid guid, WorkOrder workOrder)
        {
            if (workOrder.Attachments.Count > 0)
            {
                var addedAttachments = AttachmentService.GetAddedAttachments(guid);
                var woRepository = BaseAttachmentFactory.GetBaseAttachment(BaseAttachmentType.WorkOrderAttachment).Repository;
                var sRepository = BaseAttachmentFactory.GetBaseAttachment(BaseAttachmentType.SolutionAttachment).Repository;
                var tempDirectory = AttachmentService.GetTemporaryAttachmentDirectory(guid);

                using (var fileStorage = FileStorageFactory.GetInstance())
                {
                    foreach (var attachment in workOrder.Attachments)
                    {
                        try
                        {
                            // Saved work order files are addressed by the work order id and the
                            // file name.
                            var sourceStoragePath = FileStoragePath.GetFileStoragePath(workOrder.Id, attachment.Name);
                            var targetFileName = Path.Combine(tempDirectory, attachment.Name);

                            FileContent content = fileStorage.Get(woRepository, sourceStoragePath);

                            fileStorage.Create(content, sRepository, targetFileName);
                            
                            // The pending record uses the current principal name for both creator
                            // and modifier, with one shared timestamp.
                            var now = DateTime.Now;
                            addedAttachments.Add(new AttachmentDTO(BaseAttachmentType.SolutionAttachment, attachment.Name, attachment.Size, ClientCredentials.PrincipalName, now, ClientCredentials.PrincipalName, now));
                        }
                        catch(Exception exception)
                        {
                            Log.Error(exception, "Failed to copy attachment {0} from work order {1} to a new solution.", attachment.Name, workOrder.Id);
                        }
                    }

                    AttachmentService.SetAddedAttachments(guid, addedAttachments);
                }
            }
        }

        /// <summary>
        /// Copies a saved solution's files into the pending attachments of a work order keyed by
        /// workOrderGuid. The work order may already hold files, so each name is made unique
        /// against the list from GetWorkOrderAttachmentNames before writing.
        /// </summary>
        private void CopySolutionAttachmentsToWorkOrder(Solution solution, int workOrderId, Guid workOrderGuid)
        {
            if (solution.Attachments.Count > 0)
            {
                var names = GetWorkOrderAttachmentNames(workOrderId, workOrderGuid);
                var addedAttachments = AttachmentService.GetAddedAttachments(workOrderGuid);
                var woRepository = BaseAttachmentFactory.GetBaseAttachment(BaseAttachmentType.WorkOrderAttachment).Repository;
                var sRepository = BaseAttachmentFactory.GetBaseAttachment(BaseAttachmentType.SolutionAttachment).Repository;
                var tempDirectory = AttachmentService.GetTemporaryAttachmentDirectory(workOrderGuid);

                using (var fileStorage = FileStorageFactory.GetInstance())
                {
                    foreach (var attachment in solution.Attachments)
                    {
                        try
                        {
                            var sourceStoragePath = FileStoragePath.GetFileStoragePath(solution.Id, attachment.Name);
                            // The file is read from the solution's storage path under its original
                            // name but written into the temporary directory under the unique name.
                            var targetFileName = FileSystemUtility.GetUniqueFileName(attachment.Name, names);
                            names.Add(targetFileName);
                            var targetTempFileName = Path.Combine(tempDirectory, targetFileName);
                            
                            FileContent content = fileStorage.Get(sRepository, sourceStoragePath);

                            fileStorage.Create(content, woRepository, targetTempFileName);

                            var now = DateTime.Now;
                            // The pending record uses the unique target name, not the source name;
                            // names holds it, so later copies in this loop see it as taken.
                            addedAttachments.Add(new AttachmentDTO(BaseAttachmentType.WorkOrderAttachment, targetFileName, attachment.Size, ClientCredentials.PrincipalName, now, ClientCredentials.PrincipalName, now));
                        }
                        catch (Exception exception)
                        {
                            Log.Error(exception, "Failed to copy attachment {0} from solution {1} to work order.", attachment.Name, solution.Id);
                        }
                    }

                    AttachmentService.SetAddedAttachments(workOrderGuid, addedAttachments);
                }
            }
        }

        /// <summary>
        /// Builds the names a work order would hold after saving: the stored names when workOrderId
        /// is positive, minus names pending deletion under workOrderGuid, plus names pending
        /// addition. For an unsaved work order with id 0, only the pending additions count.
        /// </summary>
        private List<string> GetWorkOrderAttachmentNames(int workOrderId, Guid workOrderGuid)
        {
            var names = new List<string>();
            
            if (workOrderId > 0)
            {
                using (var administration = AdministrationFactory.GetInstance(ClientCredentials))
                {
                    var existingAttachments = administration.FindAttachments(DatabaseSession, (int)BaseAttachmentType.WorkOrderAttachment, workOrderId);
                    for (int i = 0; i < existingAttachments.Count; i++)
                    {
                        // FindAttachments returns untyped rows, and the first column of each row
                        // is taken as the file name.
                        var row = (object[])existingAttachments[i];
                        names.Add((string)row[0]);
                    }
                }
            }
            
            var deletedAttachments = AttachmentService.GetDeletedAttachmentNames(workOrderGuid);
            foreach (var deletedAttachment in deletedAttachments)
            {
                // List.Remove drops only the first matching entry and does nothing for a name that
                // is not present.
                names.Remove(deletedAttachment);
            }

            var added = AttachmentService.GetAddedAttachments(workOrderGuid);
            names.AddRange(from a in added select a.Name);

            return names;
        }

        /// <summary>
        /// Walks from the proposed parent up through its ancestors and fails if it meets the child,
        /// since that would make the child its own ancestor; a null parent is also invalid. For
        /// example, with C under B under A, moving A under C visits C, then B, then A, matches the
        /// child's id and returns false.
        /// </summary>
        private static bool IsValidParent(KnowledgeBaseType parentTopic, KnowledgeBaseType childTopic) 
        {
            bool isValid = parentTopic != null;
            while (parentTopic != null) 
            {
                if (parentTopic.Id == childTopic.Id) 
                {
                    isValid = false;
                    break;
                }

                parentTopic = parentTopic.Parent;
            }

            return isValid;
        }

        /// <summary>
        /// Flattens topics and solutions into one ArrayList of anonymous objects for JSON. Topics
        /// come first with negated ids and type 't', then solutions with positive ids, type 's' and
        /// a private flag. For example, topic 7 becomes -7 while solution 7 stays 7, so the two
        /// share one numeric space without clashing, and GetChildren reads 0 as the root.
        /// </summary>
        private ArrayList BuildTreeData(IEnumerable<KnowledgeBaseType> topics, IEnumerable<SolutionInfo> solutions)
        {
            var nodes = new ArrayList();
            
            if(topics != null)
            {
                nodes.AddRange((from t in topics select new { id = -t.Id, name = t.Name, type = 't' }).ToArray());
            }

            if (solutions != null)
            {
                nodes.AddRange((from s in solutions select new { id = s.Id, name = s.Summary, type = 's', isprivate = s.IsPrivate }).ToArray());
            }

            return nodes;
        }
        #endregion
    }
    #endregion
}
