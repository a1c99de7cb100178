// Stand-in for Microsoft.Office.Interop.Excel.Application/_Application: a plain class (not a COM coclass), no Excel process.
namespace Microsoft.Office.Interop.Excel
{
    public interface _Application
    {
        void Quit();
    }

    public class Application : _Application
    {
        public Application() { Workbooks = new Workbooks(this); }

        public bool Visible { get; set; }

        public bool DisplayAlerts { get; set; } = true;

        /// <summary>Excel 2016's version string.</summary>
        public string Version => "16.0";

        public Workbooks Workbooks { get; }

        public Workbook ActiveWorkbook { get; internal set; }

        // Reached as ((_Application)app).Quit(), as with the real interop where Quit is also an event name.
        void _Application.Quit() { ActiveWorkbook = null; }
    }
}
