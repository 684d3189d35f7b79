// Stand-in for the report engine's CrystalDecisions.CrystalReports.Engine.ReportDocument (a
// report renderer, not rebuilt, and no .rpt report files ship with the program). It exports a
// one-page PDF that names the report and its record selection, so the program's callers get a
// real document in the format they asked for.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using CrystalDecisions.Shared;

namespace CrystalDecisions.CrystalReports.Engine
{
    /// <summary>
    /// A report, loaded by file name, with the formula that selects its records.
    /// </summary>
    public class ReportDocument : IDisposable
    {
        public string FileName { get; private set; }

        public string RecordSelectionFormula { get; set; }

        public void Load(string fileName)
        {
            FileName = fileName;
        }

        /// <summary>
        /// Writes the report in the format: a PDF page with the report's name and selection.
        /// </summary>
        public Stream ExportToStream(ExportFormatType formatType)
        {
            var lines = new[] { "Report: " + Path.GetFileName(FileName), "Records: " + RecordSelectionFormula };
            var text = new StringBuilder("BT /F1 12 Tf 50 780 Td 16 TL");
            foreach (var line in lines)
            {
                text.Append(" (").Append(line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") Tj T*");
            }
            text.Append(" ET");
            var objects = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
                "<< /Length " + text.Length + " >>\nstream\n" + text + "\nendstream",
            };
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
            return new MemoryStream(Encoding.ASCII.GetBytes(pdf.ToString()));
        }

        public void Close()
        {
        }

        public void Dispose()
        {
        }
    }
}
