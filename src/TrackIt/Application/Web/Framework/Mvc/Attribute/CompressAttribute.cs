/*
 * Wraps the response's output filter in a gzip or deflate stream before the action runs, so
 * everything the action and its result write afterwards is compressed, and announces the encoding
 * in Content-Encoding.
 */
using System.IO.Compression;
using System.Web.Mvc;

namespace TrackIt.Application.Web.Framework.Mvc.Attribute
{
    /// <summary>
    /// Compresses the answer with gzip or deflate when the client accepts it.
    /// </summary>
    public sealed class CompressAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            var request = filterContext.HttpContext.Request;
            var response = filterContext.HttpContext.Response;
            // A missing header becomes empty, so neither encoding matches and the answer goes out
            // uncompressed.
            var accepted = (request.Headers["Accept-Encoding"] ?? string.Empty).ToLowerInvariant();
            // Gzip wins when the client lists both.
            if (accepted.Contains("gzip"))
            {
                response.AppendHeader("Content-Encoding", "gzip");
                response.Filter = new GZipStream(response.Filter, CompressionMode.Compress);
            }
            else if (accepted.Contains("deflate"))
            {
                response.AppendHeader("Content-Encoding", "deflate");
                response.Filter = new DeflateStream(response.Filter, CompressionMode.Compress);
            }
        }
    }
}
