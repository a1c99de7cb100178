// Stand-in for the Excel interop enums XlPlatform, XlFileFormat and XlSaveAsAccessMode (called members, real values).
namespace Microsoft.Office.Interop.Excel
{
    public enum XlPlatform { xlWindows = 2 }

    public enum XlFileFormat { xlOpenXMLWorkbookMacroEnabled = 52 }

    public enum XlSaveAsAccessMode { xlNoChange = 1 }
}
