/*
 * Selects the antenna factor table that the inherited frequency lookup reads. It builds the table
 * name from the plugin suffix plus factorSuffix and stores that table in factorsTable. It then
 * sets traceNo, the column the lookup reads values from, using the one default row for that table
 * in the Results table. Missing input, a missing table or no unique default row each throw an
 * exception with a localized message.
 */
using System;
using System.Linq;
using System.Text;

using Daltalix.Common;
using Daltalix.Plugins;
using System.Data;
using log4net;

namespace Daltalix.Measurement.Settings
{
    public partial class DAFWrapper : FactorsWrapper
    {
        private string factorSuffix;

        /// <summary>
        /// Wraps antenna factor data
        /// </summary>
        /// <param name="d">dataset in format Data.RPMeasuredDataSet</param>
        /// <param name="plugin_suffix">suffix of antenna plugin</param>
        void wrappData(DataSet d, String plugin_suffix)
        {
            if (d != null && plugin_suffix != null)
            {
                // The suffix needs at least two characters, and only the first is upper-cased, so
                // a suffix starting "xy" gives the prefix "Xy".
                char[] chars = plugin_suffix.ToCharArray();

                //get dataset id prefix
                string pluginPrefix = chars[0].ToString().ToUpper() + chars[1].ToString();

                if (d.Tables.Contains(pluginPrefix + factorSuffix))
                {
                    factorsTable = (DataTable)d.Tables[pluginPrefix + factorSuffix];

                    DataRow[] defaultResultRow = d.Tables["Results"].Select("id = '" + pluginPrefix + factorSuffix + "' AND default = True");

                    // Zero matches and several matches both throw, so Results must mark exactly
                    // one default trace for this table; its "no" value becomes the column index
                    // that the lookup reads.
                    if (defaultResultRow.Length == 1)
                    {
                        traceNo = (int)defaultResultRow[0]["no"];
                    }
                    else
                    {
                        string errMsg = "Daf position measurement doesn't contains default trace!";
                        Log.log.Fatal(errMsg);

                        throw new Exception(resourceManager.GetString("errDafPosMissing"));
                    }

                }
                else
                {
                    throw new Exception(resourceManager.GetString("errDafPosMissing") + ": " + pluginPrefix);
                }

            }
            else
            {
                throw new Exception(resourceManager.GetString("errDafNotSet"));
            }
        }


    }
}
