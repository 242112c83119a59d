/*
 * Runs the prerequisite step of the installer in one of three modes. The constructor resolves the
 * simulator configuration and the airport controller configuration (ApcConfig). It reads them from
 * the chosen simulator when installing and from the configuration beside the running installer
 * otherwise, and reports any failure with a step counter. ProvideCheck logs the detected paths and
 * runs the mode's chain of checks. The first failing check writes a localized message and shows
 * Close, plus Retry when the simulator is running, while passing every check raises Next through
 * the base class.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using DALSARA.Deployment;
using DALSARA.Deployment.SimConfigurations;
using VelteNix.CommonConfigurationDocuments;
using static DALSARA.Deployment.EnvironmentDetection;

namespace VelteNix.FSX.Installer
{
    /// <summary>
    /// Interaction logic for Prerequisities.xaml
    /// </summary>
    public partial class Prerequisities : ProgressStepControl
    {
        /// <summary>
        /// Chooses where the constructor reads ApcConfig from and which check chain ProvideCheck
        /// runs.
        /// </summary>
        public enum InstallerMode
        {
            INSTALL,
            CONFIG,
            UNINSTALL
        }

        /// <summary>
        /// Detected once in the constructor; every check chain starts by comparing it with
        /// UNSUPPORTED.
        /// </summary>
        private WindowsVersion m_winVersion;
        
        private InstallerMode m_mode;
        /// <summary>
        /// Remembered from the last ProvideCheck call with a non-empty name, so that Retry, which
        /// passes null, checks the same product.
        /// </summary>
        private string m_productName;
        /// <summary>
        /// Only read by the install chain, where it must be newer than the installed copy.
        /// </summary>
        private ModuleVersion m_productToInstallVersion;

        private WpfTextProvider m_textProvider;
        private SimulatorType m_selectedSim;
        
        /// <summary>
        /// Kept so ResetSelectedSim can look up another simulator without rebuilding the
        /// collection.
        /// </summary>
        private SimConfigurationCollection _simConfigurationCollection;

        /// <summary>
        /// Set by the constructor or ResetSelectedSim; the check helpers read the simulator paths
        /// and running state from it.
        /// </summary>
        public SimConfiguration SelectedSimConfig { get; set; }
        /// <summary>
        /// Holds the installed-product list that the presence and version checks query.
        /// </summary>
        public AirportControllerConfiguration ApcConfig { get; set; }
        /// <summary>
        /// Set to true by the install chain as soon as an installed copy of the product is found,
        /// even when the version check then rejects it.
        /// </summary>
        public bool IsUpgrade { get; set; }
        /// <summary>
        /// Both paths are only filled by the uninstall chain, and only when ApcConfig lists no
        /// installed products.
        /// </summary>
        public string ProductPathFromFsxCfg { get; set; }
        public string ProductPathFromSceneryCfg { get; set; }

        /// <summary>
        /// Delegates with no version and an UNKNOWN simulator.
        /// </summary>
        public Prerequisities(WpfTextProvider textProvider, InstallerMode mode) : this(textProvider, mode, null, SimulatorType.UNKNOWN)
        {
        }

        public Prerequisities(WpfTextProvider textProvider, InstallerMode mode,
            ModuleVersion productVersion, SimulatorType selectedSim)
        {
            // Counts finished steps for the error message and ends at 8 on success; e.g. a failure
            // while building the simulator configuration collection reports 3.
            var currentStepAsDebug = 0;

            try
            {
                // initialize control
                InitializeComponent();
                currentStepAsDebug++;

                // and set our dialog type to be shown first
                CurrentStep = ProgressStep.PREREQUISITIES;

                m_mode = mode;
                m_productToInstallVersion = productVersion;

                currentStepAsDebug++;

                // check Windows version
                m_winVersion = EnvironmentDetection.GetWinVersion();

                currentStepAsDebug++;

                m_textProvider = textProvider;

                // we can not use prereq connected with selcted sim...
                if (m_mode == InstallerMode.INSTALL)
                {
                    // Installing reads ApcConfig from the selected simulator's ApcFolder; the
                    // simulator type is then taken from the configuration that was found.
                    _simConfigurationCollection = new SimConfigurationCollection();
                    SelectedSimConfig = _simConfigurationCollection.GetSimConfiguration(m_selectedSim);
                    m_selectedSim = selectedSim;

                    currentStepAsDebug++;

                    m_selectedSim = SelectedSimConfig.SimType;

                    currentStepAsDebug++;
                    
                    ApcConfig = AirportControllerConfiguration.GetAirportControlerInfo(SelectedSimConfig.ApcFolder, true);

                    currentStepAsDebug++;
                }
                else
                {
                    //... but we can use it for uninstall
                    _simConfigurationCollection = new SimConfigurationCollection(true);

                    string startPath = AppDomain.CurrentDomain.BaseDirectory;
                    // E.g. a base directory of D:\Setup\ becomes D:\Setup\AirportController when
                    // uninstalling.
                    startPath = m_mode == InstallerMode.UNINSTALL ? Path.Combine(startPath,"AirportController") : startPath;
                    ApcConfig = AirportControllerConfiguration.GetAirportControlerInfo(startPath, false);
                    if (ApcConfig == null)
                    {
                        MessageBox.Show("ApcConfig not found or corrupt!");
                    }

                    currentStepAsDebug++;

                    m_selectedSim = GetSimulator(ApcConfig.SimulatorType);

                    currentStepAsDebug++;

                    SelectedSimConfig = _simConfigurationCollection.GetSimConfiguration(m_selectedSim);

                    currentStepAsDebug++;
                }

                // set suitable texts
                currentStepAsDebug++;

               
                SetCurrentLanguageStrings();

                currentStepAsDebug++;
            }
            catch (Exception ex)
            {
                // The exception is not rethrown, so the control is still created and any property
                // set after the failing step keeps its default.
                StringBuilder sb = new StringBuilder(string.Format("Prerequisities check failed at step {0}", currentStepAsDebug));
                sb.AppendLine();
                // Step 4 is reported while reading SimType in install mode or while mapping the
                // simulator name otherwise; only then are the framework and SimConnect hints
                // added.
                if (currentStepAsDebug == 4)
                {
                    sb.AppendLine("NET Framework 3.5 and/or SimConnect are either not installed,installed incorrectly or corrupt.");
                    sb.AppendLine();
                    sb.AppendLine("Please check following:");
                    sb.AppendLine("- ensure NET Framework 3.5 is installed");
                    sb.AppendLine("- ensure SimConnect v10.0.61259 is installed in GAC (usualy C:\\Windows\\Assembly)");
                    sb.AppendLine("- in case of any P3D version, make sure that Simconnect is properly installed. It can be installed from Prepar3D vX\\redist\\Interface\\FSX-SP2-XPACK\\retail\\lib\\simconnect.msi");
                    sb.AppendLine();
                }
                if (!string.IsNullOrWhiteSpace(ex.Message))
                {
                    sb.AppendLine("Exception details:");
                    sb.AppendLine(string.Format("{0}{1}", Environment.NewLine, ex.Message));
                }

                MessageBox.Show(sb.ToString());
            }

           
        }

        /// <summary>
        /// Checks only the Windows version and that ApcConfig lists at least one product. It logs
        /// the reason and returns false on the first failure, and it does not advance the wizard.
        /// </summary>
        public bool ProvidePreStartCheck()
        {
            if (!IsWinVersionSupported())
            {
                WriteToLog("WinVersion not supported");

                return false;
            }

            if (!IsAnyProductInstalled())
            {
                WriteToLog("No product installed");

                return false;
            }

            return true;
        }

        /// <summary>
        /// The path log lines always use SelectedSimConfig. The simConfig argument, or
        /// SelectedSimConfig when it is null, only decides the DALSARA binaries folder passed to
        /// the config and uninstall chains.
        /// </summary>
        public void ProvideCheck(SimConfiguration simConfig, string productName)
        {
            // if called after button click product name and SimConfig is null
            if (string.IsNullOrEmpty(productName))
            {
                productName = m_productName;
            }
            else
            {
                m_productName = productName;
            }

            if (simConfig == null)
            {
                simConfig = SelectedSimConfig;
            }

            WriteToLog(string.Format("Windows version: {0}", m_winVersion));
            WriteToLog(string.Format("AllUsersProfile path is  {0}", GetPathDisplayString(SelectedSimConfig.AllUsersProfileFolder)));
            WriteToLog(string.Format("Sim AppData path is {0}", GetPathDisplayString(SelectedSimConfig.SimAppDataPath)));
            WriteToLog(string.Format("Sim path is {0}", GetPathDisplayString(SelectedSimConfig.SimInstallationFolder)));
            WriteToLog(string.Format("Sim.CFG path is {0}", GetPathDisplayString(SelectedSimConfig.SimCfgPath)));
            WriteToLog(string.Format("Scenery.CFG path is {0}", GetPathDisplayString(SelectedSimConfig.SceneryCfgPath)));


            string dalsaraFolderPath = ContentInstallation.GetDalsaraBinariesFolder(simConfig);

            // Each chain either ends in GoNext or stops after one helper has shown its message; no
            // value is returned.
            switch (m_mode)
            {
                case InstallerMode.INSTALL:
                    ProvideInstallCheck(productName);
                    break;

                case InstallerMode.CONFIG:
                    ProvideConfigCheck(dalsaraFolderPath, productName);
                    break;

                case InstallerMode.UNINSTALL:
                    ProvideUnistallCheck(dalsaraFolderPath, productName);
                    break;
            }
        }

        public void SetCurrentLanguageStrings()
        {
            btnClose.Content = m_textProvider.GetString("IDS_BTN_CLOSE");
            btnRetry.Content = m_textProvider.GetString("IDS_BTN_RETRY");
        }

        /// <summary>
        /// Switches to another simulator after construction and reloads both configurations. In the
        /// error message, errorCode 0 means the lookup failed and 1 means reading ApcConfig failed;
        /// only the inner message is kept.
        /// </summary>
        public void ResetSelectedSim(SimulatorType selectedSim)
        {
            var errorCode = 0;
            try
            {
                m_selectedSim = selectedSim;
                SelectedSimConfig = _simConfigurationCollection.GetSimConfiguration(m_selectedSim);
                errorCode++;
                ApcConfig = AirportControllerConfiguration.GetAirportControlerInfo(SelectedSimConfig.ApcFolder, true);

            }
            catch (Exception ex)
            {
                throw new Exception(
                    $"Reseting selected sim failed!{Environment.NewLine}{Environment.NewLine}Code: {errorCode}{Environment.NewLine}IsFsx: {selectedSim == SimulatorType.FSX}{Environment.NewLine}Message:{Environment.NewLine}{ex.Message}");
            }
        }


        /// <summary>
        /// Formats a path for the log: null gives null, empty gives empty, and C:\FSX gives
        /// 'C:\FSX'. with a trailing period.
        /// </summary>
        private string GetPathDisplayString(string path)
        {
            if (path == null)
            {
                return "null";
            }

            if (path.Length == 0)
            {
                return "empty";
            }

            return string.Format("'{0}'.", path);
        }

        /// <summary>
        /// The order is Windows version, running simulator, configuration paths, then version. The
        /// first failure logs a line and stops, and the helper that failed has already shown the
        /// user message.
        /// </summary>
        private void ProvideInstallCheck(string productName)
        {
            WriteToLog("Prerequisites check entered...");

            if (!IsWinVersionSupported())
            {
                WriteToLog("Unsupported Windows version!");

                return;
            }

            if (IsSimRunning(productName))
            {
                WriteToLog("The sim is currently running!");

                return;
            }

            if (!AreConfigFilesOk())
            {
                WriteToLog("Incorrect configuration files!");

                return;
            }

            if (!IsSceneryToBeInstalledNewer(productName, m_productToInstallVersion))
            {
                WriteToLog("Newer scenery installed!");

                return;
            }

            WriteToLog("Prerequisites check passed.");

            // all is well, we can move ahead
            GoNext();
        }

        /// <summary>
        /// Unlike the other chains this one writes no log lines, and the config-file lookup it
        /// starts with does nothing outside uninstall mode.
        /// </summary>
        private void ProvideConfigCheck(string dalsaraFolderPath, string productName)
        {
            CheckIfProductIsMentionedInConfigFiles(dalsaraFolderPath, productName);

            // if we can not ascertain windows version we can not proceed
            if (!IsWinVersionSupported()) return;

            // is the airport installed?
            if (!IsAirportInstalled(productName)) return;

            // is Sim (P3D/FSX etc.) running?
            if (IsSimRunning(productName) ) return;

            // are required configuration files ok?
            if (!AreConfigFilesOk()) return;

            // all is well, we can move ahead
            GoNext();
        }

        

        /// <summary>
        /// The product must be installed before the other checks run; the lookup below may first
        /// add an entry for a product found only in the simulator's configuration files.
        /// </summary>
        private void ProvideUnistallCheck(string dalsaraFolderPath, string productName)
        {
            CheckIfProductIsMentionedInConfigFiles(dalsaraFolderPath, productName);

            // if we can not ascertain windows version we can not proceed
            if (!IsWinVersionSupported())
            {
                WriteToLog("Unsupported Windows version!");

                return;
            }

            // is the airport installed?
            if (!IsAirportInstalled(productName))
            {
                WriteToLog(string.Format("'" + productName + "' is not installed.", Array.Empty<object>()));

                return;
            }

            // is Sim (P3D/FSX etc.) running?
            if (IsSimRunning(productName))
            {
                WriteToLog("The sim is currently running!");

                return;
            }

            // are required configuration files ok?
            if (!AreConfigFilesOk())
            {
                WriteToLog("Incorrect configuration files!");

                return;
            }

            // all is well, we can move ahead
            GoNext();
        }

        /// <summary>
        /// Acts only in uninstall mode and only when ApcConfig records no products. The product's
        /// folder is searched in the simulator cfg and in scenery.cfg. If either names it, an entry
        /// with a default version is added so IsAirportInstalled can find it.
        /// </summary>
        private void CheckIfProductIsMentionedInConfigFiles(string dalsaraFolderPath, string product)
        {
            if (m_mode == InstallerMode.UNINSTALL && ApcConfig.InstalledProducts.Count==0)
            {
                ProductPathFromFsxCfg = SelectedSimConfig.GetProductFolderPathFromSimCfg(dalsaraFolderPath, product);
                ProductPathFromSceneryCfg = SelectedSimConfig.GetProductFolderPathFromSceneryCfg(dalsaraFolderPath, product);
                               

                //for the product to uninstall is needed to be mentioned in at least one configuration file. It can be mentioned in both
                if (string.IsNullOrEmpty(ProductPathFromFsxCfg) && string.IsNullOrEmpty(ProductPathFromSceneryCfg))
                {
                    return;
                }

                ProductInfoContainer productInfo = new ProductInfoContainer()
                {
                    ProductName = product,
                    ProductVersion = new ModuleVersion()
                };

                //some products can mention it's libray in Fsx.cfg and some in Scenery.cfg.
                if (string.IsNullOrEmpty(ProductPathFromSceneryCfg))
                {
                    // The simulator cfg path is used only when scenery.cfg gives none, so
                    // scenery.cfg wins when both name a folder.
                    productInfo.ProductFolder = ProductPathFromFsxCfg;
                }
                else
                {
                    productInfo.ProductFolder = ProductPathFromSceneryCfg;
                }

                ApcConfig.InstalledProducts.Add(productInfo);
            }
           
        }
        /// <summary>
        /// The message format receives the product name as {0} and a newline as {1}; only Close is
        /// offered.
        /// </summary>
        private bool IsAirportInstalled(string productName)
        {
            if (ApcConfig.GetProductInfo(productName) != null)
            {
                return true;
            }

            var display = string.Format(m_textProvider.GetString("IDS_PREREQ_SCENERYNOTINSTALLED"), productName, Environment.NewLine);

            SetMessage(display, true, false);

            return false;
        }

        private bool IsAnyProductInstalled()
        {
            var sim = m_selectedSim;

            // With a null product list the lifted comparison null > 0 is false, so this counts as
            // nothing installed.
            var found = ApcConfig.InstalledProducts?.Count() > 0;

            m_selectedSim = sim;

            if (found)
            {
                return true;
            }

            var display = string.Format(m_textProvider.GetString("IDS_PREREQ_NOSCENERYINSTALLED"), Environment.NewLine);

            SetMessage(display, true, false);

            return false;
        }

        /// <summary>
        /// UNSUPPORTED is the only rejected value, so any other detection result passes.
        /// </summary>
        private bool IsWinVersionSupported()
        {
            if (m_winVersion != WindowsVersion.UNSUPPORTED)
            {
                return true;
            }

            var display = string.Format(m_textProvider.GetString("IDS_PREREQ_WINDOWSVERSIONNOTSUPPORTED"), Environment.NewLine);

            SetMessage(display, true, false);

            return false;
        }

        /// <summary>
        /// This is the only failure that also shows Retry, letting the user close the simulator and
        /// rerun the chain. Here the newline is {0} and the product name is {1}.
        /// </summary>
        private bool IsSimRunning(string productName)
        {
            if (!SelectedSimConfig.IsSimRunning())
            {
                return false;
            }

            var display = string.Format(m_textProvider.GetString("IDS_PREREQ_SIMULATORRUNNING"), Environment.NewLine, productName);

            SetMessage(display, true, true);

            return true;
        }

        /// <summary>
        /// Passes only when the simulator folder, its cfg path and its scenery.cfg path are all
        /// non-empty; whether the files exist is not checked here.
        /// </summary>
        private bool AreConfigFilesOk()
        {
            if (!string.IsNullOrEmpty(SelectedSimConfig.SimInstallationFolder)
                && !string.IsNullOrEmpty(SelectedSimConfig.SimCfgPath)
                && !string.IsNullOrEmpty(SelectedSimConfig.SceneryCfgPath))
            {
                return true;
            }

            var display = string.Format(m_textProvider.GetString("IDS_PREREQ_FSXCONFIGFILESCORRUPTED"), Environment.NewLine);

            SetMessage(display, true, false);


            return false;
        }

        /// <summary>
        /// E.g. installed 1.0 and new 1.1 give CompareTo 1, and the install proceeds. An equal
        /// version gives 0 and is rejected just like an older one. A missing installed entry always
        /// passes.
        /// </summary>
        private bool IsSceneryToBeInstalledNewer(string productName, ModuleVersion sceneryToBeInstaledVersion)
        {
            // get symbolic info about currently airporr installed...
            ProductInfoContainer installedAirport = ApcConfig?.GetProductInfo(productName);
            if (installedAirport == null)
            {
                // ...if installedAirport is null, it means we do not have this airport installed so we can proceed further
                return true;
            }

            // ...upgrade flag is set to true in this case, so in case of newer version to install 
            // and then trying to bail out we will properly uninstall all changes
            IsUpgrade = true;

            // ...if sceneryToBeInstaledVersion is newer (FirstParameter==sceneryToBeInstaledVersion) we can also proceed further
            if (sceneryToBeInstaledVersion.CompareTo(installedAirport.ProductVersion) == 1)
            {
                return true;
            }

            // otherwise we reject to proceed further
            var display = string.Format(m_textProvider.GetString("IDS_PREREQ_NEWERVERSIONINSTALLED"), Environment.NewLine);

            SetMessage(display, true, false);

            return false;
        }

        /// <summary>
        /// The already formatted text goes through SetTexBlockContent as a string id. A key that
        /// matches no resource gets itself back from the lookup, so the text is shown as is with
        /// its [b] markers applied. Without Retry, the Retry button is collapsed and Close is
        /// centered with zero margin.
        /// </summary>
        private void SetMessage(string messageId, bool cancelVisible, bool retryVisible)
        {
            m_textProvider.SetTexBlockContent(txbMessage, messageId);

            btnClose.Visibility = cancelVisible ? Visibility.Visible : Visibility.Hidden;
            btnRetry.Visibility = retryVisible ? Visibility.Visible : Visibility.Hidden;

            if (!retryVisible)
            {
                btnRetry.Visibility = Visibility.Collapsed;

                btnClose.Margin = new Thickness(0);

                btnClose.HorizontalAlignment = HorizontalAlignment.Center;
            }
        }
      

        /// <summary>
        /// Raises ButtonPressed with NEXT just as a Next click would.
        /// </summary>
        private void GoNext()
        {
            OnNextClick(this, new RoutedEventArgs());
        }

        /// <summary>
        /// Null arguments make ProvideCheck reuse the remembered product and SelectedSimConfig.
        /// </summary>
        private void OnRetryClick(object sender, RoutedEventArgs e)
        {

            // just provoke the rest of the check
            ProvideCheck(null, null);
        }

        /// <summary>
        /// Maps the simulator name stored in ApcConfig.SimulatorType to the enum; any other name
        /// yields UNKNOWN.
        /// </summary>
        private SimulatorType GetSimulator(string simulator)
        {
            switch (ApcConfig.SimulatorType) {
                case "Flight Simulator X":
                    return SimulatorType.FSX;
                case "Flight Simulator X - Steam Edition":
                    return SimulatorType.FSX_SE;
                case "Prepar3D V3":
                    return SimulatorType.P3Dv3;
                case "Prepar3D V4":
                    return SimulatorType.P3Dv4;
                case "Prepar3D V5":
                    return SimulatorType.P3Dv5;
                default:
                    return SimulatorType.UNKNOWN;
            }
        }
    }
}
