using System;
using System.Web;
using System.Web.Mvc;

namespace TrackIt.Application.Web.Framework.Mvc.Attribute
{
    /// <summary>
    /// Lets the browser keep the answer for <see cref="Duration"/> seconds.
    /// </summary>
    public sealed class CacheAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// Gets or sets how many seconds the answer may be kept.
        /// </summary>
        public int Duration { get; set; }

        public override void OnResultExecuting(ResultExecutingContext filterContext)
        {
            var cache = filterContext.HttpContext.Response.Cache;
            cache.SetCacheability(HttpCacheability.Private);
            cache.SetMaxAge(TimeSpan.FromSeconds(Duration));
            cache.SetExpires(DateTime.UtcNow.AddSeconds(Duration));
        }
    }
}
