using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using TrackIt.Core.BOM;
using TrackIt.Core.BOM.ChangeManagement;
using TrackIt.Core.BOM.HelpDesk;
using TrackIt.Core.BOM.Inventory;
using TrackIt.Core.BOM.Library;
using TrackIt.Core.BOM.Purchasing;
using TrackIt.Core.DataAccess;

namespace TrackIt.Application.Web.Base.Controllers
{
    /// <summary>
    /// Runs the program's reports (Reports/*.rpt) for the records a field selects, as a PDF
    /// stream or as an HTML page that embeds the PDF.
    /// </summary>
    public class ReportControllerService
    {
        private const string ReportsFolder = "~/Reports/";

        /// <summary>
        /// The records each report table stands for, by the table its selection field names.
        /// </summary>
        private static readonly Dictionary<string, Type> ReportTables = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase)
        {
            { "TASKS", typeof(WorkOrder) },
            { "WORKSTAT", typeof(Asset) },
            { "PURCHASE", typeof(PurchaseOrder) },
            { "LIBRARY", typeof(ResourceAllocation) },
            { "LIBHIST", typeof(ResourceAllocation) },
            { "SOLUTION", typeof(Solution) },
            { "ChangeRequest", typeof(RequestForChange) },
        };

        private readonly TrackItController _controller;

        public ReportControllerService(TrackItController controller)
        {
            _controller = controller;
        }

        /// <summary>
        /// Exports the report for the records whose field holds one of the ids; the stored records
        /// are handed to the report as its data.
        /// </summary>
        public Stream CreateReport(string reportName, string selectionField, ExportFormatType formatType, params int[] ids)
        {
            using (var report = new ReportDocument())
            {
                report.Load(_controller.Server.MapPath(ReportsFolder + reportName));
                report.RecordSelectionFormula = string.Format("{{{0}}} in [{1}]", selectionField, string.Join(", ", ids));
                report.SetDataSource(LoadRecords(selectionField.Split('.')[0], ids));
                return report.ExportToStream(formatType);
            }
        }

        private List<object> LoadRecords(string table, int[] ids)
        {
            Type type;
            if (!ReportTables.TryGetValue(table, out type))
            {
                return new List<object>();
            }
            var db = DBSession.OpenNew(_controller.ClientCredentials);
            try
            {
                using (db.Connect())
                {
                    return ids.Select(id => db.Get(type, id)).Where(record => record != null).ToList();
                }
            }
            finally
            {
                db.Close();
            }
        }

        public string CreateEmbeddedPdfReport(string reportName, string selectionField, int id)
        {
            return CreateEmbeddedPdfReport(reportName, selectionField, new IdCollection { id });
        }

        /// <summary>
        /// Gets an HTML page that shows the report's PDF for the records.
        /// </summary>
        public string CreateEmbeddedPdfReport(string reportName, string selectionField, IdCollection ids)
        {
            using (var stream = CreateReport(reportName, selectionField, ExportFormatType.PortableDocFormat, (ids ?? new IdCollection()).ToArray()))
            using (var buffer = new MemoryStream())
            {
                stream.CopyTo(buffer);
                return string.Format(
                    "<!DOCTYPE html><html><head><meta charset=\"utf-8\" /><title>{0}</title></head><body style=\"margin:0\">"
                    + "<embed type=\"application/pdf\" width=\"100%\" height=\"100%\" src=\"data:application/pdf;base64,{1}\" /></body></html>",
                    reportName, Convert.ToBase64String(buffer.ToArray()));
            }
        }
    }
}
