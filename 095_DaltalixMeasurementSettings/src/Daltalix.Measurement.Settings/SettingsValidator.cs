using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Daltalix.Common;
using Daltalix.Plugins;
using System.Data;
using System.Resources;
using System.Xml;


namespace Daltalix.Measurement.Settings
{
    public class SettingsValidator
    {
        private readonly ResourceManager resourceManager;

        public SettingsValidator()
        {
            resourceManager = Loader.getLanguageResource();
        }

        public Int16 CheckFMCompatibility(DeviceSettings sg, DeviceSettings sa)
        {
            Int16 errCode = 0;
            SettingsParameterWrapper o;

            DeviceDescriptionWrapper sgd = new DeviceDescriptionWrapper(sg.Description);
            DeviceDescriptionWrapper sad = new DeviceDescriptionWrapper(sa.Description);

            errCode = 0;

            // Check Single/Multiple in SA setup
            o = (SettingsParameterWrapper)sad.GetParameter("FrequencyMode");
            if (o != null)
            {
                string saFreqMode = o.Value.ToString();
                if (saFreqMode != null && saFreqMode.Equals("List"))
                    errCode = 1;
            }

            Int16 moduleFreqMode = 0; // assume Single frequency mode

            o = (SettingsParameterWrapper)sgd.GetParameter("FrequencyMode");

            // If no FreqMode parameter then the Transmitter follows the receiver mode
            string sgFreqMode = null;
            if (o != null)
            { 
                sgFreqMode = o.Value.ToString();
            }
            else
            {
                moduleFreqMode = errCode;
            }

            if (sgFreqMode != null && sgFreqMode.Equals("List"))
            {
                // Transmitter is in multi frequency mode
                moduleFreqMode = 1;
            }

            // If mixing
            if (moduleFreqMode != errCode)
            {
                Messages.Error(resourceManager.GetString("errSFMixing"));
                Log.log.Fatal("Can't mix Single/Multi transmitter and receiver. Please correct the settings");
                return -1;
            }

            // Return reference frequency mode
            return moduleFreqMode;
        }

        public bool CheckFR(XmlElement fr)
        {
            if (fr == null)
            {
                return false;
            }

            try
            {
                FrequencyRangeWrapper frequencyRange = new FrequencyRangeWrapper(fr);
                double start = frequencyRange.Start;
                double stop = frequencyRange.Stop;

                if (start > stop)
                {
                    Messages.Error(resourceManager.GetString("errStartFvsStopF"));
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.log.Error("Can't get start/stop frequency from XML: " + ex.Message);
                return false;
            }

            return true;
        }

        public bool CheckMeasurementDataVsFR(GenericPlugin msmnt, XmlElement fr, string errMsmntNotSet, string errFR)
        {
            string msg;
            double start, stop;
            DataSet msmntData;

            if (msmnt == null)
            {
                if (errMsmntNotSet != null)
                {
                    Messages.Error(resourceManager.GetString(errMsmntNotSet));
                }

                return false;
            }

            if (msmnt.getCustomName() == "None")
            {
                Messages.Error(resourceManager.GetString(errMsmntNotSet));
                return false;
            }

            if (fr == null)
            {
                return false;
            }

            try
            {
                FrequencyRangeWrapper frequencyRange = new FrequencyRangeWrapper(fr);
                start = frequencyRange.Start;
                stop = frequencyRange.Stop;
            }
            catch (Exception ex)
            {
                Log.log.Error("Can't get start/stop frequency from XML: " + ex.Message);
                return false;
            }

            msmntData = (DataSet)msmnt.getData();

            if (msmntData == null || msmntData.Tables.Count == 0)
            {
                msg = resourceManager.GetString(errMsmntNotSet) + "\n Data set is empty";

                // Update list of errors
                Messages.Error(msg);
                Log.log.Error(msg);

                return false;
            }

            if (msmntData.Tables.Contains("Positions"))
            {
                foreach (DataRow row in msmntData.Tables["Positions"].Rows)
                {
                    string dSetId = (string)row["id"] + "_r"; // Results
                    if (msmntData.Tables.Contains(dSetId))
                    {
                        DataTable dTable = msmntData.Tables[dSetId];
                        double firstPoint = (double)dTable.Rows[0]["x"];
                        double lastPoint = (double)dTable.Rows[dTable.Rows.Count - 1]["x"];

                        if (firstPoint > start || lastPoint < stop)
                        {  
                            Messages.Error(resourceManager.GetString(errFR));
                            return false;
                        }
                    }
                }
            }
            else
            {
                msg = resourceManager.GetString(errMsmntNotSet) + "\n Positions table is missing in the data set";

                Messages.Error(msg);
                Log.log.Error(msg);
                return false;
            }

            return true;
        }

        public bool CheckMeasurementDataVsFrequencyStep(List<double> msmntData, Params frequencyStep)
        {
            if (msmntData != null && frequencyStep != null)
            {
                XDataTable dataset = frequencyStep.Data;
                if (dataset.Columns.Contains("FrequencyStep"))
                {
                    bool stepValidated = false;
                    foreach (DataRow row in dataset.Rows)
                    {
                        double dtaFrootOne = (double)row[Params.FREQSTART_COL];
                        double dtaFrootTwo = (double)row[Params.FREQSTOP_COL];
                        double dtaStep = (double)row["FrequencyStep"];

                        for (int i = 1; i < msmntData.Count; i++)
                        {
                            double value1 = msmntData[i];
                            double value2 = msmntData[i - 1];
                            if (dtaFrootOne < value1 && value1 <= dtaFrootTwo && dtaFrootOne <= value2 && value2 < dtaFrootTwo)
                            {
                                if (Math.Abs((value1 - value2) - dtaStep) <= Math.Abs(dtaStep) * 1e-9)
                                {
                                    stepValidated = true;
                                }
                                else
                                {
                                    Messages.Error(resourceManager.GetString("errFrequencyStepMismatch"));
                                    return false;
                                }
                            }

                            if (value1 >= dtaFrootTwo)
                            {
                                break;
                            }
                        }
                    }
                    return stepValidated;
                }
                else
                {
                    Messages.Error("Frequency step column is missing in the parameter table.");
                    Log.log.Error("Frequency step column is missing in the parameter table.");
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public void MatchMeasurementDataWithFrequencyStep(List<double> xValues, List<double> yValues, Params frequencyStep)
        {
            MatchMeasurementDataWithFrequencyStep(xValues, yValues, frequencyStep, Double.NegativeInfinity, Double.PositiveInfinity);
        }

        public void MatchMeasurementDataWithFrequencyStep(List<double> xValues, List<double> yValues, Params frequencyStep, double newStart, double newStop)
        {
            if (xValues != null && yValues != null && frequencyStep != null)
            {
                DataTable dtData = new DataTable();
                dtData.Columns.Add(new DataColumn("x", typeof(double)));
                dtData.Columns.Add(new DataColumn("1", typeof(double)));

                double start = xValues.Count > 0 ? xValues[0] : 0d;
                double stop = 0d;

                for (int i = 0; i < xValues.Count; i++)
                {
                    start = Math.Min(start, xValues[i]);
                    stop = Math.Max(stop, xValues[i]);

                    dtData.Rows.Add(xValues[i], yValues[i]);
                }

                FactorsWrapper currentData = new FactorsWrapper(dtData);
               
                if (newStart > start)
                {
                    start = newStart;
                }
                if(newStop < stop)
                {
                    stop =newStop ;
                }

                FrequenciesWrapper frequenciesWrapper = new FrequenciesWrapper(frequencyStep, start, stop);

                xValues.Clear();
                yValues.Clear();
                foreach (double f in frequenciesWrapper.Values)
                {
                    xValues.Add(f);
                    yValues.Add(currentData.GetValueForFrequency(f));
                }
            }
        }

    }
}
