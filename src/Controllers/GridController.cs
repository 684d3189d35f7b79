/*
 * Stores and discards per-technician grid layouts for web grid views, and answers each request
 * with a JSON result. SetState reads the grid key and the serialized layout from the request. It
 * then either updates a Local view in place or, for a Default view, saves a Local copy linked back
 * to it, so the default itself is left unchanged. ClearState deletes such a linked Local copy and
 * refuses any other view. Both actions keep the database session connected for the whole lookup
 * and save, and turn every failure into a JsonActionException that carries their own error code
 * and the grid key.
 */
namespace TrackIt.Application.Web.TrackItWeb.Controllers
{
    using System;
    using System.Web.Mvc;

    using TrackIt.Application.Web.Base.Controllers;
    using TrackIt.Application.Web.Base.Models.Grid;
    using TrackIt.Application.Web.Framework.Common;
    using TrackIt.Application.Web.Framework.Mvc;
    using TrackIt.Application.Web.Framework.Mvc.Attribute;
    using TrackIt.Business.Administration;
    using TrackIt.Core.BOM.Common;
    using TrackIt.Core.DAO.Common;
    using TrackIt.Utility.Common;
    using TrackIt.Utility.Common.Logging;

    public class GridController : GridControllerBase
    {
        /// <summary>
        /// Saves the state for the currently selected grid view.
        /// </summary>
        /// <returns></returns>
        [ValidateInput(false)]
        [RequiresDBSession]
        public override JsonResult SetState()
        {
            GridView currentWebGridView = null;

            // Request validation is turned off for this action, so a layout string holding
            // markup-like characters is not rejected before it is read here; a missing id or state
            // comes back as null.
            string gridKey = GetRequestParam<string>(this.Request, "id", null);
            string state = GetRequestParam<string>(this.Request, "state", null);

            // Only a state that passes this check is saved; otherwise the final else branch logs
            // the problem and throws the SetState error without touching the database.
            if (ValueUtility.IsNotEmptyOrNullString(state))
            {
                try
                {
                    // The connection stays open across the lookup, the persist and SaveChanges,
                    // and is released when the using block ends, including when an exception is
                    // thrown.
                    using (this.DatabaseSession.Connect())
                    {
                        currentWebGridView = this.Service.FindGridView(this.DatabaseSession, gridKey);
                        if (currentWebGridView != null)
                        {
                            // Types are compared as strings against the enum member names, so the
                            // stored Type must match the WebGridViewType name exactly, for example
                            // "Local".
                            if (currentWebGridView.Type == WebGridViewType.Local.ToString())
                            {
                                //local
                                currentWebGridView.UpdateWebLayout(state);

                                // On this path the view that was found is the one persisted, and
                                // no new view is created.
                                GridViewDAO.Instance().Persist(this.DatabaseSession, currentWebGridView);
                                this.DatabaseSession.SaveChanges();
                            }
                            else if (currentWebGridView.Type == WebGridViewType.Default.ToString())
                            {
                                //default
                                GridView localWebGridView = (GridView)currentWebGridView.Clone(true, true);
                                // The copy becomes the technician's Local view, and the default
                                // row is never changed. LinkedViewId holds the default's Id, which
                                // is the value ClearState checks before it allows the copy to be
                                // deleted.
                                localWebGridView.Type = WebGridViewType.Local.ToString();
                                localWebGridView.LinkedViewId = currentWebGridView.Id;
                                // TechnicianInfo comes from the session, which ties the copy to
                                // the technician making this request.
                                localWebGridView.TechnicianId = this.SessionHelper.TechnicianInfo.Id;

                                localWebGridView.UpdateWebLayout(state);

                                GridViewDAO.Instance().Persist(this.DatabaseSession, localWebGridView);
                                this.DatabaseSession.SaveChanges();
                            }
                            else
                            {
                                Log.Error("Failed to save grid view state. Grid view {0} has invalid type: {1}.", gridKey, currentWebGridView.Type);
                                throw new JsonActionException(GridWebErrorCode.SetState, gridKey);
                            }
                        }
                        else
                        {
                            Log.Error("Failed to save grid view state. Grid view could not be found: {0}.", gridKey);
                            throw new JsonActionException(GridWebErrorCode.SetState, gridKey);
                        }
                    }
                }
                catch (JsonActionException)
                {
                    // Errors raised above keep their own code and message; rethrowing them here
                    // stops the general catch below from wrapping them a second time.
                    throw;
                }
                catch (Exception ex)
                {
                    // Any other failure, such as a database error during SaveChanges, is passed
                    // along in a new JsonActionException with the SetState code and the grid key.
                    throw new JsonActionException(ex, GridWebErrorCode.SetState, gridKey);
                }
            }
            else
            {
                Log.Error("Failed to save state for grid view {0}. The state is invalid.", gridKey);
                throw new JsonActionException(GridWebErrorCode.SetState, gridKey);
            }

            // Reached only when no branch threw, that is, after a Local or Default view was saved.
            return this.JsonSuccessResult();
        }

        /// <summary>
        /// Resets the state for the currently selected grid view.
        /// </summary>
        /// <returns></returns>
        [RequiresDBSession]
        [CompressAttribute]
        public override JsonResult ClearState()
        {
            string gridKey = GetRequestParam<string>(this.Request, "id", null);

            try
            {
                using (this.DatabaseSession.Connect())
                {
                    // A Default view, or a Local view whose LinkedViewId is -1, is refused, so
                    // only a local copy made from a default can be cleared.
                    GridView localWebGridView = this.Service.FindGridView(this.DatabaseSession, gridKey);
                    if (localWebGridView != null)
                    {
                        //If the grid view is a modified global and LinkedViewId != -1, we abandon the modification by deleting the local grid
                        //which will cause the controller to load the global grid view next time
                        if (localWebGridView.Type == WebGridViewType.Local.ToString() && localWebGridView.LinkedViewId != -1)
                        {
                            //Delete grid view
                            using (TrackIt.Business.Administration.Administration administration = AdministrationFactory.GetInstance(this.ClientCredentials))
                            {
                                // Deletion goes through the Administration object created from the
                                // client credentials, which is disposed after the save; the
                                // already connected DatabaseSession is reused for both the delete
                                // and the save.
                                administration.DeleteGridView(this.DatabaseSession, localWebGridView);
                                this.DatabaseSession.SaveChanges();
                            }
                        }
                        else
                        {
                            Log.Error("Failed to abandon grid view changes ({0}). The Grid View type is not Local, or LinkedViewId is -1.", gridKey);
                            throw new JsonActionException(GridWebErrorCode.ClearState, gridKey);
                        }
                    }
                    else
                    {
                        Log.Error("Failed to abandon grid view changes. Grid view could not be found ({0}).", gridKey);
                        throw new JsonActionException(GridWebErrorCode.ClearState, gridKey);
                    }
                }
            }
            catch (JsonActionException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Uses the same wrapping as SetState, but with the ClearState code.
                throw new JsonActionException(ex, GridWebErrorCode.ClearState, gridKey);
            }

            return this.JsonSuccessResult();
        }

        /// <summary>
        /// Gets the name of the active grid view.
        /// </summary>
        /// <param name="gridKey"></param>
        /// <returns></returns>
        protected override string GetActiveGridViewName(string gridKey)
        {
            // The active view name comes from the preferences kept in the session; the default
            // preferences answer when they were never set.
            return (new SessionHelper(this).WebUserPreferences ?? Models.WebUserPreferences.GetDefaultInstance()).GetActiveGridViewName(gridKey);
        }
    }
}
