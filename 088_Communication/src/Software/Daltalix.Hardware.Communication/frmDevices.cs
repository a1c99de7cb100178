/*
 * Shows detected devices in a five-column list view with localized captions. The constructor loads
 * the language resources, builds the controls, starts with an empty device list and then applies
 * captions through UpdateUI, so resourceManager must be set before UpdateUI runs. Refresh calls
 * DetectDevices, which asks HardwareWorker.SearchForDevices for devices and assigns them to
 * Devices, whose setter rebuilds the list rows; Ok closes the form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;
using Daltalix.Common;

namespace Daltalix.Hardware.Communication
{
public class frmDevices : Form
{
  // Constructor
  public frmDevices()
  {
    resourceManager = (ResourceManager) Loader.getLanguageResource();
    InitializeComponent();
    // Assigned to the field, not the property, so the list view is left empty here.
    devices_ = new List<DeviceInfo>();
    UpdateUI();
  }

  public List<DeviceInfo> Devices
  {
    get
    {
      return devices_;
    }
    set
    {
      // Получаем перечень устройств и добавляем их в список
      if (value == null)
        devices_ = new List<DeviceInfo>();
      else
        devices_ = value;
      // Cleared first so each assignment replaces the rows instead of appending to them.
      listDevices.Items.Clear();
      foreach (DeviceInfo device in devices_)
      {
        // Cell order must match columnHeader1 to columnHeader5: manufacturer, model, version,
        // interface, address.
        listDevices.Items.Add(new ListViewItem(new string[]{device.Manufacturer,
          device.Model, device.Version, device.Interface, device.Address}));
      }
      // Выравниваем колонки
      listDevices.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);
    }
  }

  // Language loading
  public void UpdateUI()
  {
    // These captions replace the designer defaults such as "close" and "refresh" set in
    // InitializeComponent.
    Text = (string) resourceManager.GetString("Devices");
    bOk.Text = (string) resourceManager.GetString("Ok");
    bRefresh.Text = (string) resourceManager.GetString("Refresh");
    columnHeader1.Text = (string) resourceManager.GetString("Manufacturer");
    columnHeader2.Text = (string) resourceManager.GetString("Model");
    columnHeader3.Text = (string) resourceManager.GetString("Version");
    columnHeader4.Text = (string) resourceManager.GetString("Interface");
    columnHeader5.Text = (string) resourceManager.GetString("Address");
  }

  private void bOk_Click(object sender, EventArgs e)
  {
    Close();
  }

  private void bRefresh_Click(object sender, EventArgs e)
  {
    // Ищем устройства
    DetectDevices();
  }

  // Главный метод класса - поиск устройств на шине
  public List<DeviceInfo> DetectDevices()
  {
    // Going through the property also rebuilds the list view, and a null result becomes an empty
    // list.
    Devices = HardwareWorker.SearchForDevices();
    return Devices;
  }
  
  protected override void Dispose(bool disposing)
  {
    if (disposing)
    {
      if (components != null)
        components.Dispose();
      
    }
    base.Dispose(disposing);
  }

  #region Windows Form Designer generated code
  /// <summary>
  /// Required method for Designer support - do not modify
  /// the contents of this method with the code editor.
  /// </summary>
  private void InitializeComponent()
  {
    listDevices = new System.Windows.Forms.ListView();
    columnHeader1 = new System.Windows.Forms.ColumnHeader();
    columnHeader2 = new System.Windows.Forms.ColumnHeader();
    columnHeader3 = new System.Windows.Forms.ColumnHeader();
    columnHeader4 = new System.Windows.Forms.ColumnHeader();
    columnHeader5 = new System.Windows.Forms.ColumnHeader();
    bOk = new System.Windows.Forms.Button();
    bRefresh = new System.Windows.Forms.Button();
    SuspendLayout();
    // 
    // listDevices
    // 
    listDevices.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
    | System.Windows.Forms.AnchorStyles.Left) 
    | System.Windows.Forms.AnchorStyles.Right));
    listDevices.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
    columnHeader1,columnHeader2,columnHeader3,columnHeader4,
    columnHeader5});
    listDevices.Location = new System.Drawing.Point(-1, -2);
    listDevices.Name = "listDevices";
    listDevices.Size = new System.Drawing.Size(396, 124);
    listDevices.TabIndex = 0;
    listDevices.UseCompatibleStateImageBehavior = false;
    listDevices.View = System.Windows.Forms.View.Details;
    // 
    // columnHeader1
    // 
    columnHeader1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
    // 
    // columnHeader3
    // 
    columnHeader3.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
    // 
    // columnHeader4
    // 
    columnHeader4.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
    // 
    // columnHeader5
    // 
    columnHeader5.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
    // 
    // bOk
    // 
    bOk.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
    bOk.Location = new System.Drawing.Point(308, 131);
    bOk.Name = "bOk";
    bOk.Size = new System.Drawing.Size(75, 23);
    bOk.TabIndex = 1;
    bOk.Text = "close";
    bOk.UseVisualStyleBackColor = true;
    bOk.Click += new System.EventHandler(bOk_Click);
    // 
    // bRefresh
    // 
    bRefresh.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
    bRefresh.Location = new System.Drawing.Point(12, 131);
    bRefresh.Name = "bRefresh";
    bRefresh.Size = new System.Drawing.Size(75, 23);
    bRefresh.TabIndex = 2;
    bRefresh.Text = "refresh";
    bRefresh.UseVisualStyleBackColor = true;
    bRefresh.Click += new System.EventHandler(bRefresh_Click);
    // 
    // frmDevices
    // 
    AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
    AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
    ClientSize = new System.Drawing.Size(395, 163);
    Controls.Add(bRefresh);
    Controls.Add(bOk);
    Controls.Add(listDevices);
    FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
    Name = "frmDevices";
    StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
    Text = "devices";
    ResumeLayout(false);
  }
  #endregion
  
  #region Fields
  private List<DeviceInfo> devices_;
  protected ResourceManager resourceManager;
  private IContainer components = null;
  private System.Windows.Forms.ListView listDevices;
  private System.Windows.Forms.ColumnHeader columnHeader1;
  private System.Windows.Forms.Button bOk;
  private System.Windows.Forms.Button bRefresh;
  private System.Windows.Forms.ColumnHeader columnHeader2;
  private System.Windows.Forms.ColumnHeader columnHeader3;
  private System.Windows.Forms.ColumnHeader columnHeader4;
  private System.Windows.Forms.ColumnHeader columnHeader5;
  #endregion
}
}
