using System;
using System.Windows.Forms;
using System.Xml;
using SourceLibrary.Windows.Forms;
using Daltalix.Common;
using Daltalix.Measurement.Settings;

namespace Daltalix.Measurement.Gui
{
  /// <summary>
  /// Constructors of the parameter file dialog: the table of a device's parameters is checked against the
  /// device description (only the columns valid for the device are shown).
  /// </summary>
  public partial class frmParameterFile
  {
    /// <summary>
    /// edit the parameter file of a device
    /// </summary>
    /// <param name="deviceSettings">device whose parameters (and description) are used</param>
    public frmParameterFile(DeviceSettings deviceSettings)
      : this(deviceSettings.Parameters, deviceSettings.Description)
    {
    }

    /// <summary>
    /// edit measurement parameters
    /// </summary>
    /// <param name="settings">measurement parameters</param>
    /// <param name="range">device description the parameters are checked against (null: none)</param>
    public frmParameterFile(Params settings, XmlElement range)
    {
      InitializeComponent();

      resources = Loader.getLanguageResource();

      // the dialog edits a copy: Settings gives it after Ok, null after Cancel
      this.savedSettings = settings;
      this.settings = (Params)settings.Clone();
      this.range = range;
      modified = new ValueWrapper(false);

      menuInsert = new MenuItemImage();
      menuInsert.Click += new EventHandler(menuInsert_Click);
      menuDelete = new MenuItemImage();
      menuDelete.Click += new EventHandler(menuDelete_Click);

      string filter = Localize("ParameterFiles") + " (*.par)|*.par";
      openFileDialog = new OpenFileDialog();
      openFileDialog.Filter = filter;
      openFileDialog.InitialDirectory = this.settings.Dir;
      saveFileDialog = new SaveFileDialog();
      saveFileDialog.Filter = filter;
      saveFileDialog.InitialDirectory = this.settings.Dir;

      grid.KeyDown += new KeyEventHandler(grid_KeyDown);

      UpdateUI();
    }
  }
}
