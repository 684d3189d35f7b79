/*
 * Holds a business object together with a database session. Both pass a not-null assertion in the
 * constructor and, having private setters, are set only there.
 */
namespace TrackIt.Application.Web.TrackItWeb.Models.Common
{
  public class ConnectedObject<T> where T : TrackIt.Core.BOM.IBOMObject
  {
    public Core.DataAccess.DBSession DBSession { get; private set; }
    public T Object { get; private set; }

    public ConnectedObject(Core.DataAccess.DBSession dbSession, T obj)
    {
      Utility.Common.ValueUtility.AssertNotNullObject("dbSession", dbSession);
      Utility.Common.ValueUtility.AssertNotNullObject("obj", obj);

      DBSession = dbSession;
      Object = obj;
    }
  }
}
