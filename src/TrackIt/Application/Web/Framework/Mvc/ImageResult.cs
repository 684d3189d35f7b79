using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Mvc;

namespace TrackIt.Application.Web.Framework.Mvc
{
    /// <summary>
    /// Answers with an image: bytes read from storage, or a file of the web site given by its
    /// virtual path (~/...).
    /// </summary>
    public class ImageResult : ActionResult
    {
        private static readonly Dictionary<string, string> MimeTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".jpg", "image/jpeg" },
            { ".jpeg", "image/jpeg" },
            { ".png", "image/png" },
            { ".gif", "image/gif" },
            { ".bmp", "image/bmp" },
            { ".ico", "image/x-icon" },
            { ".svg", "image/svg+xml" },
        };

        public ImageResult(byte[] data, string contentType)
        {
            Data = data;
            ContentType = contentType;
        }

        public ImageResult(string virtualPath, string contentType)
        {
            VirtualPath = virtualPath;
            ContentType = contentType;
        }

        public byte[] Data { get; private set; }

        public string VirtualPath { get; private set; }

        public string ContentType { get; private set; }

        /// <summary>
        /// Gets the MIME type of an image file by its extension; unknown ones are sent as bytes.
        /// </summary>
        public static string MimeType(string fileName)
        {
            string mimeType;
            var extension = string.IsNullOrEmpty(fileName) ? string.Empty : Path.GetExtension(fileName);
            return MimeTypes.TryGetValue(extension, out mimeType) ? mimeType : "application/octet-stream";
        }

        public override void ExecuteResult(ControllerContext context)
        {
            var response = context.HttpContext.Response;
            response.ContentType = ContentType;
            if (Data != null)
            {
                response.OutputStream.Write(Data, 0, Data.Length);
            }
            else
            {
                response.WriteFile(context.HttpContext.Server.MapPath(VirtualPath));
            }
        }
    }
}
