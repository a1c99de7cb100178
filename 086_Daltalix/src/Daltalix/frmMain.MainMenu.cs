/*
 * Builds the form's classic menu bar and its single content area in code. It creates the menu
 * items and nests them into six top-level menus, then attaches click and popup handlers that live
 * elsewhere in this partial class. Finally it fills the form with a docked tab control and hooks
 * the form's lifecycle and keyboard events. Every object is created before any property is set,
 * and layout stays suspended throughout, so the form is laid out once at the end.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Daltalix
{
	public partial class frmMain : Form, Daltalix.Plugins.IBaseApplication, 
		SingleInstancing.ISingleInstanceEnforcer
	{
		/// <summary>
		/// Each call assigns new instances to every menu field, to components and to the form's
		/// Menu, so any reference taken before a repeat call would stop matching what is on screen.
		/// </summary>
		private void BuildMainMenu()
		{
			// The MainMenu is built with this container, so disposing components also disposes the
			// menu.
			components = new Container();
			// The resource manager is keyed to frmMain's type and is only used below to load the
			// form's icon.
			ComponentResourceManager resources = new ComponentResourceManager(typeof(frmMain));
			mainMenu = new MainMenu(components);
			MainMenuItem02 = new MenuItem();
			NewMenuItem = new MenuItem();
			MainMenuItem14 = new MenuItem();
			MainMenuItem21 = new MenuItem();
			SaveAsMenuItem = new MenuItem();
			MainMenuItem27 = new MenuItem();
			MainMenuItem11 = new MenuItem();
			MainMenuItem23 = new MenuItem();
			MainMenuItem10 = new MenuItem();
			MainMenuItem24 = new MenuItem();
			MainMenuItem31 = new MenuItem();
			MainMenuItem16 = new MenuItem();
			MainMenuItem01 = new MenuItem();
			MainMenuItem18 = new MenuItem();
			MainMenuItem29 = new MenuItem();
			MainMenuItem03 = new MenuItem();
			MainMenuItem08 = new MenuItem();
			MainMenuItem32 = new MenuItem();
			MainMenuItem06 = new MenuItem();
			MainMenuItem37 = new MenuItem();
			MainMenuItem34 = new MenuItem();
			MainMenuItem28 = new MenuItem();
			MainMenuItem13 = new MenuItem();
			GermanMenuItem = new MenuItem();
			EnglishMenuItem = new MenuItem();
			HelpMenuItem = new MenuItem();
			MainMenuItem15 = new MenuItem();
			MainMenuItem30 = new MenuItem();
			MainMenuItem25 = new MenuItem();
			RegisterMenuItem = new MenuItem();
			MainMenuItem36 = new MenuItem();
			MainMenuItem20 = new MenuItem();
			MainMenuItem35 = new MenuItem();
			MainMenuItem26 = new MenuItem();
			MainMenuItem38 = new MenuItem();
			MainMenuItem39 = new MenuItem();
			MainMenuItem05 = new MenuItem();
			MainMenuItem12 = new MenuItem();
			tabControl = new TabControlEx();
			MainMenuItem40 = new MenuItem();
			// Pairs with ResumeLayout(false) at the end of the method, which resumes layout
			// without forcing an immediate layout pass.
			this.SuspendLayout();

			// The order of this array sets the left-to-right order of the menu bar; the Index
			// values set below (0 to 5) repeat those positions, so they leave the order unchanged.
			mainMenu.MenuItems.AddRange(new MenuItem[] { MainMenuItem02, MainMenuItem31, MainMenuItem03, MainMenuItem32, MainMenuItem28, HelpMenuItem });

			MainMenuItem02.Index = 0;
			// Nine entries; the ones whose Text is "-" (positions 4, 6 and 8) are drawn by Windows
			// Forms as separator lines rather than clickable items.
			MainMenuItem02.MenuItems.AddRange(new MenuItem[] { NewMenuItem, MainMenuItem14, MainMenuItem21, SaveAsMenuItem, MainMenuItem27, MainMenuItem11, MainMenuItem23, MainMenuItem10, MainMenuItem24 });
			MainMenuItem02.Text = "File";
			// Popup fires every time the File submenu is about to open, so item state can be
			// refreshed just before it is seen; Measurement, Hardware and Tools get the same kind
			// of hook.
			MainMenuItem02.Popup += new EventHandler(UpdateFileMenus);

			NewMenuItem.Index = 0;
			NewMenuItem.Text = "New...";
			NewMenuItem.Click += new EventHandler(OnNewMeasurementClick);

			MainMenuItem14.Index = 1;
			MainMenuItem14.Text = "Open...";
			MainMenuItem14.Click += new EventHandler(OnOpenMeasurementFileClick);

			MainMenuItem21.Index = 2;
			MainMenuItem21.Text = "Save";
			MainMenuItem21.Click += new EventHandler(OnSaveMeasurement);

			SaveAsMenuItem.Index = 3;
			SaveAsMenuItem.Text = "Save as...";
			SaveAsMenuItem.Click += new EventHandler(DisposePlugins);

			MainMenuItem27.Index = 4;
			MainMenuItem27.Text = "-";

			MainMenuItem11.Index = 5;
			MainMenuItem11.Text = "Import...";
			MainMenuItem11.Click += new EventHandler(OnImportMeasurement);

			MainMenuItem23.Index = 6;
			MainMenuItem23.Text = "-";

			MainMenuItem10.Index = 7;
			MainMenuItem10.Text = "Exit";
			MainMenuItem10.Click += new EventHandler(OnFormShown);

			MainMenuItem24.Index = 8;
			MainMenuItem24.Text = "-";

			MainMenuItem31.Index = 1;
			MainMenuItem31.MenuItems.AddRange(new MenuItem[] { MainMenuItem16, MainMenuItem01, MainMenuItem18, MainMenuItem29 });
			MainMenuItem31.Text = "Measurement";
			MainMenuItem31.Popup += new EventHandler(UpdateExportMenus);

			MainMenuItem16.Index = 0;
			MainMenuItem16.Text = "Measurement Info";
			MainMenuItem16.Click += new EventHandler(OnSaveResultsClick);

			MainMenuItem01.Index = 1;
			MainMenuItem01.Text = "-";

			MainMenuItem18.Index = 2;
			MainMenuItem18.Text = "Recalculate Results";
			MainMenuItem18.Click += new EventHandler(OnExportClick);

			MainMenuItem29.Index = 3;
			MainMenuItem29.Text = "Unlock Settings";
			MainMenuItem29.Click += new EventHandler(OnUnlockSettingsClick);

			MainMenuItem03.Index = 2;
			MainMenuItem03.MenuItems.AddRange(new MenuItem[] { MainMenuItem08 });
			MainMenuItem03.Text = "Hardware";
			MainMenuItem03.Popup += new EventHandler(UpdateClearMenu);

			MainMenuItem08.Index = 0;
			MainMenuItem08.Text = "Detect Devices";
			MainMenuItem08.Click += new EventHandler(OnMeasurementTabSelected);

			MainMenuItem32.Index = 3;
			MainMenuItem32.MenuItems.AddRange(new MenuItem[] { MainMenuItem06, MainMenuItem37, MainMenuItem34 });
			MainMenuItem32.Text = "Tools";
			MainMenuItem32.Popup += new EventHandler(UpdateConnectionMenus);

			MainMenuItem06.Index = 0;
			MainMenuItem06.Text = "Create Report";
			MainMenuItem06.Click += new EventHandler(OnRunMeasurementClick);

			MainMenuItem37.Index = 1;
			MainMenuItem37.Text = "Save As (active traces only)";
			MainMenuItem37.Click += new EventHandler(OnCalibrateClick);

			MainMenuItem34.Index = 2;
			MainMenuItem34.Text = "Export Height Scan Data";
			MainMenuItem34.Click += new EventHandler(OnVerifyClick);

			MainMenuItem28.Index = 4;
			MainMenuItem28.MenuItems.AddRange(new MenuItem[] { MainMenuItem13 });
			MainMenuItem28.Text = "Settings";

			MainMenuItem13.Index = 0;
			MainMenuItem13.MenuItems.AddRange(new MenuItem[] { GermanMenuItem, EnglishMenuItem });
			MainMenuItem13.Text = "Language";

			// With RadioCheck set, the checked state shows as a round bullet instead of a tick,
			// and this item starts out as the checked one of the pair.
			GermanMenuItem.Checked = true;
			GermanMenuItem.Index = 0;
			GermanMenuItem.RadioCheck = true;
			GermanMenuItem.Text = "English";
			GermanMenuItem.Click += new EventHandler(OnSwitchToEnglish);

			EnglishMenuItem.Index = 1;
			EnglishMenuItem.RadioCheck = true;
			EnglishMenuItem.Text = "German";
			EnglishMenuItem.Click += new EventHandler(OnSwitchToGermanAustria);

			HelpMenuItem.Index = 5;
			// Twelve entries; MainMenuItem40 sits second, right after Manual, which matches the
			// Index of 1 it is given further down.
			HelpMenuItem.MenuItems.AddRange(new MenuItem[] { MainMenuItem15, MainMenuItem40, MainMenuItem30, MainMenuItem25, RegisterMenuItem, MainMenuItem36, MainMenuItem20, MainMenuItem35, MainMenuItem26, MainMenuItem38, MainMenuItem39, MainMenuItem05 });
			HelpMenuItem.Text = "Help";

			MainMenuItem15.Index = 0;
			MainMenuItem15.Text = "Manual";
			MainMenuItem15.Click += new EventHandler(OpenManual);

			MainMenuItem30.Index = 2;
			MainMenuItem30.Text = "Updates";
			MainMenuItem30.Click += new EventHandler(StartUpdater);

			MainMenuItem25.Index = 3;
			MainMenuItem25.Text = "-";

			RegisterMenuItem.Index = 4;
			RegisterMenuItem.Text = "Register";
			RegisterMenuItem.Click += new EventHandler(ShowRegisterForm);

			MainMenuItem36.Index = 5;
			MainMenuItem36.Text = "ResetApplicationSettings";
			MainMenuItem36.Click += new EventHandler(ResetApplicationSettings);

			MainMenuItem20.Index = 6;
			MainMenuItem20.Text = "SendLogFiles";
			MainMenuItem20.Click += new EventHandler(ShowErrorReport);

			MainMenuItem35.Index = 7;
			MainMenuItem35.Text = "RemoteSupport";
			MainMenuItem35.Click += new EventHandler(OnLaunchQsToolClick);

			MainMenuItem26.Index = 8;
			MainMenuItem26.Text = "-";

			MainMenuItem38.Index = 9;
			MainMenuItem38.Text = "Keyboard Shortcuts";
			MainMenuItem38.Click += new EventHandler(ShowKeyboardShortcuts);

			MainMenuItem39.Index = 10;
			MainMenuItem39.Text = "-";

			MainMenuItem05.Index = 11;
			MainMenuItem05.Text = "About";
			MainMenuItem05.Click += new EventHandler(ShowAboutForm);

			MainMenuItem12.Index = -1;
			MainMenuItem12.Text = "Institute";
			MainMenuItem12.Click += new EventHandler(OnOpenInstitute);

			// Docking to Fill makes the tab control take the whole client area under the menu bar,
			// so the Location and Size set next are overridden once docking applies.
			tabControl.Dock = DockStyle.Fill;
			// OwnerDrawFixed gives every tab header the same size and leaves painting the headers
			// to code instead of the system.
			tabControl.DrawMode = TabDrawMode.OwnerDrawFixed;
			tabControl.Location = new Point(0, 0);
			// The control's Name differs from its field name, so any lookup by name has to use
			// "tabMeasurements".
			tabControl.Name = "tabMeasurements";
			tabControl.SelectedIndex = 0;
			tabControl.Size = new Size(1030, 475);
			tabControl.TabIndex = 0;
			tabControl.TabStop = false;

			MainMenuItem40.Index = 1;
			MainMenuItem40.Text = "Manual Intern";
			MainMenuItem40.Click += new EventHandler(SaveInternalManual);

			// Legacy autoscaling compares this base font size with the actual font to scale the
			// layout.
			this.AutoScaleBaseSize = new Size(5, 13);
			this.ClientSize = new Size(1030, 475);
			this.Controls.Add(tabControl);
			this.Icon = (Icon)resources.GetObject("$this.Icon");
			// KeyPreview routes key presses to the form's KeyDown before the focused child
			// control, so HandleShortcutKey sees shortcuts even while a tab page has focus.
			this.KeyPreview = true;
			// Assigning Menu attaches the menu bar, and the client area shrinks by its height.
			this.Menu = mainMenu;
			this.Name = "frmMain";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Daltalix";
			// Closing is the older cancellable close event, so OnFormClosing can keep the form
			// open by setting Cancel on its arguments.
			this.Closing += new CancelEventHandler(OnFormClosing);
			this.Load += new EventHandler(OnFormLoad);
			this.KeyDown += new KeyEventHandler(HandleShortcutKey);
			this.Resize += new EventHandler(OnFormResize);
			this.ResumeLayout(false);
		}
	}
}
