using System;
using System.Collections;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using System.Xml;
using SourceGrid2;
using SourceGrid2.Cells.Real;
using Daltalix.Common;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Settings;

namespace Daltalix.Measurement.Gui
{
    /// <summary>
    /// The settings grid of every settings panel: a title row per settings group and a row per parameter
    /// (text, list or yes/no editor), a row per form to open (ShowFormHolder), and the parameter and factor
    /// files (DeviceSettings, Params, FFSholder) in a pFactorFiles list under it.
    /// </summary>
    public class pParametersGUI : UserControl
    {
        private Grid gridParameters;
        private pFactorFiles factorFiles;
        private System.ComponentModel.Container components;
        private readonly ResourceManager resources;
        private ArrayList data;
        private string headerCellText;
        private bool ignoreFieldsLock;

        public event ParameterChangedEventHandler ParameterEdited;

        public pParametersGUI()
        {
            resources = Loader.getLanguageResource();
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.gridParameters = new SourceGrid2.Grid();
            this.factorFiles = new pFactorFiles();
            this.SuspendLayout();
            this.gridParameters.Dock = DockStyle.Fill;
            this.gridParameters.AutoSizeMinHeight = 10;
            this.gridParameters.AutoSizeMinWidth = 10;
            this.gridParameters.AutoStretchColumnsToFitWidth = true;
            this.gridParameters.ContextMenuStyle = SourceGrid2.ContextMenuStyle.ColumnResizeWithoutDouble | SourceGrid2.ContextMenuStyle.RowResize;
            this.gridParameters.FocusStyle = SourceGrid2.FocusStyle.None;
            this.gridParameters.GridToolTipActive = true;
            this.gridParameters.Name = "gridParameters";
            this.gridParameters.SpecialKeys = SourceGrid2.GridSpecialKeys.Default;
            this.gridParameters.TabIndex = 0;
            this.factorFiles.Dock = DockStyle.Bottom;
            this.factorFiles.Name = "factorFiles";
            this.factorFiles.TabIndex = 1;
            this.factorFiles.Visible = false;
            this.Controls.Add(this.gridParameters);
            this.Controls.Add(this.factorFiles);
            this.Name = "pParametersGUI";
            this.Size = new Size(250, 300);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// What the grid shows: SettingsGroupWrapper, ShowFormHolder, DeviceSettings, Params and FFSholder objects.
        /// </summary>
        public ArrayList GridData
        {
            get
            {
                if (data == null)
                    data = new ArrayList();
                return data;
            }
            set
            {
                data = value;
                UpdateUI();
            }
        }

        /// <summary>
        /// Text of the title row on top of the grid (none when null or empty).
        /// </summary>
        public string HeaderCellText
        {
            get { return headerCellText; }
            set
            {
                headerCellText = value;
                UpdateUI();
            }
        }

        /// <summary>
        /// Locked parameters and files stay editable.
        /// </summary>
        public bool IgnoreFieldsLock
        {
            get { return ignoreFieldsLock; }
            set { ignoreFieldsLock = value; }
        }

        public void UpdateUI()
        {
            ArrayList rows = new ArrayList();
            ArrayList files = new ArrayList();

            if (!string.IsNullOrEmpty(headerCellText))
                rows.Add(TitleRow(headerCellText));

            foreach (object settings in GridData)
            {
                if (settings == null)
                {
                    Messages.Error(GetText("errSettingsMissing"));
                    Log.log.Fatal("Settings missing in the settings list");
                }
                else if (settings is SettingsGroupWrapper)
                    AddGroupRows(rows, ((SettingsGroupWrapper)settings).WrappedElement);
                else if (settings is ShowFormHolder)
                    rows.Add(FormRow((ShowFormHolder)settings));
                else if (settings is DeviceSettings || settings is Params || settings is FFSholder)
                    files.Add(settings);
            }

            gridParameters.Redim(0, 0);
            gridParameters.Redim(rows.Count, 2);
            for (int r = 0; r < rows.Count; r++)
            {
                Cell[] row = (Cell[])rows[r];
                for (int c = 0; c < row.Length; c++)
                    gridParameters[r, c] = row[c];
            }
            gridParameters.AutoSizeAll();
            gridParameters.StretchColumnsToFitWidth();

            factorFiles.IgnoreFieldsLock = ignoreFieldsLock;
            factorFiles.Visible = files.Count > 0;
            if (files.Count > 0)
                factorFiles.Height = files.Count * 2 * 24 + 4;
            factorFiles.GridData = files;
            if (files.Count > 0)
            {
                // as tall as its rows, then laid out again for that size
                int height = 4;
                foreach (RowInfo row in factorFiles.Grid.Rows)
                    height += row.Height;
                factorFiles.Height = height;
                factorFiles.UpdateUI();
            }
        }

        /// <summary>
        /// A title row for the group and a row per parameter; a child holding further elements (and no Value) is a sub-group.
        /// </summary>
        private void AddGroupRows(ArrayList rows, XmlElement group)
        {
            rows.Add(TitleRow(GetText(group.Name)));
            foreach (XmlNode node in group.ChildNodes)
            {
                XmlElement element = node as XmlElement;
                if (element == null)
                    continue;
                if (element["Value"] == null && element.SelectSingleNode("*") != null)
                {
                    AddGroupRows(rows, element);
                    continue;
                }
                SettingsParameterWrapper parameter = new SettingsParameterWrapper(element);
                if (!parameter.isHidden)
                    rows.Add(ParameterRow(parameter));
            }
        }

        private Cell[] TitleRow(string text)
        {
            SourceGrid2.VisualModels.Common titleVisual = new SourceGrid2.VisualModels.Common(false);
            titleVisual.BackColor = GUIColors.TableTitleCellColor;
            titleVisual.ForeColor = GUIColors.TableTitleCellFontColor;
            titleVisual.TextAlignment = ContentAlignment.MiddleCenter;
            Cell cell = new Cell(text, null, titleVisual);
            cell.ColumnSpan = 2;
            return new Cell[] { cell };
        }

        private Cell[] ParameterRow(SettingsParameterWrapper parameter)
        {
            Cell name = new Cell(GetText(parameter.Name), null, NameVisual());
            name.ToolTipText = GetToolTip(parameter.Name);

            string value = parameter.Value == null ? string.Empty : parameter.Value.ToString();
            bool editable = parameter.isEditable && (!parameter.Locked || ignoreFieldsLock);
            Cell cell;
            if (!editable)
            {
                SourceGrid2.VisualModels.Common lockedVisual = new SourceGrid2.VisualModels.Common(false);
                lockedVisual.BackColor = SystemColors.Control;
                cell = new Cell(value, null, lockedVisual);
            }
            else if (parameter.ValueType == typeof(bool).FullName)
            {
                object[] answers = new object[] { GetText("No"), GetText("Yes") };
                bool isTrue = bool.TrueString.Equals(value, StringComparison.OrdinalIgnoreCase);
                cell = new SourceGrid2.Cells.Real.ComboBox(answers[isTrue ? 1 : 0], typeof(string), answers, true);
                cell.EditableMode = EditableMode.SingleClick;
                cell.Behaviors.Add(new BoolEditBehaviorXML(gridParameters, parameter, answers, OnParameterEdited));
            }
            else if (parameter.Values != null && parameter.Values.Count > 0)
            {
                cell = new SourceGrid2.Cells.Real.ComboBox(value, typeof(string), parameter.Values.ToArray(), !parameter.CustomValues);
                cell.EditableMode = EditableMode.SingleClick;
                cell.Behaviors.Add(new CBEditBehaviorXML(gridParameters, parameter, parameter.Values));
                cell.Behaviors.Add(new EditedBehaviour(this, parameter));
            }
            else
            {
                cell = new Cell(value, typeof(string));
                cell.Behaviors.Add(new ValueEditBehaviorXML(gridParameters, parameter, OnParameterEdited));
            }
            cell.ToolTipText = value;
            return new Cell[] { name, cell };
        }

        private Cell[] FormRow(ShowFormHolder holder)
        {
            SourceGrid2.VisualModels.Common iconVisual = new SourceGrid2.VisualModels.Common(false);
            iconVisual.ImageAlignment = ContentAlignment.MiddleCenter;
            iconVisual.Image = Icons.YELLOWFOLDER;
            Cell open = new Cell("", null, iconVisual);
            open.ToolTipText = GetText("Open");
            open.Behaviors.Add(new ShowFormBehaviour(holder));
            return new Cell[] { new Cell(GetText(holder.Name), null, NameVisual()), open };
        }

        private static SourceGrid2.VisualModels.Common NameVisual()
        {
            SourceGrid2.VisualModels.Common visual = new SourceGrid2.VisualModels.Common(false);
            visual.BackColor = Color.White;
            visual.TextAlignment = ContentAlignment.MiddleLeft;
            return visual;
        }

        private void OnParameterEdited(object sender, ParameterChangedEventArgs e)
        {
            if (ParameterEdited != null)
                ParameterEdited(this, e);
        }

        private string GetText(string key)
        {
            string text = resources.GetString(key);
            return text ?? key;
        }

        private string GetToolTip(string key)
        {
            return resources.GetString(key + "_tooltip") ?? "";
        }

        /// <summary>
        /// Raises ParameterEdited after a list value was written into its parameter.
        /// </summary>
        private class EditedBehaviour : SourceGrid2.BehaviorModels.IBehaviorModel
        {
            private readonly pParametersGUI parent;
            private readonly SettingsParameterWrapper parameter;

            public EditedBehaviour(pParametersGUI parent, SettingsParameterWrapper parameter)
            {
                this.parent = parent;
                this.parameter = parameter;
            }

            public void OnEditEnded(PositionCancelEventArgs e)
            {
                if (!e.Cancel)
                    parent.OnParameterEdited(this, new ParameterChangedEventArgs(parameter));
            }

            public void OnContextMenuPopUp(PositionContextMenuEventArgs e) { }
            public void OnMouseDown(PositionMouseEventArgs e) { }
            public void OnMouseUp(PositionMouseEventArgs e) { }
            public void OnMouseMove(PositionMouseEventArgs e) { }
            public void OnMouseEnter(PositionEventArgs e) { }
            public void OnMouseLeave(PositionEventArgs e) { }
            public void OnKeyUp(PositionKeyEventArgs e) { }
            public void OnKeyDown(PositionKeyEventArgs e) { }
            public void OnKeyPress(PositionKeyPressEventArgs e) { }
            public void OnDoubleClick(PositionEventArgs e) { }
            public void OnClick(PositionEventArgs e) { }
            public void OnFocusLeaving(PositionCancelEventArgs e) { }
            public void OnFocusLeft(PositionEventArgs e) { }
            public void OnFocusEntering(PositionCancelEventArgs e) { }
            public void OnFocusEntered(PositionEventArgs e) { }
            public void OnValueChanged(PositionEventArgs e) { }
            public void OnEditStarting(PositionCancelEventArgs e) { }
            public bool CanReceiveFocus { get { return true; } }
        }

        /// <summary>
        /// Opens the holder's form: beside the program when it asks for its own thread, else as a dialog.
        /// </summary>
        private class ShowFormBehaviour : SourceGrid2.BehaviorModels.IBehaviorModel
        {
            private readonly ShowFormHolder holder;

            public ShowFormBehaviour(ShowFormHolder holder)
            {
                this.holder = holder;
            }

            public void OnClick(PositionEventArgs e)
            {
                if (holder.Form == null || holder.Form.IsDisposed)
                    return;
                if (holder.ShowInNewThread)
                    holder.Form.Show();
                else
                    holder.Form.ShowDialog();
            }

            public void OnContextMenuPopUp(PositionContextMenuEventArgs e) { }
            public void OnMouseDown(PositionMouseEventArgs e) { }
            public void OnMouseUp(PositionMouseEventArgs e) { }
            public void OnMouseMove(PositionMouseEventArgs e) { }
            public void OnMouseEnter(PositionEventArgs e) { }
            public void OnMouseLeave(PositionEventArgs e) { }
            public void OnKeyUp(PositionKeyEventArgs e) { }
            public void OnKeyDown(PositionKeyEventArgs e) { }
            public void OnKeyPress(PositionKeyPressEventArgs e) { }
            public void OnDoubleClick(PositionEventArgs e) { }
            public void OnFocusLeaving(PositionCancelEventArgs e) { }
            public void OnFocusLeft(PositionEventArgs e) { }
            public void OnFocusEntering(PositionCancelEventArgs e) { }
            public void OnFocusEntered(PositionEventArgs e) { }
            public void OnValueChanged(PositionEventArgs e) { }
            public void OnEditStarting(PositionCancelEventArgs e) { }
            public void OnEditEnded(PositionCancelEventArgs e) { }
            public bool CanReceiveFocus { get { return true; } }
        }
    }
}
