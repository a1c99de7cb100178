/*
 * Binds the wrapper to one antenna factor position in a measurement data set: the table named by
 * afPositionId becomes factorsTable, and the single default Results row for that id supplies
 * traceNo. Missing input raises an exception with a localized message.
 */
using System;
using System.Linq;
using System.Text;
using Daltalix.Common;
using System.Windows.Forms;
using System.Data;

namespace Daltalix.Measurement.Settings
{
    public partial class AFWrapper : FactorsWrapper 
    {
        /// <summary>
        /// Used both as the table name and as the id matched in the Results table.
        /// </summary>
        private string afPositionId;

        private void init(DataSet msmnt)
        {
            if (msmnt != null)
            {
                if (msmnt.Tables.Contains(afPositionId))
                {
                    factorsTable = (DataTable)msmnt.Tables[afPositionId];

                    // Doubles quotes so an id like a'b becomes a''b inside the quoted filter.
                    string filterId = (afPositionId ?? string.Empty).Replace("'", "''");
                    DataRow[] onePosition = ((DataTable)msmnt.Tables["Results"]).Select("id = '" + filterId + "' AND default = True");
                    // Zero or several default rows both fail.
                    if (onePosition.Length == 1)
                    {
                        // The cast expects the no column to hold int values.
                        traceNo = (int)onePosition[0]["no"];
                    }
                    else
                    {
                        string msg = "Antenna factor measurement doesn't contains default trace!";
                        Log.log.Fatal(msg);
                        throw new Exception(resourceManager.GetString("errAfPosMissing"));
                    }
                }
                else
                {
                    throw new Exception(resourceManager.GetString("errAfPosMissing") + ": " + afPositionId);
                }
            }
            else
            {
                throw new Exception(resourceManager.GetString("errAfNotSet"));
            }
        }
    }
}
