using System;
using System.Collections.Generic;
using System.Data;

namespace Daltalix.Common
{
	/// <summary>
	/// View for datatable. Instead of holding a reference to another Datatable. A DataRow pointing to another
	/// datatable column can been added via the 'AddValueReference()' method. A lookup table is used to keep track
	/// on the relationship and the method 'SetValue(row, col, value)' also writes the value to the referenced table
	/// in order to keep the same value in both tables.
	/// </summary>
	public class DataTablesView : DataTable
	{
		private readonly object lockObject;
		/// <summary>
		/// Keyed by row index, then by column index. Each entry mirrors writes to one cell of a row
		/// in another table.
		/// </summary>
		private readonly Dictionary<int, Dictionary<int, ValueReference>> lookUpTable;

		public DataTablesView()
		{
			lockObject = new Object();
			lookUpTable = new Dictionary<int, Dictionary<int, ValueReference>>();
		}

		/// <summary>
		/// The cell is written first, then the linked cell if one is registered, both under one
		/// lock. Writes made directly through Rows are not mirrored.
		/// </summary>
		public void SetValue(int row, int col, object value)
		{
			lock(lockObject)
			{
				Rows[row][col] = value;
				if(lookUpTable.ContainsKey(row) && lookUpTable[row].ContainsKey(col) && lookUpTable[row][col] != null)
				{
					lookUpTable[row][col].SetValue(value);
				}
			}
		}

		public void AddValueReference(int row, int col, DataRow referenceRow, int referenceRowColumnIndex)
		{
			if(referenceRow != null)
			{
				if(!lookUpTable.ContainsKey(row))
				{
					lookUpTable.Add(row, new Dictionary<int, ValueReference>());
				}
				// Registering the same row and column twice throws ArgumentException. A null
				// referenceRow is ignored.
				lookUpTable[row].Add(col, new ValueReference(referenceRow, referenceRowColumnIndex));
			}
		}

		private class ValueReference
		{
			private readonly DataRow referenceRow;
			private readonly int referenceRowColumnIndex;
			
			public ValueReference(DataRow referenceRow, int referenceRowColumnIndex)
			{
				this.referenceRow = referenceRow;
				this.referenceRowColumnIndex = referenceRowColumnIndex;
			}

			public void SetValue(object value)
			{
				// A column index outside the referenced row is ignored rather than throwing.
				if(referenceRow != null && referenceRowColumnIndex >= 0 && referenceRowColumnIndex < referenceRow.ItemArray.Length)
				{
					referenceRow[referenceRowColumnIndex] = value;
				}
			}
		}
	}
}
