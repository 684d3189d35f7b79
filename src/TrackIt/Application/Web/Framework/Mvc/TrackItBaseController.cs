using System;
using System.ComponentModel;
using System.Globalization;
using System.Web;
using System.Web.Mvc;

namespace TrackIt.Application.Web.Framework.Mvc
{
    /// <summary>
    /// Base of the controllers: reads typed parameters of the request.
    /// </summary>
    public abstract class TrackItBaseController : Controller
    {
        /// <summary>
        /// Gets the parameter from the query string or the form, converted to the type; a missing
        /// or empty one gives the default.
        /// </summary>
        public static T GetRequestParam<T>(HttpRequestBase request, string name, T defaultValue)
        {
            var value = request.QueryString[name] ?? request.Form[name];
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)TypeDescriptor.GetConverter(type).ConvertFromString(null, CultureInfo.InvariantCulture, value);
        }

        /// <summary>
        /// Gets the parameter converted to the type; a missing or empty one gives the type's
        /// default value.
        /// </summary>
        public static T GetRequestParam<T>(HttpRequestBase request, string name)
        {
            return GetRequestParam(request, name, default(T));
        }

        /// <summary>
        /// Gets the parameter converted to the type, or null when the request has none.
        /// </summary>
        public static T? GetNullableRequestParam<T>(HttpRequestBase request, string name) where T : struct
        {
            return GetRequestParam<T?>(request, name, null);
        }
    }
}
