// Stand-in for the report engine's CrystalDecisions.CrystalReports.Engine.ReportDocument (a
// report renderer, not rebuilt, and no .rpt report files ship with the program). It exports a
// plain PDF that names the report and its record selection and lists the records handed to it
// with SetDataSource, one line a field, so the callers get a real document in the format they
// asked for.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using CrystalDecisions.Shared;

namespace CrystalDecisions.CrystalReports.Engine
{
    /// <summary>
    /// A report, loaded by file name, with the formula that selects its records.
    /// </summary>
    public class ReportDocument : IDisposable
    {
        private const int LinesPerPage = 48;
        private const int MaxLineLength = 95;

        private IEnumerable _data = new object[0];

        public string FileName { get; private set; }

        /// <summary>
        /// The formula filters no records here and only appears as a line of the export, unlike
        /// Crystal Reports, which uses it to select the records the report shows.
        /// </summary>
        public string RecordSelectionFormula { get; set; }

        /// <summary>
        /// Load only stores the name and reads no file, unlike Crystal Reports, which opens the
        /// .rpt report here and fails when it cannot.
        /// </summary>
        public void Load(string fileName)
        {
            FileName = fileName;
        }

        /// <summary>
        /// Hands the report the records it shows.
        /// </summary>
        public void SetDataSource(IEnumerable data)
        {
            _data = data;
        }

        /// <summary>
        /// Writes the report in the format: PDF pages with the report's name, its selection and
        /// the fields of its records.
        /// </summary>
        public Stream ExportToStream(ExportFormatType formatType)
        {
            // formatType is ignored: the stream is always a plain PDF of the name, the formula and
            // the records' fields, while Crystal Reports renders the loaded report's layout in the
            // requested format.
            var lines = new List<string> { "Report: " + Path.GetFileName(FileName), "Records: " + RecordSelectionFormula };
            foreach (var record in _data)
            {
                lines.Add(string.Empty);
                lines.AddRange(Describe(record));
            }
            return new MemoryStream(Encoding.ASCII.GetBytes(WritePdf(lines)));
        }

        /// <summary>
        /// Dispose releases nothing in this stub, unlike Crystal Reports, whose documents hold the
        /// loaded report until they are disposed.
        /// </summary>
        public void Dispose()
        {
        }

        private static IEnumerable<string> Describe(object record)
        {
            var lines = new List<string> { record.GetType().Name };
            foreach (var property in Fields(record))
            {
                var value = property.Value;
                var list = value as IEnumerable;
                if (list != null && !(value is string))
                {
                    lines.Add(property.Key + ":");
                    lines.AddRange(list.Cast<object>().Where(item => item != null)
                        .Select(item => "  - " + string.Join("; ", Fields(item).Where(f => !(f.Value is IEnumerable) || f.Value is string).Select(f => f.Key + " = " + Text(f.Value)))));
                }
                else
                {
                    lines.Add(property.Key + ": " + Text(value));
                }
            }
            return lines;
        }

        private static IEnumerable<KeyValuePair<string, object>> Fields(object record)
        {
            foreach (var property in record.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.GetIndexParameters().Length > 0)
                {
                    continue;
                }
                object value;
                try
                {
                    value = property.GetValue(record, null);
                }
                catch (TargetInvocationException)
                {
                    continue;
                }
                if (value != null && !(value is string && ((string)value).Length == 0))
                {
                    yield return new KeyValuePair<string, object>(property.Name, value);
                }
            }
        }

        private static string Text(object value)
        {
            if (value is string || value.GetType().IsPrimitive || value.GetType().IsEnum || value is decimal || value is DateTime)
            {
                return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            }
            var nameProperty = value.GetType().GetProperty("Name") ?? value.GetType().GetProperty("FullName");
            return nameProperty != null ? Convert.ToString(nameProperty.GetValue(value, null)) : value.ToString();
        }

        private static string WritePdf(List<string> lines)
        {
            var pages = new List<string>();
            for (int start = 0; start < lines.Count; start += LinesPerPage)
            {
                var text = new StringBuilder("BT /F1 10 Tf 40 800 Td 16 TL");
                foreach (var line in lines.Skip(start).Take(LinesPerPage))
                {
                    var shown = new string(line.Select(c => c < 32 || c > 126 ? '?' : c).ToArray());
                    shown = shown.Length > MaxLineLength ? shown.Substring(0, MaxLineLength) + "..." : shown;
                    text.Append(" (").Append(shown.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") Tj T*");
                }
                pages.Add(text.Append(" ET").ToString());
            }
            // Objects: 1 catalog, 2 page tree, 3 font, then a page and its content for each page.
            var objects = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [" + string.Join(" ", pages.Select((p, i) => (4 + 2 * i) + " 0 R")) + "] /Count " + pages.Count + " >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
            };
            for (int i = 0; i < pages.Count; i++)
            {
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (5 + 2 * i) + " 0 R >>");
                objects.Add("<< /Length " + pages[i].Length + " >>\nstream\n" + pages[i] + "\nendstream");
            }
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (var offset in offsets)
            {
                pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            }
            pdf.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return pdf.ToString();
        }
    }
}
