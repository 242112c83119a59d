/*
 * Runs a WPF installer wizard that shows one step control at a time in usrActiveControl and logs
 * its progress to Install.log. The constructor first checks online whether the installer is
 * current. If it is not, the constructor stops before building the steps and, when the connection
 * fails, shows a warning instead. Otherwise it builds every step control and routes all their
 * ButtonPressed events into OnButtonPressed. That handler picks the next control from the
 * CurrentStep of the control on screen. The shared _webClient reports each finished download to
 * OnFileDownloaded, which uses whether _preInstall exists to tell content downloads from the
 * installer-updater download.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Reflection;
using System.Globalization;
using System.IO;
using DALSARA.Deployment;
using System.Diagnostics;

namespace VelteNix.FSX.Installer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Culture names handed to the language selector as the languages the wizard offers.
        /// </summary>
        private static string[] c_supportedLanguageNames = new string[] { "en-US", "de-DE", "cs-CZ" };
        private string c_productName = "Mega Airport Prague";
        /// <summary>
        /// Passed unchanged to both the folder selector and the installation control, so both work
        /// from the same figure.
        /// </summary>
        private const int c_requiredSpace = 984;
        /// <summary>
        /// Archives fetched by DownloadContent at the serial step; they are awaited one at a time,
        /// so they arrive in this order.
        /// </summary>
        private static string[] c_filesToDownload = { "lkpr_uninstaller.zip", "lkpr_apc_data.zip",
            "lkpr_autogen_modifier.zip", "lkpr_fsx_folder_data.zip", "lkpr_common_resources_data.zip",
            "lkpr_objects_fsx.zip", "lkpr_maintenance_tool_data.zip", "lkpr_manual.zip","lkpr_scenery_data.zip" };
        /// <summary>
        /// Computed once when the type initializes; PreInstallWrapUp receives this count, while
        /// OnFileDownloaded compares against c_filesToDownload.Length directly.
        /// </summary>
        private static int c_filesToDownloadCount = c_filesToDownload.Length;

        /// <summary>
        /// Built from the entry assembly version; used for the window title and passed to Install.
        /// </summary>
        private VelteNix.CommonConfigurationDocuments.ModuleVersion c_productVersion;
        private WpfTextProvider _textProvider;
        private Disclaimer _disclaimer;
        private SerialNumberValidator _serialValidator;
        private NoInternetWarning _noInternetWarning;
        private LanguageSelector _languageSelector;
        private Prerequisities _prerequisities;
        private InstallFolderSelector _installFolderSelector;
        private UpgradeInfo _upgradeInfo;
        private Configuration _configuration;
        private PreInstallWrapUp _preInstall;
        private Installation _installation;
        private FinalScreen _finalScreen;
        /// <summary>
        /// One client shared by the serial validator, the pre-install screen and this window, so
        /// every download it reports through FileDownloaded reaches OnFileDownloaded.
        /// </summary>
        private WebClient _webClient;
        /// <summary>
        /// Install.log in the working directory; AutoFlush writes each line straight to disk, and
        /// the log is closed only in CloseApp or when the constructor fails.
        /// </summary>
        private StreamWriter _writer;

        public MainWindow()
        {
            // These relative paths resolve against the working directory, the same place
            // OnFileDownloaded unzips to and starts InstallerUpdater.exe from.
            if (File.Exists("lkpr_installer.zip"))
            {
                File.Delete("lkpr_installer.zip");
            }
            if (File.Exists("InstallerUpdater.exe"))
            {
                File.Delete("InstallerUpdater.exe");
            }
            InitializeComponent();
            SplashScreen splashScreen = new SplashScreen("SplashScreen.png");
            // Passing true lets WPF close the splash screen automatically once the application has
            // finished loading.
            splashScreen.Show(true);
            _webClient = new WebClient();
            _webClient.FileDownloaded += OnFileDownloaded;
            _writer = new StreamWriter("Install.log");
            _writer.AutoFlush = true;
            // The invariant culture keeps the timestamp format the same whatever the user's
            // regional settings.
            _writer.WriteLine(DateTime.Now.ToString("yyyy.MM.dd-HH:mm:ss:fff", CultureInfo.InvariantCulture));
            _writer.WriteLine("****************************************");
            try
            {
                _textProvider = new WpfTextProvider();
                _writer.WriteLine("Got culture provider.");
                Version version = Assembly.GetEntryAssembly().GetName().Version;
                // The markers ",01" through ",08." are written without line breaks, so after an
                // exception the log shows how far control creation got.
                _writer.Write("Creation of controls progress...");

                c_productVersion = new VelteNix.CommonConfigurationDocuments.ModuleVersion(version.ToString());
                Run titleVersion = new Run(GetTitleVersion(c_productVersion));
                titleVersion.FontSize = 24.0;
                tblTitle.Inlines.Add(titleVersion);

                _writer.Write(",01");
                _disclaimer = new Disclaimer(_textProvider);
                _serialValidator = new SerialNumberValidator(_textProvider, _webClient);
                // The result has three states: null shows the no-connection warning, false stops
                // after requesting the updater download, and true goes on to build the wizard.
                bool? installerUpToDate = CheckInstallerVersion();
                if (installerUpToDate == null)
                {
                    _noInternetWarning = new NoInternetWarning();
                    _noInternetWarning.ButtonPressed += OnButtonPressed;
                    usrActiveControl.Content = _noInternetWarning;
                    // Returning here leaves the later step controls unassigned and their events
                    // unsubscribed; _preInstall staying null is what OnFileDownloaded checks.
                    return;
                }
                else if (installerUpToDate == false)
                {
                    return;
                }
                // The simulator type starts as UNKNOWN; the LANGUAGE Next step applies the real
                // one through ResetSelectedSim and ProvideCheck.
                _prerequisities = new Prerequisities(_textProvider, Prerequisities.InstallerMode.INSTALL, c_productVersion, DALSARA.Deployment.SimConfigurations.SimulatorType.UNKNOWN);
                _writer.Write(",02...");
                if (_prerequisities == null)
                {
                    _writer.WriteLine("m_prerequisites is null!");
                }

                if (_prerequisities.SelectedSimConfig == null)
                {
                    _writer.WriteLine("SimConfigPaths is null!");
                }

                if (string.IsNullOrEmpty(_prerequisities.SelectedSimConfig.SimInstallationFolder))
                {
                    _writer.WriteLine("SimPath is empty or null!");
                }

                if (string.IsNullOrEmpty(c_productName))
                {
                    _writer.WriteLine("ProductName is empty or null!");
                }
                _writer.WriteLine($"Sim path is '{_prerequisities.SelectedSimConfig.SimInstallationFolder}'; Product name is '{c_productName}'; ");

                _languageSelector = new LanguageSelector(c_supportedLanguageNames, _textProvider, c_productName);
                _writer.Write(",03");

                _upgradeInfo = new UpgradeInfo(_prerequisities.SelectedSimConfig, c_productName);
                _writer.Write("...04");

                _installFolderSelector = new InstallFolderSelector(_textProvider, c_requiredSpace, _prerequisities.SelectedSimConfig, c_productName);
                _writer.Write(",05");
                _configuration = new Configuration(_textProvider);
                _writer.Write(",06");
                _preInstall = new PreInstallWrapUp(_textProvider, c_productName, _webClient, c_filesToDownloadCount);
                _writer.Write(",07");
                _installation = new Installation(_textProvider, c_requiredSpace);
                _writer.WriteLine(",08.");
                _finalScreen = new FinalScreen(_textProvider, c_productName);

                _writer.WriteLine("Controls created.");


                // Every step control reports navigation through the same handler, only some raise
                // LoggingRequested, and the language selector alone raises CultureChanged.
                _prerequisities.ButtonPressed += OnButtonPressed;
                _prerequisities.LoggingRequested += OnLoggingRequested;
                _disclaimer.ButtonPressed += OnButtonPressed;
                _disclaimer.LoggingRequested += OnLoggingRequested;
                _serialValidator.ButtonPressed += OnButtonPressed;
                _serialValidator.LoggingRequested += OnLoggingRequested;
                _languageSelector.ButtonPressed += OnButtonPressed;
                _languageSelector.CultureChanged += OnCultureChanged;
                _languageSelector.LoggingRequested += OnLoggingRequested;
                _installFolderSelector.ButtonPressed += OnButtonPressed;
                _installFolderSelector.LoggingRequested += OnLoggingRequested;
                _upgradeInfo.ButtonPressed += OnButtonPressed;
                _configuration.ButtonPressed += OnButtonPressed;
                _preInstall.ButtonPressed += OnButtonPressed;
                _installation.ButtonPressed += OnButtonPressed;
                _installation.LoggingRequested += OnLoggingRequested;
                _finalScreen.ButtonPressed += OnButtonPressed;

                // The wizard opens on language selection.
                usrActiveControl.Content = _languageSelector;
                _writer.WriteLine("Events subscribed.");

                // This must run after all controls exist, because it calls into each of them.
                SetCurrentLanguageStrings();
                _writer.WriteLine("Culture strings set.");
            }
            catch (Exception ex)
            {
                // Any failure during setup is logged with its message and stack trace, then the
                // log and the window are closed.
                _writer.WriteLine($"Installer failed with exception:{Environment.NewLine}{ex.Message}{Environment.NewLine}{Environment.NewLine}StackTrace:{Environment.NewLine}{ex.StackTrace}");
                _writer.Close();
                Close();
            }
        }

        /// <summary>
        /// Refreshes the text of the eight controls listed here; it runs once at start-up and again
        /// on every CultureChanged from the language selector.
        /// </summary>
        private void SetCurrentLanguageStrings()
        {
            _installFolderSelector.SetCurrentLanguageStrings();
            _prerequisities.SetCurrentLanguageStrings();
            _disclaimer.SetCurrentLanguageStrings();
            _serialValidator.SetCurrentLanguageStrings();
            _configuration.SetCurrentLanguageStrings();
            _preInstall.SetCurrentLanguageStrings();
            _installation.SetCurrentLanguageStrings();
            _finalScreen.SetCurrentLanguageStrings();
        }

        private void OnLoggingRequested(string line)
        {
            _writer.WriteLine(line);
        }

        private string GetTitleVersion(VelteNix.CommonConfigurationDocuments.ModuleVersion version)
        {
            return $" {string.Format("{0}.{1}.{2}", version.Major, version.Minor, version.Build)}";
        }

        private bool? CheckInstallerVersion()
        {
            // Runs inside the constructor, so RunSync blocks the UI thread until the async
            // up-to-date check returns.
            bool? result = AsyncHelper.RunSync(async () => await _webClient.IsInstallerUpToDate());
            if (result == false)
            {
                // Only the outdated case requests the updater; a null result does not.
                _webClient.DownloadInstallerUpdater();
            }
            return result;
        }

        /// <summary>
        /// Because this method is async void, the SERIAL Next handler does not wait for it:
        /// downloads go on in the background while the user moves through the later steps.
        /// </summary>
        private async void DownloadContent(string[] fileNames)
        {
            string localTempFolder = System.IO.Path.GetTempPath();
            string outputPath = System.IO.Path.Combine(localTempFolder, "DALSARA");
            if (!Directory.Exists(outputPath))
            {
                Directory.CreateDirectory(outputPath);
            }

            DirectoryInfo directoryInfo = new DirectoryInfo(outputPath);
            // Only the subdirectories of the temp folder are deleted, recursively; loose files at
            // its top level are left in place.
            foreach (DirectoryInfo subdi in directoryInfo.GetDirectories())
            {
                subdi.Delete(true);
            }

            // Downloads start again when the user comes back to this step, so each round counts
            // its files from zero.
            _preInstall.FilesDownloaded = 0;
            // These flags tell the pre-install screen that a download round has started and is not
            // yet finished.
            _preInstall.DownloadComplete = false;
            _preInstall.DownloadInProgress = true;
            foreach (string fileName in fileNames)
            {
                // Each download finishes before the next starts, and the serial validator's
                // credentials are read fresh for every call.
                await _webClient.DownloadContentFileWithProgress(fileName, outputPath, _serialValidator.AuthId, _serialValidator.SerialNumber);
            }
        }

        /// <summary>
        /// Counts finished content downloads. With the nine archives listed, the ninth call sets
        /// DownloadComplete; because the test is &gt;=, any extra events keep it complete.
        /// </summary>
        private void OnFileDownloaded(object sender)
        {
            if (_preInstall != null)
            {
                _preInstall.FilesDownloaded++;
                // If files have finished downloading, set up a flag to allow moving to next page in pre-install screen.
                if (_preInstall.FilesDownloaded >= c_filesToDownload.Length)
                {
                    _preInstall.DownloadComplete = true;
                    _preInstall.DownloadInProgress = false;
                }
            }
            else
            {
                // When _preInstall is still null, as on the outdated-installer path where the
                // constructor returns early, the download is treated as the updater archive. It is
                // unzipped into the working directory, the updater is started and the window is
                // closed.
                ZipCreator.Unzip("installer_updater.zip", "");
                Process.Start("InstallerUpdater.exe");
                Close();
            }
        }

        private void OnCultureChanged(CultureInfo cultureInfo)
        {
            SetCurrentLanguageStrings();
        }

        private void OnCrossClick(Object sender, RoutedEventArgs e)
        {
            // The window's close button goes through CloseApp, so the temp folder is removed and
            // the log is closed here too.
            CloseApp();
        }

        private void OnButtonPressed(ButtonType button)
        {
            // The step comes from whichever control is displayed, so navigation depends on what is
            // on screen, not on which control raised the event.
            ProgressStep currentStep = (usrActiveControl.Content as ProgressStepControl).CurrentStep;
            switch (button)
            {
                case ButtonType.NEXT:
                    OnNextButtonPressed(currentStep);
                    break;
                case ButtonType.PREVIOUS:
                    OnPreviousButtonPressed(currentStep);
                    break;
                case ButtonType.CANCEL:
                    CloseApp();
                    break;
            }
        }

        private void OnNextButtonPressed(ProgressStep currentStep)
        {
            switch (currentStep)
            {
                case ProgressStep.LANGUAGE:
                    // Proceed to prerequisities page.
                    usrActiveControl.Content = _prerequisities;
                    // The order matters: reset the simulator type, run the checks, then give the
                    // folder selector the simulator configuration those checks selected.
                    _prerequisities.ResetSelectedSim(_languageSelector.SelectedSim.SimType);
                    _prerequisities.ProvideCheck(_languageSelector.SelectedSim, c_productName);
                    _installFolderSelector.SetNewsimPath(_prerequisities.SelectedSimConfig);
                    break;
                case ProgressStep.PREREQUISITIES:
                    // Proceed to disclaimer page.
                    usrActiveControl.Content = _disclaimer;
                    break;
                case ProgressStep.DISCLAIMER:
                    // Take the airport controller configuration of the product, if any exists.
                    var productInfo = _prerequisities.ApcConfig.GetProductInfo(c_productName) as VelteNix.CommonConfigurationDocuments.AirportSceneryInfoContainer;
                    if (productInfo != null && productInfo.AirportControllerConfig != null)
                    {
                        _configuration.Config = productInfo.AirportControllerConfig;
                    }
                    // Proceed to serial number page.
                    usrActiveControl.Content = _serialValidator;

                    // Read info from registry, if any exist
                    var regManager = new VelteNix.CommonConfigurationDocuments.RootRegistryContainer(true);
                    var credentials = regManager.GetCredentials("Mega Airport Prague");
                    // Stored credentials fill in the serial page only when both the key and the
                    // value are non-blank.
                    if (!string.IsNullOrWhiteSpace(credentials.Key) && !string.IsNullOrWhiteSpace(credentials.Value))
                    {
                        _serialValidator.AuthId = credentials.Key;
                        _serialValidator.SerialNumber = credentials.Value;
                    }

                    OnLoggingRequested("Disclaimer Next button clicked");
                    break;
                case ProgressStep.SERIAL:
                    // Download starts before folder selection and runs while the user chooses a
                    // folder; going back and pressing Next here again starts a fresh round.
                    DownloadContent(c_filesToDownload);
                    // Proceed to folder selection page.
                    usrActiveControl.Content = _installFolderSelector;
                    _installFolderSelector.FolderSelectorHasFocus = true;
                    OnLoggingRequested("SerialValidation Next button clicked");
                    break;
                case ProgressStep.FOLDER:
                    // From the folder step, Next goes straight to pre-install without showing the
                    // configuration page.
                    usrActiveControl.Content = _preInstall;
                    _installFolderSelector.FolderSelectorHasFocus = false;
                    OnLoggingRequested("Folder Next button clicked");
                    break;
                case ProgressStep.UPGRADEINFO:
                    usrActiveControl.Content = _preInstall;
                    OnLoggingRequested("UpgradeInfo Next button clicked");
                    break;
                case ProgressStep.PREINSTALL:
                    usrActiveControl.Content = _installation;
                    OnLoggingRequested("Pre-install Next button clicked");
                    // Make a little pause to allow window re-rendering.
                    System.Threading.Thread.Sleep(50);
                    // The current UI culture name is passed as the installation language.
                    _installation.Install(_installFolderSelector.SceneryFolderPath, c_productName,
                        _prerequisities.SelectedSimConfig, c_productVersion,
                        System.Threading.Thread.CurrentThread.CurrentUICulture.Name, _prerequisities.ApcConfig,
                        _configuration.Config);
                    OnLoggingRequested("After Install called");
                    break;
                case ProgressStep.INSTALLATION:
                    OnLoggingRequested("Installation Next button clicked");
                    usrActiveControl.Content = _finalScreen;
                    if (_installation.InstallationFailed)
                    {
                        // After a failure the final screen shows the failed state and the registry
                        // write below is skipped.
                        _finalScreen.SetInstallationFailed();
                        break;
                    }

                    // Save the install in the registry
                    var registryManager = new VelteNix.CommonConfigurationDocuments.RootRegistryContainer(true);
                    // An empty string is stored when the simulator configuration has no objects
                    // config file.
                    var newCredentials = _prerequisities.SelectedSimConfig.SimObjectsCfgFile == null
                        ? ""
                        : _prerequisities.SelectedSimConfig.SimObjectsCfgFile.FullName;
                    // This uses the same product key the DISCLAIMER step reads credentials from,
                    // so a later run can fill in the saved serial data.
                    registryManager.SetProduct("Mega Airport Prague", _languageSelector.SelectedSim.DisplayName,
                        _prerequisities.SelectedSimConfig.SimInstallationFolder, _installFolderSelector.SceneryFolderPath, _prerequisities.SelectedSimConfig.ApcFolder,
                        newCredentials, _serialValidator.AuthId, _serialValidator.SerialNumber, true);
                    break;
            }
        }

        /// <summary>
        /// Steps not listed here ignore PREVIOUS; from the disclaimer, Back returns to language
        /// selection and skips the prerequisites page.
        /// </summary>
        private void OnPreviousButtonPressed(ProgressStep currentStep)
        {
            switch (currentStep)
            {
                case ProgressStep.DISCLAIMER:
                    usrActiveControl.Content = _languageSelector;
                    break;
                case ProgressStep.SERIAL:
                    usrActiveControl.Content = _disclaimer;
                    break;
                case ProgressStep.FOLDER:
                    usrActiveControl.Content = _serialValidator;
                    break;
                case ProgressStep.CONFIGURATION:
                    usrActiveControl.Content = _installFolderSelector;
                    break;
            }
        }

        /// <summary>
        /// Shared exit path for the close button and CANCEL: remove the temp download folder, close
        /// the log, optionally start the maintenance tool, then shut down.
        /// </summary>
        private void CloseApp()
        {
            // Remove generated folders from %TEMP%
            ContentInstallation.RemoveFolder(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "DALSARA"));
            _writer.Close();

            // Run maintenance tool if chosen
            if (_finalScreen != null && _finalScreen.RunMaintenanceTool)
            {
                System.Diagnostics.Process.Start(
                  Path.Combine(@"C:\DALSARA-Labs", "LKPR Maintenance Tool", "LKPR Maintenance Tool.exe"));
            }

            // Shutdown ends the application as a whole, not only this window.
            Application.Current.Shutdown();
        }
    }
}
