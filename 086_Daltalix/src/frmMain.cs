/*
 * Main window and entry point of a single-instance Windows Forms application. The static
 * constructor builds every folder path from the executable's folder and the user's
 * application-data folder, then creates those folders. Main reads command-line switches and then
 * does one of two things: as the first instance it runs the form, and otherwise it passes a
 * pending file to the instance already running. The constructor sets up the pools, the language
 * resources and the menus, then subscribes to messages from later instances. Messages that arrive
 * off the UI thread are marshalled onto it with Invoke.
 */
using SingleInstance;
using SingleInstancing;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;

using Daltalix.Common;
using Daltalix.Plugins;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Common;

namespace Daltalix
{
  public partial class frmMain : Form, IBaseApplication, ISingleInstanceEnforcer
  {
    /// <summary>
    /// Static because Main sets it before any form exists; it stays null when no argument ends in
    /// "cmf".
    /// </summary>
    private static string pendingFile;
    private readonly Hashtable cultureNames;
    private readonly ResourceManager resourceManager;
    private BaseApplicationProperties applicationProperties;
    private IContainer components;
    private DeviceDriverPool driverPool;
    private List<IMeasurement> measurementList;
    private bool hasSavedSession;
    private MainMenu mainMenu;
    private MenuItem MainMenuItem01;
    private MenuItem MainMenuItem02;
    private MenuItem MainMenuItem03;
    private MenuItem NewMenuItem;
    private MenuItem MainMenuItem05;
    private MenuItem MainMenuItem06;
    private MenuItem EnglishMenuItem;
    private MenuItem MainMenuItem08;
    private MenuItem GermanMenuItem;
    private MenuItem MainMenuItem10;
    private MenuItem MainMenuItem11;
    private MenuItem MainMenuItem12;
    private MenuItem MainMenuItem13;
    private MenuItem MainMenuItem14;
    private MenuItem MainMenuItem15;
    private MenuItem MainMenuItem16;
    private MenuItem SaveAsMenuItem;
    private MenuItem MainMenuItem18;
    private MenuItem HelpMenuItem;
    private MenuItem MainMenuItem20;
    private MenuItem MainMenuItem21;
    private MenuItem RegisterMenuItem;
    private MenuItem MainMenuItem23;
    private MenuItem MainMenuItem24;
    private MenuItem MainMenuItem25;
    private MenuItem MainMenuItem26;
    private MenuItem MainMenuItem27;
    private MenuItem MainMenuItem28;
    private MenuItem MainMenuItem29;
    private MenuItem MainMenuItem30;
    private MenuItem MainMenuItem31;
    private MenuItem MainMenuItem32;
    private PluginsPool pluginsPool;
    private MenuItem MainMenuItem34;
    private MenuItem MainMenuItem35;
    private MenuItem MainMenuItem36;
    private MenuItem MainMenuItem37;
    private MenuItem MainMenuItem38;
    private MenuItem MainMenuItem39;
    private MenuItem MainMenuItem40;
    private TabControlEx tabControl;
    private MeasurementDataCopyObject measurementDataCopy;

    [MethodImpl(MethodImplOptions.NoInlining)]
    static frmMain()
    {
      // Each directory path ends with a separator, so later lines can append file or folder names
      // by plain concatenation.
      Paths.WORKING_DIR = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar;
      Paths.MEASUREMENTS_DIR = Path.Combine(Paths.WORKING_DIR, "measurement") + Path.DirectorySeparatorChar;
      Paths.DRIVERS_DIR = Path.Combine(Paths.WORKING_DIR, "drivers") + Path.DirectorySeparatorChar;
      Paths.APPLICATIONDATA_DIR = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar + "Daltalix 10" + Path.DirectorySeparatorChar;
      Paths.SESSION_DIR = Path.Combine(Paths.APPLICATIONDATA_DIR, "session") + Path.DirectorySeparatorChar;
      Paths.DEVICESETTINGS_SESSION_DIR = Path.Combine(Paths.SESSION_DIR, "devicesettings") + Path.DirectorySeparatorChar;
      // Combines with the field's own earlier value, so LOGFILES_DIR must already hold a relative
      // folder name; the result has no trailing separator, which is why the log file name is
      // joined with an explicit one below.
      Paths.LOGFILES_DIR = Path.Combine(Paths.APPLICATIONDATA_DIR, Paths.LOGFILES_DIR);
      Paths.RECENTLYSAVED_DIR = Path.Combine(Paths.SESSION_DIR, "recentlysaved") + Path.DirectorySeparatorChar;
      Paths.LOGFILE = Paths.LOGFILES_DIR + Path.DirectorySeparatorChar + Paths.LOGFILE;
      Paths.APPPROPERTIESFILE = Paths.SESSION_DIR + Path.DirectorySeparatorChar + "appprops.dat";
      // APPLICATIONDATA_DIR already ends with a separator, so the registration file name is
      // appended directly.
      Paths.REGISTRATIONFILE = Paths.APPLICATIONDATA_DIR + Paths.REGISTRATIONFILE;
      Directory.CreateDirectory(Paths.APPLICATIONDATA_DIR);
      Directory.CreateDirectory(Paths.LOGFILES_DIR); // log4net makes it at the first log line; Send log files reads it before
      // Must run after the session paths above are assigned, because it creates folders from them.
      CreateSessionDirDirectoryStructure();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private frmMain()
    {
      applicationProperties = new BaseApplicationProperties();
      driverPool = new DeviceDriverPool();
      pluginsPool = new PluginsPool();
      InitializeComponent();
      ApplyVisualStyles();
      resourceManager = (ResourceManager)LoadLanguageResource();
      cultureNames = (Hashtable)LoadLanguageList();
      BuildMainMenu();
      Text = "Daltalix 10  v" + AppConstants.VERSION;
      if (AppConstants.BUILD_NUMBER != string.Empty)
        Text += string.Format(" (build {0})", AppConstants.BUILD_NUMBER);
      // Subscribed last, once the menus and resources a message handler might touch exist.
      SubscribeNewInstanceMessage(new NewInstanceMessageEventHandler(OnNewInstanceMessage));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnNewInstanceMessage(object sender, object message)
    {
      MessageContext context = new MessageContext();
      context.Owner = this;
      context.message = message;
      MessageHandler handler = new MessageHandler(context.ShowMessage);
      // Invoke runs ShowMessage on the UI thread and waits for it; the window is then brought to
      // the front.
      Invoke(handler);
      Activate();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected static void CreateSessionDirDirectoryStructure()
    {
      Directory.CreateDirectory(Paths.SESSION_DIR);
      Directory.CreateDirectory(Paths.DEVICESETTINGS_SESSION_DIR);
      Directory.CreateDirectory(Paths.RECENTLYSAVED_DIR);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void ISingleInstanceEnforcer.OnMessageReceived(MessageEventArgs e)
    {
      InstanceInvoker invoker = new InstanceInvoker(HandleNewInstanceMessage);
      // The enforcer can call this from another thread; in that case the handler is marshalled and
      // the method returns, so it runs only once.
      if (InvokeRequired)
      {
        Invoke(invoker, new object[] { e });
        return;
      }
      invoker(e);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void ISingleInstanceEnforcer.OnNewInstanceCreated(EventArgs e)
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnFormLoad(object sender, EventArgs e)
    {
      // Every start begins in en-US before the application state is loaded.
      SetLanguage("en-US");
      LoadApplication();
      WindowState = FormWindowState.Maximized;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
        components.Dispose();
      base.Dispose(disposing);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [STAThread]
    private static void Main(string[] args)
    {
      // Read before Initialize is called, so only the first instance changes session data below.
      bool isFirstInstance = !SingleInstanceApplication.AlreadyExists;
      // The non-short-circuit & calls IsUpdateRequired even in a second instance.
      if (IsUpdateRequired() & isFirstInstance)
        EnsurePluginDirectories();

      string[] arguments = args;
      for (int index = 0; index < arguments.Length; index++)
      {
        string text = arguments[index];
        // Each argument has its own try, so a failing switch, such as deleting a session folder
        // that does not exist, is ignored and the remaining arguments are still read.
        try
        {
          if (text.Equals("--reload") & isFirstInstance)
          {
            // Deletes the whole session tree recursively and recreates its empty subfolders.
            Directory.Delete(Path.Combine(Paths.APPLICATIONDATA_DIR, "session"), true);
            CreateSessionDirDirectoryStructure();
          }
          else if (text.Equals("--clear") & isFirstInstance)
          {
            EnsurePluginDirectories();
          }
          else if (text.EndsWith("cmf"))
          {
            // When several arguments match, the last one wins: for "a.cmf b.cmf" the pending file
            // is "b.cmf".
            pendingFile = text;
          }
        }
        catch
        {
        }
      }

      if (isFirstInstance)
      {
        // Initialize comes before Run and Close after it, so the single-instance channel stays
        // open while the form is alive.
        SingleInstanceApplication.Initialize();
        Application.Run(new frmMain());
        SingleInstanceApplication.Close();
        return;
      }

      // A second instance without a file has nothing to forward, so it only tells the user.
      if (pendingFile == null)
      {
        MessageBox.Show("Daltalix is running already.");
        return;
      }
      SingleInstanceApplication.NotifyExistingInstance(pendingFile);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void EnsurePluginDirectories()
    {
      // Removes only files named "drivers" and "plugins" in the session folder; File.Exists is
      // false for directories, so folders with those names are left in place.
      string path = Paths.SESSION_DIR + Path.DirectorySeparatorChar + "drivers";
      if (File.Exists(path))
        File.Delete(path);
      path = Paths.SESSION_DIR + Path.DirectorySeparatorChar + "plugins";
      if (File.Exists(path))
        File.Delete(path);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static ISingleInstanceEnforcer CreateEnforcer()
    {
      return new frmMain();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnProgressChanged(object sender, ProgressEventArgs e)
    {
      ProgressComponent progressComponent = e.ProgressComponent;
      if (progressComponent == ProgressComponent.Device)
      {
        // Device loading fills 0–30 of the splash bar and plugin loading fills 30–60. For example,
        // plugins at 50 % gives 30 + 15 = 45. Other components do not move the bar.
        SetSplashProgress((int)(30f * (e.Progress / 100f)));
        return;
      }
      if (progressComponent == ProgressComponent.Plugins)
        SetSplashProgress(30 + (int)(30f * (e.Progress / 100f)));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SetLanguage(string language)
    {
      // An unknown or null language is only logged, and the UI is still refreshed at the end.
      if (language != null && cultureNames.ContainsKey(language))
      {
        Thread.CurrentThread.CurrentUICulture = (CultureInfo)cultureNames[language];
        GermanMenuItem.Checked = false;
        EnglishMenuItem.Checked = false;
        if (language == "en-US")
          GermanMenuItem.Checked = true;
        else if (language == "de-AT")
          EnglishMenuItem.Checked = true;
        // Every loaded measurement is redrawn under the new UI culture.
        foreach (IMeasurement measurement in LoadedMeasurements)
          UpdateMeasurementUI(measurement);
      }
      else
      {
        Log.log.Error("Language not supported: " + language);
      }
      UpdateUI();
    }
  }
}
