/*
 * Points the inherited frequency lookup at a protective attenuator table. wrappData finds a table
 * named by one of the static suffixes plus "_r" and stores it in factorsTable. It then sets
 * traceNo from that table's single default row in the Results table. The chosen name is kept in
 * factorsDataSetId between calls, so later datasets are checked against it rather than searched
 * again. A null dataset, no matching table, or anything other than one default row throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Daltalix.Common;
using System.Data;
using Daltalix.Plugins;
using log4net;

namespace Daltalix.Measurement.Settings
{
    public partial class ProtectiveAttenuatorWrapper : FactorsWrapper
    {
        /// <summary>
        /// Candidate table name stems, checked in list order; shared by all instances and filled
        /// once by the static constructor.
        /// </summary>
        private static List<string> factorsDataSetSuffixes;

        private string factorsDataSetId = null;
        
        static ProtectiveAttenuatorWrapper()
        {
            factorsDataSetSuffixes = new List<string>();
            
            factorsDataSetSuffixes.Add("CL");
            factorsDataSetSuffixes.Add("Measurement");
        }

        /// <summary>
        /// Wraps protective attenuator data
        /// </summary>
        /// <param name="paDataset">dataset in format Data.GenericMicrowaveDataSet</param>
        protected void wrappData(DataSet paDataset)
        {
            if (paDataset != null)
            {
                if (factorsDataSetId == null)
                {
                    // The loop does not stop on a match, so when both "CL_r" and "Measurement_r"
                    // exist, the later one, "Measurement_r", is kept.
                    foreach (string s in factorsDataSetSuffixes)
                    {
                        if (paDataset.Tables.Contains(s + "_r"))
                        {
                            factorsDataSetId = s + "_r";
                        }
                    }
                }
                else if (!paDataset.Tables.Contains(factorsDataSetId))
                {
                    // Clearing the name here makes this call throw below without searching; the
                    // next call then starts a fresh search.
                    factorsDataSetId = null;
                }

                if (factorsDataSetId == null)
                {
                    throw new Exception(resourceManager.GetString("errProtectiveAtteuatorPosMissing"));
                }

                factorsTable = (DataTable)paDataset.Tables[factorsDataSetId];

                DataRow[] defaultResultRow = paDataset.Tables["Results"].Select("id = '" + factorsDataSetId + "' AND default = True");
                
                if (defaultResultRow.Length == 1)
                {
                    traceNo = (int)defaultResultRow[0]["no"];
                }
                else
                {
                    string errMsg = "Protective attenuator position measurement doesn't contains default trace!";
                    Log.log.Fatal(errMsg);

                    throw new Exception(resourceManager.GetString("errProtectiveAtteuatorPosMissing"));
                }
                
            }
            else
            {
                Log.log.Error("Protective attenuator data are not set in the constructor");
                throw new Exception("Protective attenuator data are not set in the constructor");
            }
        }



        
    }
}
