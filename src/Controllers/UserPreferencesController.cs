/*
 * JSON actions that each change one setting in the current user's web preferences. Every action
 * loads the preferences, changes a single value, saves them back through SetUserPreferences and
 * returns a success result. Any exception is rethrown as a JsonActionException carrying an error
 * code specific to that action.
 */
using System;
using System.Web.Mvc;
using TrackIt.Application.Web.Framework.Common;
using TrackIt.Application.Web.TrackItWeb.Models;    
using TrackIt.Application.Web.TrackItWeb.Models.Common;

namespace TrackIt.Application.Web.TrackItWeb.Controllers
{
  public class UserPreferencesController : TrackItWebController
  {
    /// <summary>
    /// Sets the active gridview for the current user
    /// </summary>
    public JsonResult SetActiveGridView(string key, string name)
    {
      try
      {
        WebUserPreferences preferences = GetUserPreferences();
        preferences.SetActiveGridViewName(key, name);
        SetUserPreferences(preferences, true);
        return JsonSuccessResult();
      }
      catch (Exception ex)
      {
        // The key and name go into the exception with the error code, so the inputs of the failing
        // request travel with it.
        throw new JsonActionException(ex, UserPreferencesWebErrorCode.SetActiveGridView, key, name);
      }
    }    

    /// <summary>
    /// Sets the active hardware tree view for the current user
    /// </summary>
    public JsonResult SetActiveHardwareTreeView(string assetType, int viewId)
    {
      try
      {
        WebUserPreferences preferences = GetUserPreferences();
        preferences.SetActiveHardwareTreeViewId(assetType, viewId);
        SetUserPreferences(preferences, true);
        return JsonSuccessResult();
      }
      catch (Exception ex)
      {
        throw new JsonActionException(ex, UserPreferencesWebErrorCode.SetActiveHardwareTreeView, assetType, viewId);
      }
    }

    public JsonResult SetStretchImage(bool stretchImage)
    {
      try
      {
        WebUserPreferences preferences = GetUserPreferences();
        // Unlike the grid and tree view actions, the stretch image and default module actions
        // assign a field directly and pass no argument values to the exception when they fail.
        preferences.stretchImage = stretchImage;
        SetUserPreferences(preferences, true);
        return JsonSuccessResult();
      }
      catch(Exception ex)
      {
        throw new JsonActionException(ex, UserPreferencesWebErrorCode.SetStretchImage);
      }
    }

    public JsonResult SetDefaultModule(string module)
    {
      try
      {
        WebUserPreferences preferences = GetUserPreferences();
        preferences.defaultModuleId = module;
        SetUserPreferences(preferences, true);
        return JsonSuccessResult();
      }
      catch(Exception ex)
      {
        throw new JsonActionException(ex, UserPreferencesWebErrorCode.SetDefaultModule);
      }
    }
  }
}
