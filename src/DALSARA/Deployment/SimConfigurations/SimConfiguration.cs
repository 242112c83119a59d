/*
 * Describes one installed flight simulator: its installation folder, the configuration folders
 * that exist, and the sim, scenery, simobjects, exe.xml and dll.xml documents those folders hold.
 * A subclass sets SimInstallationFolder, for instance through
 * SetSimInstallationFolderFromRegistry. FindConfigurationFolders must run before
 * FindConfigurationFiles, because every file search loops over ConfigurationFolders. From these
 * results GetConfigurationState derives and caches the state that IsPresent, IsValid and ToString
 * report. The Clean and GetProductFolderPath methods then read or edit those same files through
 * path properties that take the first document of each collection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using DALSARA.Deployment.ConfigurationDocuments;
using DALSARA.Deployment.ConfigurationIssues;
using VelteNix.CommonConfigurationDocuments;

namespace DALSARA.Deployment.SimConfigurations
{
    public abstract class SimConfiguration
    {
        protected bool _suppressed;
        /// <summary>
        /// Last state computed by GetConfigurationState, read back by State.
        /// </summary>
        protected SimConfigurationState _state;
        /// <summary>
        /// Not assigned in this class; IsSimRunning returns false while either of these is blank.
        /// </summary>
        protected string _simProcessname;
        protected string _simMainWindowTitle;
        /// <summary>
        /// Lazy caches for the two folder properties below; a blank value means not resolved yet.
        /// </summary>
        private string _dalsaraFolder;
        private string _dalsaraDocumentsFolder;
        public abstract AirportControllerConfiguration GetAirportControlerConfiguration();
        protected abstract void FindSimInstallationFolder();
        protected abstract void Evaluate();

        public string DisplayName { get; set; }
        /// <summary>
        /// While _state equals Unknown, reading this recomputes through GetConfigurationState,
        /// which always stores a non-Unknown value. Later reads return that cached value, so
        /// changes to folders or files only show after GetConfigurationState is called again.
        /// </summary>
        public SimConfigurationState State
        {
            get
            {
                if (!this._state.Equals(SimConfigurationState.Unknown))
                    return this._state;
                return this.GetConfigurationState();
            }
        }
        /// <summary>
        /// True for RegistryOnly, FragmentsOnly and Valid; false for NotPresent and Unknown.
        /// </summary>
        public bool IsPresent
        {
            get
            {
                if (this.State != SimConfigurationState.Unknown)
                    return this.State != SimConfigurationState.NotPresent;
                return false;
            }
        }
        public bool IsValid { get { return this.State.Equals(SimConfigurationState.Valid); } }
        public bool IsSteamEdition { get; set; }
        public SimulatorType SimType { get; set; }
        public string SimInstallationFolder { get; protected set; }
        public string SimulatorExeVersion { get; private set; }
        public List<string> InstalledSimconnects { get; private set; }
        /// <summary>
        /// Resolved per SimType on first use and cached. FSX, FSX_SE and P3Dv3 use a Telrebex
        /// subfolder of the installation folder, which must be set, since Path.Combine throws on
        /// null. P3Dv4 and P3Dv5 use a fixed root on drive C. Any other SimType leaves the cache
        /// null, so the getter returns null and tries again on the next read.
        /// </summary>
        public string DalsaraBinariesFolder
        {
            get
            {
                if (string.IsNullOrWhiteSpace(this._dalsaraFolder))
                {
                    switch (this.SimType)
                    {
                        case SimulatorType.FSX:
                        case SimulatorType.FSX_SE:
                        case SimulatorType.P3Dv3:
                            this._dalsaraFolder = Path.Combine(this.SimInstallationFolder, "Telrebex");
                            break;
                        case SimulatorType.P3Dv4:
                        case SimulatorType.P3Dv5:
                            this._dalsaraFolder = "C:\\DALSARA-Labs";
                            break;
                    }
                }
                return this._dalsaraFolder;
            }
        }
        /// <summary>
        /// Cached like DalsaraBinariesFolder. P3Dv4 and P3Dv5 resolve under the user's Documents
        /// folder, in a version-named add-ons subfolder with a DALSARA-Labs folder inside it.
        /// Unlisted types return null.
        /// </summary>
        public string DalsaraDocumentsFolder
        {
            get
            {
                if (string.IsNullOrWhiteSpace(this._dalsaraDocumentsFolder))
                {
                    switch (this.SimType)
                    {
                        case SimulatorType.FSX:
                        case SimulatorType.FSX_SE:
                        case SimulatorType.P3Dv3:
                            this._dalsaraDocumentsFolder = Path.Combine(this.SimInstallationFolder, "Telrebex");
                            break;
                        case SimulatorType.P3Dv4:
                            this._dalsaraDocumentsFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                            this._dalsaraDocumentsFolder = Path.Combine(this._dalsaraDocumentsFolder, "Prepar3D v4 Add-ons", "DALSARA-Labs");
                            break;
                        case SimulatorType.P3Dv5:
                            this._dalsaraDocumentsFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                            this._dalsaraDocumentsFolder = Path.Combine(this._dalsaraDocumentsFolder, "Prepar3D v5 Add-ons", "DALSARA-Labs");
                            break;
                    }
                }
                return this._dalsaraDocumentsFolder;
            }
        }
        public virtual string AddOnPackagesFolder { get { return null; } }
        /// <summary>
        /// Null whenever the binaries folder cannot be resolved, so callers must check before
        /// combining further paths onto it.
        /// </summary>
        public string ApcFolder
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(this.DalsaraBinariesFolder))
                    return Path.Combine(this.DalsaraBinariesFolder, "AirportController");
                return null;
            }
        }
        public List<ConfigFolder> ConfigurationFolders { get; protected set; }
        public ConfigurationDocumentCollection<AddOnConfigurationDocument> ExeXmlCollection { get; set; }
        public ConfigurationDocumentCollection<AddOnConfigurationDocument> DllXmlCollection { get; set; }
        /// <summary>
        /// First exe.xml found; folders are searched in the order of ConfigurationFolders, which
        /// follows ConfigFolderType. Null when none was found.
        /// </summary>
        public AddOnConfigurationDocument ExeXml
        {
            get
            {
                if (this.ExeXmlCollection.Count < 1)
                    return null;
                return this.ExeXmlCollection[0];
            }
        }
        public AddOnConfigurationDocument DllXml
        {
            get
            {
                if (this.DllXmlCollection.Count < 1)
                    return null;
                return this.DllXmlCollection[0];
            }
        }
        public ConfigurationDocumentCollection<SimConfigurationDocument> SimConfigFileCollection { get; set; }
        public ConfigurationDocumentCollection<SceneryConfigurationDocument> SceneryConfigFileCollection { get; set; }
        public ConfigurationDocumentCollection<SimObjectsConfigurationDocument> SimobjectsConfigFileCollection { get; set; }
        /// <summary>
        /// Like ExeXml, each of these returns the document from the earliest folder that had one,
        /// or null.
        /// </summary>
        public SimConfigurationDocument SimCfgFile
        {
            get
            {
                if (this.SimConfigFileCollection.Count < 1)
                    return null;
                return this.SimConfigFileCollection[0];
            }
        }
        public SceneryConfigurationDocument SceneryCfgFile
        {
            get
            {
                if (this.SceneryConfigFileCollection.Count < 1)
                    return null;
                return this.SceneryConfigFileCollection[0];
            }
        }
        public SimObjectsConfigurationDocument SimObjectsCfgFile
        {
            get
            {
                if (this.SimobjectsConfigFileCollection.Count < 1)
                    return null;
                return this.SimobjectsConfigFileCollection[0];
            }
        }
        /// <summary>
        /// These path properties dereference the first document directly, so the matching file must
        /// have been found before they are read.
        /// </summary>
        public string SimCfgPath { get { return this.SimCfgFile.FullName; } }
        public string SceneryCfgPath { get { return this.SceneryCfgFile.FullName; } }
        /// <summary>
        /// Joins the document's folder with its FileName. For a placeholder from a failed load,
        /// FileName is already a full path, and Path.Combine returns a rooted second argument
        /// unchanged.
        /// </summary>
        public string ExeXmlPath { get { return Path.Combine(ExeXml.Folder.FullPath, ExeXml.FileName); } }
        /// <summary>
        /// Each needs a folder of that type in ConfigurationFolders, because GetConfigFolder
        /// returns null otherwise.
        /// </summary>
        public string SimAppDataPath { get { return this.GetConfigFolder(ConfigFolderType.LocalAppDataFolder).FullPath; } }
        public string AllUsersProfileFolder { get { return this.GetConfigFolder(ConfigFolderType.ProgramDataFolder).FullPath; } }
        public List<SimObject> SimObjects { get; set; }
        public SimConfiguration(string displayName) { this.DisplayName = displayName; }
        /// <summary>
        /// Compares only the first process with the given name, exactly and case-sensitively,
        /// against the expected title. Example: two instances where only the second has the
        /// expected title give false.
        /// </summary>
        public virtual bool IsSimRunning()
        {
            if (string.IsNullOrWhiteSpace(this._simProcessname) || string.IsNullOrWhiteSpace(this._simMainWindowTitle))
                return false;
            Process[] processesByName = Process.GetProcessesByName(this._simProcessname);
            return processesByName != null && processesByName.Length != 0 && processesByName[0].MainWindowTitle.Equals(_simMainWindowTitle);
        }
        /// <summary>
        /// SimConfigurationCollection calls this on the FSX SE configuration when it and FSX are
        /// both valid and share one installation folder.
        /// </summary>
        public void SetSuppressed() { this._suppressed = true; }
        /// <summary>
        /// Combines two signals: an installation folder, and fragments. Fragments means any
        /// configuration folder, or a valid sim or scenery collection, plus a valid simobjects
        /// collection for the P3D types. Example: a folder set with no configuration folders and no
        /// valid files gives RegistryOnly; no folder but one configuration folder gives
        /// FragmentsOnly.
        /// </summary>
        public SimConfigurationState GetConfigurationState()
        {
            bool hasInstallFolder = !string.IsNullOrWhiteSpace(this.SimInstallationFolder);
            // Needs ConfigurationFolders and the three collections to exist, that is,
            // FindConfigurationFolders and FindConfigurationFiles must have run.
            bool hasConfigFolders = this.ConfigurationFolders.Count > 0;
            bool simConfigValid = this.SimConfigFileCollection.IsValid;
            bool sceneryConfigValid = this.SceneryConfigFileCollection.IsValid;
            bool simobjectsConfigValid = this.SimobjectsConfigFileCollection.IsValid;
            bool isP3d = this.SimType == SimulatorType.P3Dv3 || this.SimType == SimulatorType.P3Dv4 || this.SimType == SimulatorType.P3Dv5;
            bool hasFragments = hasConfigFolders | simConfigValid | sceneryConfigValid;
            // The simobjects collection counts only for P3Dv3, P3Dv4 and P3Dv5; for the FSX types
            // its validity is ignored.
            if (isP3d)
                hasFragments |= simobjectsConfigValid;
            // Starting from NotPresent ensures the state never stays Unknown after this call,
            // which is what lets State cache the result.
            this._state = SimConfigurationState.NotPresent;
            if (hasInstallFolder & hasFragments)
                this._state = SimConfigurationState.Valid;
            else if (hasInstallFolder)
                this._state = SimConfigurationState.RegistryOnly;
            else if (hasFragments)
                this._state = SimConfigurationState.FragmentsOnly;
            return this._state;
        }
        /// <summary>
        /// Reads State, so it may trigger the first evaluation; NotPresent and any state not listed
        /// both report not present.
        /// </summary>
        public string GetStateDisplayName()
        {
            switch (this.State)
            {
                case SimConfigurationState.RegistryOnly:
                    return string.Format("'{0}' simulator configuration is not valid; only registry records persisted.", this.SimType);
                case SimConfigurationState.FragmentsOnly:
                    return string.Format("'{0}' simulator is present but configuration is not valid.", this.SimType);
                case SimConfigurationState.Valid:
                    return string.Format("'{0}' simulator is present and its configuration is valid.", this.SimType);
                default:
                    return string.Format("'{0}' simulator is not present.", this.SimType);
            }
        }
        /// <summary>
        /// Returns the first folder of the given type in ConfigurationFolders order, or null.
        /// </summary>
        public ConfigFolder GetConfigFolder(ConfigFolderType type)
        {
            foreach (ConfigFolder configurationFolder in this.ConfigurationFolders)
            {
                if (configurationFolder.Type.Equals(type))
                    return configurationFolder;
            }
            return null;
        }
        /// <summary>
        /// Returns after the state line when the simulator is not present. Otherwise it adds the
        /// installation folder, each configuration folder with its type, and then each document
        /// collection under its own heading.
        /// </summary>
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder("=============================================================================");
            stringBuilder.AppendLine();
            stringBuilder.Append(this.GetStateDisplayName());
            stringBuilder.AppendLine();
            if (!this.IsPresent)
                return stringBuilder.ToString();
            if (this.IsSteamEdition)
                stringBuilder.AppendLine("Flight Simulator is the STEAM edition.");
            stringBuilder.AppendLine();
            stringBuilder.AppendLine("Sim Installation folder is:" + Environment.NewLine + "'" + this.SimInstallationFolder + "'");
            stringBuilder.AppendLine();
            if (this.ConfigurationFolders.Count > 0)
            {
                stringBuilder.AppendLine("Configuration folders are:");
                foreach (ConfigFolder configurationFolder in this.ConfigurationFolders)
                    stringBuilder.AppendLine(string.Format("[{0}]: {1}", configurationFolder.Type, configurationFolder.FullPath));
                stringBuilder.AppendLine();
            }
            this.SimConfigFileCollection.AddListToReport(stringBuilder, "Simulator Configuration files are:");
            this.SceneryConfigFileCollection.AddListToReport(stringBuilder, "Scenery Configuration files are:");
            this.ExeXmlCollection.AddListToReport(stringBuilder, "Found EXE.XML files are:");
            this.DllXmlCollection.AddListToReport(stringBuilder, "Found DLL.XML files are:");
            this.SimobjectsConfigFileCollection.AddListToReport(stringBuilder, "Found Simobjects.CFG files are:");
            return stringBuilder.ToString();
        }
        /// <summary>
        /// Removes two entries from the SimObjectPaths value under [Main]: the common simobjects
        /// folder below dalsaraFolderPath, and the Simobjects folder of the product's scenery. Both
        /// removals are attempted, because &amp; does not short-circuit, and the method returns
        /// true only if both report success. Example: dalsaraFolderPath C:\X targets
        /// C:\X\AirportController\CommonResources\Simobjects.
        /// </summary>
        public bool CleanSimCfg(string sceneryFolderPath, string dalsaraFolderPath)
        {
            IniFile iniFile = new IniFile(this.SimCfgPath);
            ValueArray valueArray = iniFile.GetValueArray("Main", "SimObjectPaths");
            bool commonPathRemoved = valueArray.RemoveValue(Path.Combine(dalsaraFolderPath, "AirportController", "CommonResources", "Simobjects"));
            bool sceneryPathRemoved = valueArray.RemoveValue(Path.Combine(sceneryFolderPath, "Simobjects"));
            return commonPathRemoved & sceneryPathRemoved;
        }
        /// <summary>
        /// The product's own path section is always removed. The shared common section is removed
        /// only when removingCompleteApc is true; otherwise that half counts as success.
        /// </summary>
        public bool CleanSimobjectsCfg(bool removingCompleteApc)
        {
            SimObjectPathSectionCollection pathSectionCollection = new IniFile(this.SimObjectsCfgFile.FullName).GetSimObjectPathSections();
            bool productSectionRemoved = pathSectionCollection.RemovePathSection("Mega Airport Prague Simobjects");
            bool apcSectionRemoved = removingCompleteApc ? pathSectionCollection.RemovePathSection("APC Common Simobjects") : true;
            return productSectionRemoved & apcSectionRemoved;
        }
        /// <summary>
        /// Returns false when the scenery file yields no section collection; otherwise returns the
        /// result of removing the section for productName.
        /// </summary>
        public bool CleanSceneryCfg(string productName)
        {
            IniFile iniFile = new IniFile(this.SceneryCfgPath);
            if (iniFile == null)
                return false;
            ScenerySectionCollection scenerySections = iniFile.GetScenerySections();
            if (scenerySections == null)
                return false;
            return scenerySections.RemoveScenerySection(productName);
        }
        /// <summary>
        /// Rereads exe.xml from ExeXmlPath with SimLaunchDocument instead of using the copy in
        /// ExeXmlCollection. It then removes the controller's launch entry and writes the file
        /// back. Returns false when the entry is absent or when removal or saving throws; reading
        /// happens outside the try.
        /// </summary>
        public bool CleanExeXml()
        {
            SimLaunchDocument simLaunchDocument = SimLaunchDocument.Deserialize(this.ExeXmlPath);
            LaunchAddon launchAddon = simLaunchDocument.GetLaunchAddon("DALSARA.APController");
            if (launchAddon == null)
                return false;
            try
            {
                simLaunchDocument.RemoveLaunchAddon(launchAddon);
                simLaunchDocument.Serialize(this.ExeXmlPath);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Opens the key under HKLM in the given registry view, reads SetupPath, and falls back to
        /// install_path when SetupPath is blank. A missing key leaves SimInstallationFolder
        /// unchanged; a key with neither value sets it to null.
        /// </summary>
        protected void SetSimInstallationFolderFromRegistry(string subKey, Microsoft.Win32.RegistryView regView, string cfgFileName)
        {
            Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, regView).OpenSubKey(subKey);
            if (registryKey == null)
                return;
            string installFolder = (string)registryKey.GetValue("SetupPath");
            if (string.IsNullOrWhiteSpace(installFolder))
                installFolder = (string)registryKey.GetValue("install_path");
            this.SimInstallationFolder = installFolder;
        }
        /// <summary>
        /// Reads the file-version resource of the named file inside the installation folder, then
        /// rescans the installed SimConnect assemblies. When the folder, the name or the file is
        /// missing, it returns without doing either.
        /// </summary>
        protected void SetExeVersion(string cfgFileName)
        {
            if (string.IsNullOrWhiteSpace(this.SimInstallationFolder) || string.IsNullOrWhiteSpace(cfgFileName))
                return;
            string simCfgFullPath = Path.Combine(this.SimInstallationFolder, cfgFileName);
            if (string.IsNullOrWhiteSpace(simCfgFullPath) || !File.Exists(simCfgFullPath))
                return;
            this.SimulatorExeVersion = this.GetAssemblyVersion(simCfgFullPath);
            this.FindSimconnects();
        }
        /// <summary>
        /// Depth-first walk that adds any directory whose full path contains simconnect in any
        /// letter case, and does not descend into it. Example: Assembly\A\SimConnectX is added and
        /// its children are not visited.
        /// </summary>
        private void SearchSimconnectFolder(DirectoryInfo parentFolder, List<DirectoryInfo> simconnectFolders)
        {
            foreach (DirectoryInfo directory in parentFolder.GetDirectories())
            {
                if (!directory.FullName.ToLower().Contains("simconnect"))
                    this.SearchSimconnectFolder(directory, simconnectFolders);
                else
                    simconnectFolders.Add(directory);
            }
        }
        /// <summary>
        /// Searches the Windows Assembly folder. For each match it takes the first subfolder and
        /// that subfolder's first file, and records the subfolder's version-like name together with
        /// the file's version. Each call replaces InstalledSimconnects.
        /// </summary>
        private void FindSimconnects()
        {
            DirectoryInfo parentFolder = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Assembly"));
            List<DirectoryInfo> simconnectFolders = new List<DirectoryInfo>();
            this.InstalledSimconnects = new List<string>();
            this.SearchSimconnectFolder(parentFolder, simconnectFolders);
            foreach (DirectoryInfo directoryInfo in simconnectFolders)
            {
                DirectoryInfo[] directories = directoryInfo.GetDirectories();
                FileInfo[] files = directories[0].GetFiles();
                this.InstalledSimconnects.Add(this.GetSimConnectVersionString(directories[0].FullName, this.GetAssemblyVersion(files[0].FullName)));
            }
        }
        /// <summary>
        /// Tries every ConfigFolderType by casting 0 to n-1, which requires the enum values to run
        /// contiguously from zero. Types for which GetConfigFolder returns null are skipped, so the
        /// list keeps enum order.
        /// </summary>
        protected void FindConfigurationFolders(string relativePath)
        {
            this.ConfigurationFolders = new List<ConfigFolder>();
            int length = Enum.GetNames(typeof(ConfigFolderType)).Length;
            for (int index = 0; index < length; ++index)
            {
                ConfigFolder configFolder = ConfigFolder.GetConfigFolder((ConfigFolderType)index, relativePath);
                if (configFolder != null)
                    this.ConfigurationFolders.Add(configFolder);
            }
        }
        /// <summary>
        /// Each step builds a new collection from ConfigurationFolders, so FindConfigurationFolders
        /// must run first; the simobjects search also takes the installation folder.
        /// </summary>
        protected void FindConfigurationFiles(string simConfigurationDocumentName)
        {
            this.FindSimConfigurationFiles(simConfigurationDocumentName);
            this.FindApplicationConfigurationFiles();
            this.FindLibraryConfigurationFiles();
            this.FindSceneryConfigFiles();
            this.FindSimObjectConfigFiles(this.SimInstallationFolder);
        }
        private void FindSimConfigurationFiles(string simConfigurationDocumentName)
        {
            this.SimConfigFileCollection = new ConfigurationDocumentCollection<SimConfigurationDocument>();
            foreach (ConfigFolder configurationFolder in this.ConfigurationFolders)
            {
                SimConfigurationDocument configurationDocument = SimConfigurationDocument.GetSimConfig(configurationFolder, simConfigurationDocumentName);
                if (configurationDocument != null)
                    this.SimConfigFileCollection.Add(configurationDocument);
            }
            // An empty collection is left not valid, so a registry record alone stays RegistryOnly.
            if (this.SimConfigFileCollection.Count > 0)
                this.SimConfigFileCollection.Evaluate();
        }
        private void FindApplicationConfigurationFiles()
        {
            this.ExeXmlCollection = new ConfigurationDocumentCollection<AddOnConfigurationDocument>();
            this.FindAddOnConfigurationDocuments(this.ExeXmlCollection, "exe.xml", AddOnType.EXE);
        }
        private void FindLibraryConfigurationFiles()
        {
            this.DllXmlCollection = new ConfigurationDocumentCollection<AddOnConfigurationDocument>();
            this.FindAddOnConfigurationDocuments(this.DllXmlCollection, "dll.xml", AddOnType.DLL);
        }
        /// <summary>
        /// Adds each document that was found and flattens its entries into the collection's Items,
        /// tagging each entry EXE or DLL. Evaluate runs here even on an empty collection, unlike
        /// the sim, scenery and simobjects searches.
        /// </summary>
        private void FindAddOnConfigurationDocuments(
          ConfigurationDocumentCollection<AddOnConfigurationDocument> documentCollection,
          string documentName,
          AddOnType type)
        {
            foreach (ConfigFolder configurationFolder in this.ConfigurationFolders)
            {
                AddOnConfigurationDocument configurationDocument = this.FindAddOnConfigurationDocument(configurationFolder, documentName);
                if (configurationDocument != null)
                {
                    documentCollection.Add(configurationDocument);
                    foreach (LaunchAddon launchAddon in configurationDocument.Addons)
                    {
                        launchAddon.Type = type;
                        documentCollection.Items.Add(launchAddon);
                    }
                }
            }
            documentCollection.Evaluate();
        }
        /// <summary>
        /// Null when the folder path or the name is blank, or when the file is absent; otherwise
        /// the result of Deserialize, which may be a placeholder not marked valid.
        /// </summary>
        private AddOnConfigurationDocument FindAddOnConfigurationDocument(
          ConfigFolder folder,
          string docName)
        {
            if (string.IsNullOrWhiteSpace(folder.FullPath) || string.IsNullOrWhiteSpace(docName))
                return null;
            FileInfo fileInfo = new FileInfo(Path.Combine(folder.FullPath, docName));
            if (!fileInfo.Exists)
                return null;
            return AddOnConfigurationDocument.Deserialize(fileInfo.FullName, folder);
        }
        private void FindSceneryConfigFiles()
        {
            this.SceneryConfigFileCollection = new ConfigurationDocumentCollection<SceneryConfigurationDocument>();
            foreach (ConfigFolder configurationFolder in this.ConfigurationFolders)
            {
                SceneryConfigurationDocument configurationDocument = SceneryConfigurationDocument.GetSceneryConfig(configurationFolder);
                if (configurationDocument != null)
                {
                    this.SceneryConfigFileCollection.Add(configurationDocument);
                    // Each section is tagged with its source folder before being added to the
                    // shared Items list.
                    foreach (ScenerySection scenerySection in configurationDocument.Sections)
                    {
                        scenerySection.FolderOfOrigin = configurationFolder;
                        this.SceneryConfigFileCollection.Items.Add(scenerySection);
                    }
                }
            }
            if (this.SceneryConfigFileCollection.Count > 0)
                this.SceneryConfigFileCollection.Evaluate();
        }
        /// <summary>
        /// simFolder is passed to GetSimobjectsConfig along with each configuration folder.
        /// </summary>
        private void FindSimObjectConfigFiles(string simFolder)
        {
            this.SimobjectsConfigFileCollection = new ConfigurationDocumentCollection<SimObjectsConfigurationDocument>();
            foreach (ConfigFolder configurationFolder in this.ConfigurationFolders)
            {
                SimObjectsConfigurationDocument configurationDocument = SimObjectsConfigurationDocument.GetSimobjectsConfig(simFolder, configurationFolder);
                if (configurationDocument != null)
                {
                    this.SimobjectsConfigFileCollection.Add(configurationDocument);
                    foreach (SimObjectsPathSection section in configurationDocument.Sections)
                    {
                        section.FolderOfOrigin = configurationFolder;
                        this.SimobjectsConfigFileCollection.Items.Add(section);
                    }
                }
            }
            if (this.SimobjectsConfigFileCollection.Count > 0)
                this.SimobjectsConfigFileCollection.Evaluate();
        }
        /// <summary>
        /// Creates SimObjects on first use and appends to it, so repeated calls accumulate. Each
        /// direct subfolder of the section's path yields one SimObject, preferring aircraft.cfg
        /// over sim.cfg; folders with neither file are skipped.
        /// </summary>
        private void FindSimObjects(SimObjectsPathSection section)
        {
            if (this.SimObjects == null)
                this.SimObjects = new List<SimObject>();
            DirectoryInfo directoryInfo = new DirectoryInfo(section.AbsolutePath);
            foreach (DirectoryInfo directory in directoryInfo.GetDirectories())
            {
                FileInfo[] aircraftCfgFiles = directory.GetFiles("aircraft.cfg");
                FileInfo[] simCfgFiles = directory.GetFiles("sim.cfg");
                SimObject simObject = null;
                if (aircraftCfgFiles.Length != 0)
                    simObject = new SimObject(aircraftCfgFiles[0].FullName);
                else if (simCfgFiles.Length != 0)
                    simObject = new SimObject(simCfgFiles[0].FullName);
                if (simObject != null)
                    this.SimObjects.Add(simObject);
            }
        }

        public string GetProductFolderPathFromSimCfg(string dalsaraFolderPath, string productName)
        {
            IniFile iniFile = new IniFile(this.SimCfgPath);
            ValueArray valueArray = iniFile.GetValueArray("Main", "SimObjectPaths");
            // Matches the common simobjects path exactly, case included; productName is not used.
            string searchTerm = Path.Combine(dalsaraFolderPath, "AirportController", "CommonResources", "Simobjects");
            // On a match it returns the search string itself; otherwise it returns null.
            foreach (string simObjectPath in valueArray.Values)
            {
                if (simObjectPath.Equals(searchTerm))
                    return simObjectPath;
            }
            return null;
        }
        public string GetProductFolderPathFromSceneryCfg(string dalsaraFolderPath, string productName)
        {
            IniFile iniFile = new IniFile(this.SceneryCfgPath);
            ScenerySectionCollection scenerySections = iniFile.GetScenerySections();
            // The installer writes the product's area with the product name as its title and the
            // scenery folder as Local.
            foreach (ScenerySection section in scenerySections.Sections)
            {
                // Exact, case-sensitive title match; returns the Local path of the first matching
                // section, or null.
                if (section.Title.Equals(productName))
                    return section.Local;
            }
            return null;
        }
        private string GetAssemblyVersion(string fullPath)
        {
            // FileVersion comes from the file's version resource and is null when the file has
            // none.
            return FileVersionInfo.GetVersionInfo(fullPath).FileVersion;
        }

        private string GetSimConnectVersionString(
          string containingFolderName,
          string assemblyVersion)
        {
            // Each . in the pattern matches any character. The token is two digits, one digit,
            // five digits and one digit, with any single character between each group.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("\\d{2}.\\d.\\d{5}.\\d");
            // Example: a folder name containing 12.3.45678.9 and an assembly version of
            // 12.3.45678.9 give 12.3.45678.9 (12.3.45678.9). A string with no match contributes an
            // empty part.
            return regex.Match(containingFolderName).Value + " (" + regex.Match(assemblyVersion).Value + ")";
        }
    }
}
