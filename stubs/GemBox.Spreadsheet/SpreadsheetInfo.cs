// Stand-in for GemBox.Spreadsheet.SpreadsheetInfo: licence keys are accepted and ignored (NPOI needs none).
namespace GemBox.Spreadsheet
{
    public static class SpreadsheetInfo
    {
        public static void SetLicense(string serialKey) { }
    }
}
