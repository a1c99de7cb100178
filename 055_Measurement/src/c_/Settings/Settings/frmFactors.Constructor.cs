using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using ZedGraph;
using Daltalix.Common;
using Daltalix.Measurement.Settings;
using Daltalix.Plugins;

namespace Daltalix.Measurement.Gui
{
    /// <summary>
    /// Constructor and data chart of the factor file dialog. The dialog edits a copy of the holder's factor
    /// measurement; Ok copies it into the original.
    /// </summary>
    public partial class frmFactors
    {
        private static readonly Color[] curveColors = { Color.Blue, Color.Red, Color.Green, Color.Black, Color.Magenta, Color.DarkOrange };

        public frmFactors(FFSholder holder)
        {
            InitializeComponent();

            rm = Loader.getLanguageResource();
            pSettings = holder;
            pOriginalPlugin = holder.getGenericMeasurement();
            pTitle = pOriginalPlugin.getName();

            string filter = rm.GetString("MSMNTFiles") + " (*.cmf)|*.cmf";
            openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = filter;
            saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = filter;
            importFileDialog = new OpenFileDialog();

            GenericPlugin copy = (GenericPlugin)pOriginalPlugin.Clone();
            copy.setRecentSaveFile(pOriginalPlugin.getRecentSaveFile());
            Settings = copy;
        }

        /// <summary>
        /// Draws one curve per result shown in the data grid (the default results) on the chart tab.
        /// </summary>
        private void DrawDataChart()
        {
            GraphPane pane = zedGraphFactorData.GraphPane;
            pane.CurveList.Clear();
            pane.Title.Text = GetLocalizedText(pTitle);
            pane.XAxis.MajorGrid.IsVisible = true;
            pane.YAxis.MajorGrid.IsVisible = true;
            pane.YAxis.Title.Text = pYUnit == null ? string.Empty : "[" + pYUnit + "]";

            DataSet data = Settings.Settings.Data;
            if (data != null && data.Tables.Contains("Results"))
            {
                foreach (DataRow result in data.Tables["Results"].Rows)
                {
                    string id = result["id"].ToString();
                    string column = result["no"].ToString();
                    if (!(bool)result["default"] || !data.Tables.Contains(id) || !data.Tables[id].Columns.Contains(column))
                        continue;

                    PointPairList points = new PointPairList();
                    foreach (DataRow row in data.Tables[id].Rows)
                    {
                        if (!row.IsNull("x") && !row.IsNull(column))
                            points.Add(Convert.ToDouble(row["x"]), Convert.ToDouble(row[column]));
                    }
                    pane.AddCurve(id.TrimEnd("_r".ToCharArray()), points, curveColors[pane.CurveList.Count % curveColors.Length], SymbolType.None);
                }
            }

            zedGraphFactorData.AxisChange();
            SetXAxisTitle(pane);
            zedGraphFactorData.Invalidate();
        }
    }
}
