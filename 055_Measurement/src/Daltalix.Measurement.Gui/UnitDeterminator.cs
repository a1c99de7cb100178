/*
 * Returns the single yunit shared by a list of trace rows. It returns an empty string for a null
 * or empty list, or when the units differ.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Daltalix.Measurement.Gui
{
    public class UnitDeterminator
    {
        public static string determineUnit(List<DataRow> tracesRows)
        {
            if(tracesRows != null && tracesRows.Count > 0)
            {
                // считаем, что в наборе трасс  есть только одна единица измерения (например, А)
                bool bOneOrNotOneUnit = true;

                string strResultUnit = string.Empty;

                foreach(DataRow row in tracesRows)
                {
                    string strUnit = (string)row["yunit"];

                    // Empty units before the first non-empty one are skipped, so "", "A" gives
                    // "A", but "A", "" is a mismatch.
                    if(strResultUnit.Equals(string.Empty))
                        strResultUnit = strUnit;
                    else
                        bOneOrNotOneUnit = bOneOrNotOneUnit && (strUnit == strResultUnit);
                }

                if(bOneOrNotOneUnit)
                    return strResultUnit;
            }

            return string.Empty;
        }
    }
}
