using System;
using System.Web;
using TrackIt.Application.Web.Base.Models.Report;
using TrackIt.Application.Web.Framework.Mvc;
using TrackIt.Core.DataAccess;

namespace TrackIt.Application.Web.Base.Controllers
{
    /// <summary>
    /// Turns the fields of a record into labelled print properties. By default names and values
    /// are HTML encoded and line breaks become &lt;br /&gt;, as the printed page wants; a
    /// derived service may change the defaults.
    /// </summary>
    public abstract class RecordService : TrackItControllerService
    {
        protected RecordService(TrackItController controller)
            : base(controller)
        {
            DefaultEncodeName = true;
            DefaultEncodeValue = true;
            DefaultTagifyNewLine = true;
        }

        protected bool DefaultEncodeName { get; set; }

        protected bool DefaultEncodeValue { get; set; }

        protected bool DefaultTagifyNewLine { get; set; }

        protected PrintRecordProperty CreateProperty(string name, string label, string value)
        {
            return CreateProperty(name, label, value, DefaultEncodeName, DefaultEncodeValue, DefaultTagifyNewLine);
        }

        protected PrintRecordProperty CreateProperty(string name, string label, string value, bool encodeName, bool encodeValue, bool tagifyNewLine)
        {
            if (encodeName)
            {
                label = HttpUtility.HtmlEncode(label);
            }
            if (value != null)
            {
                if (encodeValue)
                {
                    value = HttpUtility.HtmlEncode(value);
                }
                if (tagifyNewLine)
                {
                    value = value.Replace("\r\n", "\n").Replace("\n", "<br />");
                }
            }
            return new PrintRecordProperty(name, label, value);
        }

        /// <summary>
        /// Gets the label of a field by its label id.
        /// </summary>
        protected virtual string FormatFieldLabel(int metadataId)
        {
            return Controller.Localizer.GetLabelLocalized(metadataId);
        }

        /// <summary>
        /// Gets the label of a date field, naming the date format.
        /// </summary>
        protected virtual string FormatDateFieldLabel(int metadataId)
        {
            return Controller.FormatDateFieldLabel(metadataId, DefaultEncodeName);
        }

        /// <summary>
        /// Writes a date in the technician's culture; no date gives an empty string.
        /// </summary>
        protected virtual string FormatDate(DateTime? dateTime)
        {
            return dateTime.HasValue ? dateTime.Value.ToString("d", Controller.Localizer.Culture) : string.Empty;
        }
    }
}
