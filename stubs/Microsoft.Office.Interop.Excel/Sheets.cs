// Stand-in for Microsoft.Office.Interop.Excel.Sheets: the sheets of an NPOI workbook, 1-based or by name.
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;
using NPOI.SS.UserModel;

namespace Microsoft.Office.Interop.Excel
{
    public class Sheets : IEnumerable
    {
        private readonly IWorkbook book;

        internal Sheets(IWorkbook book) { this.book = book; }

        public int Count => book.NumberOfSheets;

        /// <summary>A Worksheet by 1-based number or by name; COMException (DISP_E_BADINDEX) as Excel when there is none.</summary>
        public object this[object Index]
        {
            get
            {
                int i = Index is string name ? book.GetSheetIndex(name) : System.Convert.ToInt32(Index) - 1;
                if (i < 0 || i >= book.NumberOfSheets) throw new COMException("Invalid index.", unchecked((int)0x8002000B));
                return Worksheet.Of(book.GetSheetAt(i));
            }
        }

        /// <summary>Adds one sheet named SheetN after After, before Before, else before the active sheet.</summary>
        public object Add(object Before, object After, object Count, object Type)
        {
            int n = 1;
            while (book.GetSheetIndex("Sheet" + n) >= 0) n++;
            int position = After is Worksheet after ? book.GetSheetIndex(after.Sheet) + 1
                : Before is Worksheet before ? book.GetSheetIndex(before.Sheet) : book.ActiveSheetIndex;
            ISheet sheet = book.CreateSheet("Sheet" + n);
            book.SetSheetOrder(sheet.SheetName, position);
            return Worksheet.Of(sheet);
        }

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < book.NumberOfSheets; i++)
                yield return Worksheet.Of(book.GetSheetAt(i));
        }
    }
}
