namespace TrackIt.Application.Web.Base.Models.Report
{
    /// <summary>
    /// One labelled field of a record as the client shows or prints it.
    /// </summary>
    public class PrintRecordProperty
    {
        public PrintRecordProperty(string name, string label, string value)
        {
            Name = name;
            Label = label;
            Value = value;
        }

        /// <summary>
        /// Gets the field's key, as the client's field lists name it.
        /// </summary>
        public string Name { get; private set; }

        public string Label { get; private set; }

        public string Value { get; private set; }
    }
}
