using System.Data;

namespace Daltalix.Common
{
	/// <summary>
	/// Measurement data container: the tables Positions, Traces, Results and one table per position
	/// (see Daltalix.Measurement.Settings.Data.CreateDataSet()). It is the type of GenericSettings.Data and is
	/// stored with the plugin settings through XmlSerializer, so it stays a plain DataSet with a parameterless
	/// constructor (also used by DataSet.Clone()/Copy(), which create the copy through the runtime type).
	/// </summary>
	public class XDataSet : DataSet
	{
		public XDataSet() : base()
		{
		}

		public XDataSet(string dataSetName) : base(dataSetName)
		{
		}
	}
}
