using System.Web;

namespace TrackIt.Application.Web.Framework.Mvc.Model
{
    /// <summary>
    /// What the client's grid sends with a request about its records: the view it shows.
    /// </summary>
    public class GridParams
    {
        public string GridViewName { get; set; }

        /// <summary>
        /// Reads the grid's parameters from the request ("gridViewName").
        /// </summary>
        public static GridParams Create(HttpRequestBase request)
        {
            return new GridParams { GridViewName = request["gridViewName"] };
        }
    }
}
