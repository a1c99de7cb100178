using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;
using Daltalix.Common;

namespace Daltalix.Hardware.Communication
{
/// <summary>
/// Asks for the address of a device (e.g. GPIB0::20::INSTR): one of the driver's addresses or a typed one.
/// </summary>
public class frmDeviceAddress : Form
{
  public frmDeviceAddress()
  {
    resourceManager = (ResourceManager) Loader.getLanguageResource();
    InitializeComponent();
  }

  // The address chosen; the current address when the dialog was cancelled
  public string DeviceAddress
  {
    get
    {
      return deviceAddress_;
    }
  }

  // Shows the dialog (modal) for the driver, offering its addresses, with the current address chosen
  public void Show(string driver, List<string> values, string current)
  {
    deviceAddress_ = current;
    Text = (string) resourceManager.GetString("Address") + " - " + driver;
    lAddress.Text = (string) resourceManager.GetString("Address") + ":";
    bOk.Text = (string) resourceManager.GetString("Ok");
    bCancel.Text = (string) resourceManager.GetString("Cancel");
    cbAddress.Items.Clear();
    if (values != null)
      cbAddress.Items.AddRange(values.ToArray());
    cbAddress.Text = current;
    if (ShowDialog() == DialogResult.OK && cbAddress.Text.Trim().Length > 0)
      deviceAddress_ = cbAddress.Text.Trim();
  }

  private void InitializeComponent()
  {
    lAddress = new Label();
    cbAddress = new ComboBox();
    bOk = new Button();
    bCancel = new Button();
    SuspendLayout();
    lAddress.Location = new Point(8, 12);
    lAddress.Name = "lAddress";
    lAddress.Size = new Size(80, 20);
    cbAddress.Location = new Point(92, 9);
    cbAddress.Name = "cbAddress";
    cbAddress.Size = new Size(220, 21);
    cbAddress.TabIndex = 0;
    bOk.DialogResult = DialogResult.OK;
    bOk.Location = new Point(156, 40);
    bOk.Name = "bOk";
    bOk.Size = new Size(75, 25);
    bOk.TabIndex = 1;
    bCancel.DialogResult = DialogResult.Cancel;
    bCancel.Location = new Point(237, 40);
    bCancel.Name = "bCancel";
    bCancel.Size = new Size(75, 25);
    bCancel.TabIndex = 2;
    AcceptButton = bOk;
    CancelButton = bCancel;
    ClientSize = new Size(320, 73);
    Controls.Add(lAddress);
    Controls.Add(cbAddress);
    Controls.Add(bOk);
    Controls.Add(bCancel);
    FormBorderStyle = FormBorderStyle.FixedToolWindow;
    Name = "frmDeviceAddress";
    StartPosition = FormStartPosition.CenterParent;
    ResumeLayout(false);
  }

  private readonly ResourceManager resourceManager;
  private string deviceAddress_;
  private Label lAddress;
  private ComboBox cbAddress;
  private Button bOk;
  private Button bCancel;
}
}
