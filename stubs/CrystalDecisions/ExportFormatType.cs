// Stand-in for the report engine's CrystalDecisions.Shared (a report renderer, not rebuilt):
// the export formats the program asks for.
namespace CrystalDecisions.Shared
{
    /// <summary>
    /// The formats a report is exported in.
    /// </summary>
    public enum ExportFormatType
    {
        PortableDocFormat,
    }
}
