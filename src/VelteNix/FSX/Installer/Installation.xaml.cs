/*
 * Runs the install step of the wizard on a BackgroundWorker. Install copies its arguments into
 * fields and starts OnDoWork, which in a fixed order clears an old uninstall log, unpacks each
 * archive via a shared temp folder, adds the tool and the manual with shortcuts, updates the
 * simulator setup, writes the airport configuration and the uninstall registry entry, then renames
 * the airport facility files. OnDoWork reports progress values 0, 1 and 2, which OnProgressChanged
 * turns into highlighted status lines. An exception in any step ends the work and reaches
 * OnRunWorkerCompleted as e.Error.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using DALSARA.Deployment;
using DALSARA.Deployment.SimConfigurations;
using VelteNix.CommonConfigurationDocuments;
using System.Windows.Controls;
using System.Security.AccessControl;
using System.Security.Principal;

namespace VelteNix.FSX.Installer
{
  /// <summary>
  /// Interaction logic for Installation.xaml
  /// </summary>
  public partial class Installation : ProgressStepControl
  {
    string _productName;
    string _dalsaraBinariesFolderPath;
    string _sceneryFolderPath;
    WpfTextProvider m_textProvider;
    BackgroundWorker m_bgWorker;
    SolidColorBrush m_finishedColor;
    SolidColorBrush m_activeColor;
    SolidColorBrush m_pendingColor;
    AirportControllerConfiguration m_rootConfiguration;
    ProductConfiguration m_sceneryConfiguration;
    ModuleVersion _productVersion;
    SimConfiguration m_simConfiguration;
    /// <summary>
    /// Passed in by the caller and read only for the uninstall entry, where it is multiplied by
    /// 1024.
    /// </summary>
    int _installedContentSize;



    /// <summary>
    /// WorkerReportsProgress must be true, or every ReportProgress call in OnDoWork throws
    /// InvalidOperationException.
    /// </summary>
    public Installation(WpfTextProvider textProvider, int installedContentSize)
    {
      _installedContentSize = installedContentSize;

      m_finishedColor = new SolidColorBrush(Color.FromRgb(178, 178, 180));
      m_activeColor = new SolidColorBrush(Color.FromRgb(2, 107, 195));
      m_pendingColor = new SolidColorBrush(Color.FromRgb(82, 82, 84));

      m_textProvider = textProvider;
      m_bgWorker = new BackgroundWorker();
      m_bgWorker.DoWork += OnDoWork;
      m_bgWorker.ProgressChanged += OnProgressChanged;
      m_bgWorker.RunWorkerCompleted += OnRunWorkerCompleted;
      m_bgWorker.WorkerReportsProgress = true;
      InitializeComponent();
      CurrentStep = ProgressStep.INSTALLATION;
    }



    /// <summary>
    /// Call on the UI thread, so the progress and completion events are raised there and may update
    /// controls; calling again while the worker is busy makes RunWorkerAsync throw.
    /// </summary>
    public void Install(
      string sceneryFolderPath,
      string productName,
      SimConfiguration simConfiguration,
      ModuleVersion productVersion,
      string language,
      AirportControllerConfiguration rootConfiguration,
      ProductConfiguration sceneryConfiguration)
    {
      WriteToLog("Install entered");

      _sceneryFolderPath = sceneryFolderPath;
      _productName = productName;
      // Derived from the simulator configuration; OnDoWork uses it for the uninstaller, the log
      // location, the version lookup, the configuration file and the registry entry.
      _dalsaraBinariesFolderPath = ContentInstallation.GetDalsaraBinariesFolder(simConfiguration);


      WriteToLog("Install entered...01");


      m_simConfiguration = simConfiguration;
      _productVersion = productVersion;
      m_rootConfiguration = rootConfiguration;
      m_sceneryConfiguration = sceneryConfiguration;


      WriteToLog("Install entered...02");
      // Returns at once; every field set above is read later on the worker thread.
      m_bgWorker.RunWorkerAsync();
    }




    public void SetCurrentLanguageStrings()
    {
      m_textProvider.SetTexBlockContent(tblMessage, "IDS_INSTALL_MESSAGE");
      m_textProvider.SetTexBlockContent(tblCopying, "IDS_INSTALL_COPYING");
      m_textProvider.SetTexBlockContent(tblDecompressing, "IDS_INSTALL_DECOMPRESSING");
      m_textProvider.SetTexBlockContent(tblCustomizingCfg, "IDS_INSTALL_CUSTOMIZING");
    }


    /// <summary>
    /// Whether the last installation work ended with an error.
    /// </summary>
    public bool InstallationFailed { get; private set; }

    /// <summary>
    /// The wizard always moves on; a failure is written to the log and kept in InstallationFailed,
    /// so the final step reports it.
    /// </summary>
    protected void OnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      InstallationFailed = e.Error != null;
      if (e.Error != null)
      {
        // Only the exception message is logged, not its type or stack trace.
        WriteToLog("OnDoWork failed!" + Environment.NewLine + e.Error.Message);
      }

      OnNextClick(this, new RoutedEventArgs());
    }



    /// <summary>
    /// Runs on the UI thread. Each value moves the highlight one line on: 0 activates copying, 1
    /// marks copying finished and activates decompressing, 2 marks decompressing finished and
    /// activates customizing. Any other value is ignored.
    /// </summary>
    protected void OnProgressChanged(object sender, ProgressChangedEventArgs e)
    {
      switch (e.ProgressPercentage)
      {
        case 0:
          tblCopying.Foreground = m_activeColor;
          break;

        case 1:
          tblCopying.Foreground = m_finishedColor;
          m_textProvider.SetTexBlockContent(tblCopying, "IDS_INSTALL_COPYINGDONE");

          tblDecompressing.Foreground = m_activeColor;
          break;
        case 2:
          tblDecompressing.Foreground = m_finishedColor;
          m_textProvider.SetTexBlockContent(tblDecompressing, "IDS_INSTALL_DECOMPRESSINGDONE");
          tblCustomizingCfg.Foreground = m_activeColor;
          break;

      }
    }


    /// <summary>
    /// Runs on the worker thread, so it touches no controls and reaches the UI only through
    /// ReportProgress. It returns no result; success is just the absence of an exception.
    /// </summary>
    private void OnDoWork(object sender, DoWorkEventArgs e)
    {
      WriteToLog("OnDoWork entered");

      (sender as BackgroundWorker).ReportProgress(0);

      var worker = sender as BackgroundWorker;

      WriteToLog("Copying");

      // One scratch folder under the user's temp path, handed as the second argument to every
      // Decompress call below.
      string tempPath = Path.Combine(Path.GetTempPath(), "DALSARA");

      // Reported before anything is unpacked, so the UI shows copying finished and decompressing
      // active while the archives below are being unpacked.
      worker.ReportProgress(1);

      if (string.IsNullOrEmpty(tempPath))
      {
        WriteToLog("tempPath is empty!!!");
      }
      else
      {
        WriteToLog(string.Format("De-compressing to '{0}'", tempPath));
      }

      // The log sits in the parent of the binaries folder and is named after the product, e.g.
      // binaries in C:\Sim\Bin and product P give C:\Sim\Uninstall of P.log; it is deleted before
      // the uninstaller is unpacked.
      FileInfo fiUninstallerLog = new FileInfo(Path.Combine(Path.GetDirectoryName(_dalsaraBinariesFolderPath), "Uninstall of " + _productName + ".log"));
      if (fiUninstallerLog.Exists)
        fiUninstallerLog.Delete();

      ContentInstallation.DecompressUninstaller(_dalsaraBinariesFolderPath, tempPath);
      ContentInstallation.DecompressApcData(_dalsaraBinariesFolderPath, tempPath);
      ContentInstallation.DecompressCommonResourcesData(_dalsaraBinariesFolderPath, tempPath);
      WriteToLog("Common Resources decopmressed");
      ContentInstallation.DecompressSceneryData(_sceneryFolderPath, tempPath, m_simConfiguration.SimType);

      // FSX folder content goes to simulation folder directly
      ContentInstallation.DecompressFsxFolderData(m_simConfiguration.SimInstallationFolder, tempPath);

      WriteToLog("Scenery de-compressed");


      // Install the maintenance tool
      string maintenanceToolFolder = Path.Combine(@"C:\DALSARA-Labs", "LKPR Maintenance Tool");
      // The tool folder is fixed on drive C, independent of the simulator configuration; the
      // shortcut below points into the same folder, so both must change together.
      ContentInstallation.DecompressMaintenanceToolData(maintenanceToolFolder, tempPath);
      // Create program shortcut for maint tool
      string tooltip = "Runs the LKPR Maintenance Tool.";
      ContentSetup.AddShortcut(Path.Combine(maintenanceToolFolder, "LKPR Maintenance Tool.exe"), "", "LKPR Maintenance Tool", tooltip);
      WriteToLog("LKPR Maintenance Tool decopmressed");

      // Install the manual
      string manualFolder = Path.Combine(m_simConfiguration.DalsaraDocumentsFolder, "Mega Airport Prague");
      // The manual goes into a subfolder of the documents folder from the simulator configuration,
      // and the shortcut below opens the PDF inside it.
      ContentInstallation.DecompressManualData(manualFolder, tempPath);
      // Create program shortcut for manual
      tooltip = "Opens a manual for Mega Airport Prague";
      ContentSetup.AddShortcut(Path.Combine(manualFolder, "lkpr_manual.pdf"), "", "Manual for Mega Airport Prague", tooltip);
      WriteToLog("LKPR manual decopmressed");

      worker.ReportProgress(2);

      // Modify the simobjects.cfg, scenery.cfg & exe.xml
      ContentSetup.SimSetup(
        m_simConfiguration,
        _dalsaraBinariesFolderPath,
        _sceneryFolderPath,
        _productName,
        m_sceneryConfiguration.HDTextures );

      WriteToLog("fsx.cfg, simobjects.cfg, scenery.cfg & exe.xml modified");

      // Finalize the apc.cfg
      // Pull the APC version first from APC exe
      System.Version apcVersionInfo = GetApcVersion(Path.Combine(_dalsaraBinariesFolderPath, "AirportController"));

      // The version read from the executable replaces the one passed to Install, so the
      // configuration file and the uninstall entry both carry the installed executable's version.
      _productVersion = ModuleVersion.ParseVersion(apcVersionInfo);

      // Must follow the version lookup above, since it receives the replaced _productVersion.
      m_rootConfiguration.CreateAirportConfigurationFile(
        _dalsaraBinariesFolderPath,
        _productName,
        _productVersion,
        _sceneryFolderPath,
        m_simConfiguration.DisplayName,
        m_sceneryConfiguration);

      WriteToLog("apc.cfg created");

      // Names combine product and simulator display name, e.g. product P on simulator S gives "P
      // for S". The size argument is _installedContentSize times 1024, e.g. 300 gives 307200.
      RegistryOperations.WriteUninstallEntry(
        string.Format("{0} for {1}", _productName, m_simConfiguration.DisplayName),
        String.Format("Telrebex {0} for {1}", _productName, m_simConfiguration.DisplayName),
        Path.Combine(_dalsaraBinariesFolderPath, "Uninstall Mega Airport Prague.exe"),
        Path.Combine(_dalsaraBinariesFolderPath, "AirportController", "dalsara.ico"),
        "Telrebex",
        _productVersion.ToString(),
        _installedContentSize * 1024
        );

      WriteToLog("Uninstall entry writen");

      // Finalize data for AFCAD - the correct AFCAD has to be named with extension .BGL - all others extension has to be .DIS, user defined via GUI
      SetRequestedAfcadFile(m_sceneryConfiguration.AirportFacilityCustomization, _sceneryFolderPath);
    }



    private void ModifyAutogen(string dalsaraFolderPath)
    {
      var surSupportAssembly = Assembly.LoadFile(Path.Combine(dalsaraFolderPath, "AirportController", "SurSupport.dll"));
      // find the trigger type using linq
      var triggerType = (from t in surSupportAssembly.GetExportedTypes() where t.Name == "Trigger" select t).FirstOrDefault();
      if (triggerType == null)
        return;

      var trigger = Activator.CreateInstance(triggerType);
      object[] parameters = new object[] { m_simConfiguration.SimInstallationFolder, m_simConfiguration.SimType, false };

      triggerType.GetMethod("InjectDalsaraResources").Invoke(trigger, parameters);
    }



    /// <summary>
    /// Among files in the scenery subfolder whose names start with the fixed prefix, the one named
    /// prefix plus requestedAfcadId plus its own extension becomes .BGL and all others become .DIS.
    /// E.g. with id X, prefix_X.dis turns into prefix_X.BGL and prefix_Y.bgl into prefix_Y.DIS.
    /// </summary>
    void SetRequestedAfcadFile(string requestedAfcadId, string productPath)
    {
      string afcadFileNamePrefix = "LKPR_ADEX_DALSARA_";
      string fileMask = string.Format("{0}*.*", afcadFileNamePrefix);
      string afcadFilePath = Path.Combine(productPath, "scenery");

      if (string.IsNullOrEmpty(productPath))
        return;

      DirectoryInfo di = new DirectoryInfo(afcadFilePath);

      if (!di.Exists)
        return;

      // The mask matches files starting with the prefix whatever their extension, so files already
      // switched to .DIS are considered again.
      var afcadFiles = di.GetFiles(fileMask);

      foreach (FileInfo afcadFile in afcadFiles)
      {
        string requestedFileName = string.Format("{0}{1}{2}", afcadFileNamePrefix, requestedAfcadId, afcadFile.Extension);

        // Compared without case, so "lkpr_adex_dalsara_x.bgl" matches the requested name.
        if (afcadFile.Name.ToUpper().Equals(requestedFileName.ToUpper()))
        {
          SetExtensionToBgl(afcadFile);
        }
        else
        {
          SetExtensionToDis(afcadFile);
        }
      }
    }


    /// <summary>
    /// A file already ending in .bgl, in any case, is left as it is; otherwise it is renamed in
    /// place to the same stem with .BGL. File.Move throws if that name already exists, which fails
    /// the installation.
    /// </summary>
    private void SetExtensionToBgl(FileInfo afcadFile)
    {
      if (afcadFile.Extension.ToUpper().Equals(".BGL"))
        return;

      string filePath = afcadFile.DirectoryName;

      string renamedFileName = string.Format("{0}.BGL", Path.GetFileNameWithoutExtension(afcadFile.Name));
      string renamedFilePath = Path.Combine(filePath, renamedFileName);

      File.Move(afcadFile.FullName, renamedFilePath);
    }


    /// <summary>
    /// Mirror of SetExtensionToBgl: keeps a .dis file of any case as it is, otherwise renames it to
    /// the same stem with .DIS.
    /// </summary>
    private void SetExtensionToDis(FileInfo afcadFile)
    {
      if (afcadFile.Extension.ToUpper().Equals(".DIS"))
        return;

      string filePath = afcadFile.DirectoryName;

      string renamedFileName = string.Format("{0}.DIS", Path.GetFileNameWithoutExtension(afcadFile.Name));
      string renamedFilePath = Path.Combine(filePath, renamedFileName);

      File.Move(afcadFile.FullName, renamedFilePath);
    }



    /// <summary>
    /// Loads the executable as a .NET assembly and returns its assembly version; a missing or
    /// non-.NET file makes LoadFile throw, which fails the installation.
    /// </summary>
    System.Version GetApcVersion(string apcFolderPath)
    {
      string apcDllPath = Path.Combine(apcFolderPath, "APController.exe");
      System.Reflection.Assembly apcAssembly = System.Reflection.Assembly.LoadFile(apcDllPath);
      return apcAssembly.GetName().Version;
    }

  }
}
