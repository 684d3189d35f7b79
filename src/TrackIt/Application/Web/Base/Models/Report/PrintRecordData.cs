using System.Collections.Generic;

namespace TrackIt.Application.Web.Base.Models.Report
{
    /// <summary>
    /// The fields of one record, in the order they are shown or printed.
    /// </summary>
    public class PrintRecordData
    {
        public PrintRecordData(int id)
        {
            Id = id;
            Properties = new List<PrintRecordProperty>();
        }

        public int Id { get; private set; }

        public List<PrintRecordProperty> Properties { get; private set; }

        public void Add(PrintRecordProperty property)
        {
            Properties.Add(property);
        }
    }
}
