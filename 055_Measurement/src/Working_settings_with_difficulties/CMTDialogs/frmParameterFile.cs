/*
 * Edits a measurement parameter table held in a Params object through a SourceGrid2 grid.
 * refreshGrid rebuilds the grid from the DataTable in Settings.Data and gives each value cell an
 * EditCellBehaviour tied to that table and the shared modified flag. Load and Save move the whole
 * Params object to and from XML ".par" files. Default copies factory values into the current
 * object. Ok validates, and saves first if anything changed, while Cancel sets settings to null
 * before closing. UpdateUI must run after Settings is replaced or reset so that the captions and
 * grid match it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

using SourceGrid2;
using SourceGrid2.Cells.Real;

using SourceLibrary.Windows.Forms;
using SourceLibrary.ComponentModel.Validator;

using Daltalix.Common;
using Daltalix.Measurement.Settings;
using Daltalix.Measurement.MsmntLogic;

using System.Resources;

namespace Daltalix.Measurement.Gui
{
  /// <summary>
  /// Edit measurement parameters settings using this dialog form
  /// </summary>
  public partial class frmParameterFile
  : frmBaseDialog
  {
    #region member variables

    /// <summary>
    /// Visual models are created fresh on each refreshGrid call: titleModel for the header row,
    /// cellModel for normal values and errorModel (red) for cells whose value is NaN.
    /// </summary>
    private SourceGrid2.VisualModels.Common titleModel = null;
    private SourceGrid2.VisualModels.Common cellModel = null;
    private SourceGrid2.VisualModels.Common errorModel = null;
    /// <summary>
    /// String data model with AllowNull false, shared by every value cell and by rows added through
    /// menuInsert_Click.
    /// </summary>
    private SourceGrid2.DataModels.IDataModel dataModel = null;

    private Daltalix.Measurement.Settings.Params settings = null;
    private Daltalix.Measurement.Settings.Params savedSettings = null;
    /// <summary>
    /// parameters for comparison with data from file
    /// </summary>
    private XmlElement range = null;

    private ResourceManager resources;

    private MenuItemImage menuInsert;
    private MenuItemImage menuDelete;

    protected OpenFileDialog openFileDialog;
    protected SaveFileDialog saveFileDialog;

    /// <summary>
    /// Shared flag passed to every EditCellBehaviour; CanClose reads it as a bool to decide whether
    /// to offer a save, and bSave_Click clears it only after a successful write.
    /// </summary>
    private Daltalix.Common.ValueWrapper modified;

    private System.ComponentModel.IContainer components;
    private SourceGrid2.Grid grid;
    private System.Windows.Forms.Label lFileCaption;
    private System.Windows.Forms.Label lFile;
    private System.Windows.Forms.Button bSave;
    private System.Windows.Forms.Button bLoad;
    private System.Windows.Forms.Button bDefault;
    private System.Windows.Forms.Button bCancel;
    private System.Windows.Forms.Button bOk;
    private System.Windows.Forms.Label lMessage;

    #endregion

    #region constructor & destructor

    /// <summary>
    /// edit measurement parameters
    /// </summary>
    /// <param name="settings">measurement parameters</param>
    public frmParameterFile(Params settings)
      : this(settings, null)
    {
      
    }

    protected override void Dispose(bool disposing)
    {

      //Clean up any resources being used.
      if (disposing)
      {
        if (components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }

    #endregion

    #region on event <>

    /// <summary>
    /// Only writes the Control modifier state, key code and key value to the console; it does not
    /// touch the grid or the data.
    /// </summary>
    private void grid_KeyDown(
      Object sender
      , KeyEventArgs e)
    {
      Console.Out.WriteLine(
      e.Control.ToString()
        + " "
        + e.KeyCode
        + " "
        + e.KeyValue);
    }

    /// <summary>
    /// update captions and grid view
    /// </summary>
    public void UpdateUI()
    {
      // The table name serves as a resource key for the window title; Localize falls back to the
      // raw name if it has no translation.
      this.Text = Localize((this.Settings.Data as DataTable).TableName);

      lFile.Text =
        this.Settings.Dir
        + System.IO.Path.DirectorySeparatorChar
        + this.Settings.File;

      bLoad.Text = Localize("Load");
      bOk.Text = Localize("Ok");
      bCancel.Text = Localize("Cancel");
      bSave.Text = Localize("Save");

      menuInsert.Text = Localize("Insert");
      menuDelete.Text = Localize("Delete");

      lMessage.Text = Localize("NoParametersTobeSet");

      // When a range is set and the table fails the consistency check, Cancel and Save are
      // disabled, so Ok, which validates again, is the remaining way to close.
      if (range != null && !this.Settings.CheckParameterTableConsistency(range))
      {
        bCancel.Enabled = false;
        bSave.Enabled = false;
      }
      refreshGrid(this.Settings.Data as DataTable);
    }

    /// <summary>
    /// measurement parameters
    /// </summary>
    public Params Settings
    {
      get
      {
        return settings;
      }
      set
      {
        settings = value;
      }
    }

    /// <summary>
    /// Builds grid row 0 from localized column captions and one grid row per DataRow below it. If
    /// validColumns is null, every column is shown; otherwise only the listed source columns
    /// appear, packed left in source order.
    /// </summary>
    private void refreshGrid(DataTable data)
    {
      if (data == null)
      {
        return;
      }

      List<int> validColumns = this.Settings.GetIndexesOfValidColumns(range);

      titleModel = new SourceGrid2.VisualModels.Common(false);
      titleModel.BackColor = Daltalix.Common.GUIColors.TableTitleCellColor;
      titleModel.ForeColor = Daltalix.Common.GUIColors.TableTitleCellFontColor;
      titleModel.TextAlignment = System.Drawing.ContentAlignment.MiddleCenter;

      cellModel = new SourceGrid2.VisualModels.Common(false);
      cellModel.BackColor = System.Drawing.Color.White;
      cellModel.TextAlignment = System.Drawing.ContentAlignment.MiddleRight;

      errorModel = new SourceGrid2.VisualModels.Common(false);
      errorModel.BackColor = System.Drawing.Color.Red;
      errorModel.TextAlignment = System.Drawing.ContentAlignment.MiddleRight;

      dataModel = SourceGrid2.Utility.CreateDataModel(typeof(string));
      dataModel.AllowNull = false;

      int row = 0;

      grid.Redim(0, 0);

      // The +1 reserves row 0 for the header; the row count comes from Settings.Data, so callers
      // pass that same table as data.
      int rowCount = (this.Settings.Data as DataTable).Rows.Count + 1;
      int columnCount = data.Columns.Count;

      if (validColumns != null)
      {
        columnCount = validColumns.Count;

        // With three or fewer valid columns, for example indexes {0, 2, 5}, the grid is hidden and
        // the file buttons and Ok are disabled. This uncovers lMessage, which sits behind the
        // grid.
        if (columnCount <= 3)
        {
          bLoad.Enabled = false;
          bSave.Enabled = false;
          bDefault.Enabled = false;
          bOk.Enabled = false;
          grid.Visible = false;
          return;
        }
      }

      grid.Redim(rowCount, columnCount);

      // gridColumn maps source columns to packed grid columns; with validColumns {0, 2, 3, 5},
      // source column 0 goes to 0, 2 to 1, 3 to 2 and 5 to 3.
      int gridColumn = -1;
      for (int column = 0; column < data.Columns.Count; column++)
      {
        bool visible = false;
        if (validColumns == null)
        {
          gridColumn = column;
          visible = true;
        }
        else if (validColumns.Contains(column))
        {
          gridColumn++;
          visible = true;
        }

        if (visible)
        {
          grid[row, gridColumn] =
            new SourceGrid2.Cells.Real.Cell(
              Localize(data.Columns[column].Caption),
              (SourceGrid2.DataModels.IDataModel)null,
              titleModel);
        }
      }
      row++;

      foreach (DataRow dataRow in (this.Settings.Data as DataTable).Rows)
      {
        gridColumn = -1;
        for (int column = 0; column < data.Columns.Count; column++)
        {
          bool visible = false;
          if (validColumns == null)
          {
            gridColumn = column;
            visible = true;
          }
          else if (validColumns.Contains(column))
          {
            gridColumn++;
            visible = true;
          }

          if (!visible)
          {
            continue;
          }

          // double.Equals treats NaN as equal to NaN, so a NaN value shows as an empty red cell
          // whose tooltip is the row's column error alone.
          if (!dataRow[column].Equals((Object)double.NaN))
          {
            grid[row, gridColumn] =
              new SourceGrid2.Cells.Real.Cell(
                dataRow[column].ToString(),
                dataModel);
            grid[row, gridColumn].VisualModel = cellModel;
            // Normal cells show the column error text after a localized "ValidValues" prefix,
            // which reads as the allowed range.
            grid[row, gridColumn].ToolTipText =
              Localize("ValidValues")
              + ": "
              + dataRow.GetColumnError(column);
          }
          else
          {
            grid[row, gridColumn] =
              new SourceGrid2.Cells.Real.Cell(
                string.Empty,
                dataModel);
            grid[row, gridColumn].VisualModel = errorModel;
            grid[row, gridColumn].ToolTipText = dataRow.GetColumnError(column);
          }

          // The behaviour receives the source column index, not gridColumn, so edits land in the
          // right DataTable column even when columns are hidden.
          grid[row, gridColumn].Behaviors.Add(
            new EditCellBehaviour(
              grid,
              this.Settings.Data as DataTable,
              column,
              modified));
        }
        row++;
      }

      // The context menu is rebuilt on every refresh because the grid's cells are recreated each
      // time.
      grid.Selection.ContextMenuItems = new SourceGrid2.MenuCollection();
      grid.Selection.ContextMenuItems.Add(menuInsert);
      grid.Selection.ContextMenuItems.Add(menuDelete);

      if (grid.Columns.Count > 0)
      {
        // Column 0 is held at 50 pixels; the other columns are auto-sized and then stretched to
        // the grid width.
        grid.Columns[0].AutoSizeMode = SourceGrid2.AutoSizeMode.None;
        grid.Columns[0].Width = 50;
      }

      grid.AutoSizeAll();
      grid.AutoStretchColumnsToFitWidth = true;
      grid.StretchColumnsToFitWidth();
    }

    #endregion

    #region on event clicked

    #region load data from file

    /// <summary>
    /// load measurement parameters from file
    /// </summary>
    /// <param name="file">name of the file</param>
    public bool loadData(String file)
    {
      bool result = false;

      try
      {
        if(!File.Exists(file))
        {
          Messages.Error(
            Localize("errLoadingFile")
            + ": " + file);
          return false;
        }

        if(!file.EndsWith(".par"))
        {
          file = file + ".par";
        }

        XmlSerializer ser = new XmlSerializer(this.Settings.GetType());
        FileStream fs = new FileStream(file, FileMode.Open);

        Params loaded = (Params)ser.Deserialize(fs);
        fs.Close();

        // On a name mismatch the current Settings stay in place, but result is still set to true,
        // so bLoad_Click refreshes the UI with the old values.
        if(loaded.Name != this.Settings.Name)
        {
          Messages.Error(
            Localize("errLoadFileType"));
        }
        else
        {
          // Replaces the Settings reference entirely, unlike bDefault_Click, which copies into the
          // existing object.
          this.Settings = loaded;
          this.Settings.File = Path.GetFileName(file);
          this.Settings.Dir = Path.GetDirectoryName(file);
        }

        result = true;
      }
      catch (Exception e)
      {
        // Any deserialization or IO exception is reported and turned into a false return.
        Messages.Error(
          Localize("errLoadData")
          + "\n"
          + e.Message);
        return false;
      }
      return result;
    }

    #endregion

    #region save data to file

    /// <summary>
    /// save measurement parameters to file
    /// </summary>
    /// <param name="file"></param>
    public bool saveData(String file)
    {
      bool result;
      try
      {
        // The ".par" extension is appended when missing, so "setup" is written as "setup.par".
        if (!file.EndsWith(".par"))
        {
          file = file + ".par";
        }

        XmlSerializer ser = new XmlSerializer(this.Settings.GetType());
        StreamWriter sw = new StreamWriter(file);
        ser.Serialize(sw, this.Settings);
        sw.Close();

        // File and Dir are updated only after serialization succeeded, so the file label in the
        // form still shows the last good location after a failure.
        this.Settings.File = Path.GetFileName(file);
        this.Settings.Dir = Path.GetDirectoryName(file);

        result = true;
      }
      catch(Exception e)
      {
        Messages.Error(
          Localize("errSaveData")
          + "\n"
          + e.Message);
        return false;
      }
      return result;
      
    }

    #endregion

    private void bLoad_Click(
      Object sender
      , EventArgs e)
    {
      if (openFileDialog.ShowDialog() == DialogResult.OK)
      {
        if (loadData(openFileDialog.FileName))
        {
          UpdateUI();
        }
      }

    }

    private void bDefault_Click(
      Object sender
      , EventArgs e)
    {
      SettingsFactory factory = new SettingsFactory();

      // SetEqualTo copies factory defaults of the same Params type into the current object, which
      // keeps the reference that callers hold.
      this.Settings.SetEqualTo(
        (Params)factory.getSettingsOfType(this.Settings));

      UpdateUI();
    }

    private void bSave_Click(
      Object sender
      , EventArgs e)
    {
      saveFileDialog.FileName = this.Settings.File;
      saveFileDialog.OverwritePrompt = true;

      if (saveFileDialog.ShowDialog() != DialogResult.OK)
      {
        return;
      }

      if (!saveData(saveFileDialog.FileName))
      {
        return;
      }

      modified.Value = false;

      lFile.Text
        = this.Settings.Dir
        + System.IO.Path.DirectorySeparatorChar
        + this.Settings.File;

      // CanClose passes the form itself as sender, so the form closes after saving; a click on the
      // Save button passes bSave and leaves the form open.
      if (sender.Equals(this))
      {
        this.Close();
      }
    }

    private void bOk_Click(
      Object sender
      , EventArgs e)
    {
      if (CanClose())
      {
        this.Close();
      }
    }

    private void bCancel_Click(
      Object sender
      , EventArgs e)
    {
      // Nulling settings lets the caller tell a cancelled dialog from an accepted one through
      // Settings.
      settings = null;
      this.Close();
    }

    /// <summary>
    /// Validation runs first. With unsaved changes, a save dialog is shown before closing.
    /// </summary>
    private bool CanClose()
    {
      if (!ValidateSettings(this.Settings))
      {
        return false;
      }

      if ((bool)modified.Value)
      {
        bSave_Click(this, null);
        return true;
      }
      return true;
    }

    /// <summary>
    /// On a range mismatch, the grid is rebuilt so that NaN cells are redrawn red before false is
    /// returned; otherwise the result comes from CheckParamsFI.
    /// </summary>
    private bool ValidateSettings(Params parameters)
    {
      if (range != null)
      {
        if (!parameters.CheckParameterTableConsistency(range))
        {
          refreshGrid(this.Settings.Data as DataTable);
          return false;
        }
      }

      return parameters.CheckParamsFI();
    }

    private void menuInsert_Click(
    Object sender
    , EventArgs e)
    {
      SourceGrid2.RowInfo[] selectedRows = grid.Selection.SelectedRows;

      if (selectedRows.Length == 0)
      {
        return;
      }

      // Grid row index = table row index + 1 because of the header. Selecting grid row 3 (table
      // row 2) inserts a grid row at 4 and a table row at 3, which is grid row 4.
      int lastSelectedRow = selectedRows[selectedRows.Length - 1].Index;

      ArrayList cells = new ArrayList();
      int columnCount = grid.Columns.Count;
      for (int i = 0;
        i <
        columnCount;
        i++)
      {
        cells.Add(
          new SourceGrid2.Cells.Real.Cell(null, dataModel, cellModel));
      }

      SourceGrid2.Cells.ICellVirtual[] newCells =
        (SourceGrid2.Cells.ICellVirtual[])cells.ToArray(
          typeof(SourceGrid2.Cells.ICellVirtual));

      grid.Rows.Insert(lastSelectedRow + 1, newCells);

      DataRow newRow
        = (this.Settings.Data as DataTable).NewRow();
      (this.Settings.Data as DataTable).Rows.InsertAt(newRow, lastSelectedRow);

      // When a segment column exists, every row is renumbered 1..n so the numbering stays
      // continuous after the insert.
      int segment = 1;
      if ((this.Settings.Data as DataTable).Columns.Contains(
        Params.SEGMENT_COL))
      {
        foreach (DataRow dataRow in (this.Settings.Data as DataTable).Rows)
        {
          dataRow[Params.SEGMENT_COL] = segment++;
        }
      }

      this.refreshGrid((this.Settings.Data as DataTable));

      grid.Rows[lastSelectedRow + 1].Focus();
    }

    private void menuDelete_Click(
    Object sender
    , EventArgs e)
    {
      SourceGrid2.RowInfo[] selectedRows = grid.Selection.SelectedRows;
      int removedRows = 0;
      SourceGrid2.RowInfo rowInfo;

      // Assumes SelectedRows is in ascending order: each earlier removal shifts later table
      // indexes down by one. Grid rows 2 and 4 remove table row 1, then row 4 - 1 - 1 = 2
      // (formerly 3).
      for (int i = 0; i < selectedRows.Length; i++)
      {
        rowInfo = selectedRows[i];

        (this.Settings.Data as DataTable).Rows.RemoveAt(
          rowInfo.Index - removedRows - 1);
        removedRows++;
      }

      for (int i = 0; i < selectedRows.Length; i++)
      {
        rowInfo = selectedRows[i];

        grid.Rows.Remove(rowInfo.Index);
      }

      if (grid.RowsCount > 1)
      {
        grid.Rows[1].Focus();
      }

      int segment = 1;

      // Without a segment column the method returns here, so the grid is not rebuilt after a
      // delete.
      if (!(this.Settings.Data as DataTable).Columns.Contains(
        Params.SEGMENT_COL))
      {
        return;
      }

      foreach (DataRow dataRow in (this.Settings.Data as DataTable).Rows)
      {
        dataRow[Params.SEGMENT_COL] = segment++;
      }
      this.refreshGrid((this.Settings.Data as DataTable));
    }
    #endregion

    /// <summary>
    /// Text from the first "[" on is kept untranslated. "Gain [dB]" looks up "Gain" and returns its
    /// translation plus " [dB]". A key with no resource is returned unchanged.
    /// </summary>
    private String Localize(String e)
    {
      String result = null;
      String suffix = "";
      int bracketPosition;

      bracketPosition = e.IndexOf("[");
      if (bracketPosition == -1)
      {
        result = resources.GetString(e);
        if (result == null)
        {
          result = e;
        }
      }
      else
      {
        suffix = e.Substring(bracketPosition);
        result = resources.GetString(e.Substring(0, bracketPosition).Trim());
        if (result == null)
        {
          result = e.Substring(0, bracketPosition).Trim();
        }
      }

      if (suffix != "")
      {
        result = result + " " + suffix;
      }
      return result;
    }

    /// <summary>
    /// Designer layout. lMessage is added to Controls after the grid, so it lies behind the grid
    /// and shows only when refreshGrid hides the grid.
    /// </summary>
    private void InitializeComponent()
    {
      this.grid = new SourceGrid2.Grid();
      this.lFileCaption = new System.Windows.Forms.Label();
      this.lFile = new System.Windows.Forms.Label();
      this.bSave = new System.Windows.Forms.Button();
      this.bLoad = new System.Windows.Forms.Button();
      this.bDefault = new System.Windows.Forms.Button();
      this.bCancel = new System.Windows.Forms.Button();
      this.bOk = new System.Windows.Forms.Button();
      this.lMessage = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // grid
      // 
      this.grid.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      this.grid.AutoSizeMinHeight = 10;
      this.grid.AutoSizeMinWidth = 10;
      this.grid.AutoStretchColumnsToFitWidth = false;
      this.grid.AutoStretchRowsToFitHeight = false;
      this.grid.BackColor = System.Drawing.SystemColors.Control;
      this.grid.ContextMenuStyle = SourceGrid2.ContextMenuStyle.CellContextMenu;
      this.grid.CustomSort = false;
      this.grid.FocusStyle = SourceGrid2.FocusStyle.None;
      this.grid.GridToolTipActive = true;
      this.grid.Location = new System.Drawing.Point(7, 32);
      this.grid.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
      this.grid.Name = "grid";
      this.grid.Size = new System.Drawing.Size(751, 258);
      this.grid.SpecialKeys = SourceGrid2.GridSpecialKeys.Default;
      this.grid.TabIndex = 0;
      // 
      // lFileCaption
      // 
      this.lFileCaption.AutoSize = true;
      this.lFileCaption.Location = new System.Drawing.Point(3, 11);
      this.lFileCaption.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.lFileCaption.Name = "lFileCaption";
      this.lFileCaption.Size = new System.Drawing.Size(34, 17);
      this.lFileCaption.TabIndex = 1;
      this.lFileCaption.Text = "File:";
      // 
      // lFile
      // 
      this.lFile.AutoSize = true;
      this.lFile.Location = new System.Drawing.Point(40, 11);
      this.lFile.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.lFile.Name = "lFile";
      this.lFile.Size = new System.Drawing.Size(61, 17);
      this.lFile.TabIndex = 2;
      this.lFile.Text = "filename";
      // 
      // bSave
      // 
      this.bSave.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
      this.bSave.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.bSave.Location = new System.Drawing.Point(223, 298);
      this.bSave.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
      this.bSave.Name = "bSave";
      this.bSave.Size = new System.Drawing.Size(100, 31);
      this.bSave.TabIndex = 6;
      this.bSave.Text = "Save";
      this.bSave.UseVisualStyleBackColor = true;
      this.bSave.Click += new System.EventHandler(this.bSave_Click);
      // 
      // bLoad
      // 
      this.bLoad.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
      this.bLoad.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.bLoad.Location = new System.Drawing.Point(7, 298);
      this.bLoad.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
      this.bLoad.Name = "bLoad";
      this.bLoad.Size = new System.Drawing.Size(100, 31);
      this.bLoad.TabIndex = 6;
      this.bLoad.Text = "Load...";
      this.bLoad.UseVisualStyleBackColor = true;
      this.bLoad.Click += new System.EventHandler(this.bLoad_Click);
      // 
      // bDefault
      // 
      this.bDefault.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
      this.bDefault.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.bDefault.Location = new System.Drawing.Point(115, 298);
      this.bDefault.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
      this.bDefault.Name = "bDefault";
      this.bDefault.Size = new System.Drawing.Size(100, 31);
      this.bDefault.TabIndex = 6;
      this.bDefault.Text = "Default";
      this.bDefault.UseVisualStyleBackColor = true;
      this.bDefault.Click += new System.EventHandler(this.bDefault_Click);
      // 
      // bCancel
      // 
      this.bCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
      this.bCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.bCancel.Location = new System.Drawing.Point(657, 298);
      this.bCancel.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
      this.bCancel.Name = "bCancel";
      this.bCancel.Size = new System.Drawing.Size(100, 31);
      this.bCancel.TabIndex = 16;
      this.bCancel.Text = "Cancel";
      this.bCancel.UseVisualStyleBackColor = true;
      this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
      // 
      // bOk
      // 
      this.bOk.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
      this.bOk.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.bOk.Location = new System.Drawing.Point(549, 298);
      this.bOk.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
      this.bOk.Name = "bOk";
      this.bOk.Size = new System.Drawing.Size(100, 31);
      this.bOk.TabIndex = 15;
      this.bOk.Text = "Ok";
      this.bOk.UseVisualStyleBackColor = true;
      this.bOk.Click += new System.EventHandler(this.bOk_Click);
      // 
      // lMessage
      // 
      this.lMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.lMessage.Location = new System.Drawing.Point(7, 151);
      this.lMessage.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.lMessage.Name = "lMessage";
      this.lMessage.Size = new System.Drawing.Size(735, 28);
      this.lMessage.TabIndex = 17;
      this.lMessage.Text = "There are no parameters to be set via Parameter File";
      this.lMessage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      // 
      // frmParameterFile
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(763, 343);
      this.Controls.Add(this.bCancel);
      this.Controls.Add(this.bOk);
      this.Controls.Add(this.bDefault);
      this.Controls.Add(this.bLoad);
      this.Controls.Add(this.bSave);
      this.Controls.Add(this.lFile);
      this.Controls.Add(this.lFileCaption);
      this.Controls.Add(this.grid);
      this.Controls.Add(this.lMessage);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
      this.Location = new System.Drawing.Point(0, 0);
      this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
      this.Name = "frmParameterFile";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "frmFrequencies";
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
