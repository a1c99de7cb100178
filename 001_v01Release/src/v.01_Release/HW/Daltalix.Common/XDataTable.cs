using System.Data;
using System.Xml.Schema;

namespace Daltalix.Common
{
	/// <summary>
	/// Parameter table of a device (Params.Data: one row per frequency segment, columns Start/Stop in MHz plus one
	/// column per parameter). Stored with the device settings through XmlSerializer, so it keeps a parameterless
	/// constructor (also used by DataTable.Clone()/Copy()).
	/// </summary>
	public class XDataTable : DataTable
	{
		public XDataTable() : base()
		{
		}

		public XDataTable(string tableName) : base(tableName)
		{
		}

		/// <summary>
		/// For a class derived from DataTable the framework builds a schema from an empty instance (no table name)
		/// when XmlSerializer asks for it. Answer as DataTable itself does: no schema, the table writes its own
		/// schema inline (WriteXmlSchema + DiffGram).
		/// </summary>
		protected override XmlSchema GetSchema()
		{
			return null;
		}
	}
}
