/*
 * Shows cable loss measurement results next to the base measurement chart. It titles both charts
 * from resources, or from the measurement description in the plugin settings, and redraws the
 * monitor, measurement and results charts from the settings' data set and frequency range. Until
 * PluginRoot is assigned, each read of Settings returns a new default PluginSettings, which is
 * what the constructor's UpdateUI call reads.
 */
using System;
using System.Data;
using log4net;
using ZedGraph;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Daltalix.Plugins;
using Daltalix.Common;
using Daltalix.Measurement.Gui;
using Daltalix.Measurement.Settings;
using Daltalix.Measurement.Settings.settingswrappers;

using System.Xml;

namespace Daltalix.Measurement.Plugins.CableLoss
{
	public class pChart : pChartBase
	{
		protected ResultsChartCreator resultsChartCreator;

		public pChart()
		{
			// enable position names as a default setting
			measurementChartCreator.ShowPositionNames = true;
			// The results creator gets this window so it can draw into its results graph and tab.
			resultsChartCreator = new ResultsChartCreator(this);

			UpdateUI();
		}

		/// <summary>
		/// The setter also hands the root to the traces table so that table can read parameters
		/// from it.
		/// </summary>
		public frmCableLoss PluginRoot
		{
			set
			{
				pluginRoot = value;
				
                // pass plugin root to traces data view (to retrieve parameters from root gadget)
				tracesDataPanel1.PluginRoot = value;
			}
			get
			{
				return (frmCableLoss)pluginRoot;
			}
		}

		public PluginSettings Settings
		{
			get
			{
				if ( PluginRoot == null )
					return new PluginSettings();
				return (PluginSettings)PluginRoot.Settings;
			}
		}

		public override List<DataTable> MetaDataTables 
		{ 
			get 
			{ 
                // Only the Traces and Results tables are exposed; a name missing from the data set
                // yields a null entry in the list.
                DataSet ds = Settings.Data;
                // the measurement data
                return new List<DataTable>
                {
                    ds.Tables["Traces"],
                    ds.Tables["Results"]
                };
			}
        }

		public override void UpdateUI()
		{
			base.UpdateUI();

			tabResults.Text = resourceManager.GetString("Results");

            // set location of window
			Location = Settings.WindowLocation;

			Text = resourceManager.GetString("Results");

            // default custom name from resources
            if (Settings.CustomName == null)
            {
                Settings.CustomName = resourceManager.GetString("Results");
            }

			ResultsGraphControl.GraphPane.Title.Text = resourceManager.GetString("Results");

            ResultsGraphControl.GraphPane.YAxis.Title.Text =
                resourceManager.GetString("Attenuation") + " [dB]";

            // chart title from settings file
			string title = null;
			// The description title replaces the resource title on both graphs only when it is
			// non-null and non-empty.
			MeasurementDescriptionWrapper mw = new MeasurementDescriptionWrapper((XmlElement)Settings.Description);
            if (mw.Title != null && mw.Title.Value != null && mw.Title.Value != string.Empty)
            {
                title = mw.Title.Value.ToString();
            }
            if (title != null)
            {
                zedGraphMeasurement.GraphPane.Title.Text = title;
                ResultsGraphControl.GraphPane.Title.Text = title;
            }
		}

		public override void DrawChart(string specific_posid, ArrayList posIDs)
		{
			try
			{
				// The range's start and stop seed the monitor arguments, and the same range is
				// passed to the measurement and results charts.
				FrequencyRangeWrapper fr = new FrequencyRangeWrapper((XmlElement)Settings.MeasurementSettings.FrequencyRange);

				IntermediateDataEventArgs idea = new IntermediateDataEventArgs();
				idea.StartFrequency = fr.Start;
				idea.StopFrequency = fr.Stop;
				DrawChartMonitor(idea);
				DrawChartMeasurement(specific_posid, posIDs, Settings.Data, fr, LockZoom);
				// No limit table is passed here, so the results chart is drawn without limit data.
				DrawResultsChart(specific_posid, posIDs, Settings.Data, fr, null);
			}
			catch(Exception err)
			{
				// An exception stops the remaining draws; it is logged and shown instead of being
				// rethrown.
				Log.log.Error("Draw chart error", err);
				Messages.Error(err.Message);
			}
		}

		public void DrawResultsChart(string specific_posid, ArrayList posIDs, DataSet dataset, FrequencyRangeWrapper fr, DataTable limitData)
		{
			resultsChartCreator.DrawChart(specific_posid, posIDs, dataset, fr, limitData, LockZoom);

			// Tab visibility is set before the selected-tab check, so the legend and traces table
			// refresh only when the results tab is showing.
			SetResultsTabVisibility();

			if ( tabControlCharts.SelectedTab == tabResults )
			{
				legendPanel.DrawLegend(chartDataInfosResults, this);
				tracesDataPanel1.FillTable(chartDataInfosResults, ResultsData);
			}
		}

	}
}
