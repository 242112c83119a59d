using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using DALSARA.Deployment;
using DALSARA.Deployment.ConfigurationDocuments;
using DALSARA.Deployment.SimConfigurations;
using VelteNix.CommonConfigurationDocuments;

namespace VelteNix.FSX.Installer
{
    public class ContentInstallation
    {
        public static int GetAvailableDiskSpace(string driveName)
        {
            foreach (DriveInfo d in DriveInfo.GetDrives())
            {
                if (d.IsReady && d.Name.Equals(driveName))
                {
                    // The free space is returned in whole megabytes; -1 means no ready drive
                    // matched. The drive name must match exactly as DriveInfo reports it, for
                    // example "C:\".
                    return (int)(d.TotalFreeSpace / 1024 / 1024);
                }
            }

            return -1;
        }

        /// <summary>
        /// Decompress Apc contents into the dalsara folder
        /// </summary>
        /// <param name="dalsaraFolderPath"></param>
        /// <param name="tempFolder"></param>
        /// <returns></returns>
        public static ModuleVersion DecompressApcData(string dalsaraFolderPath, string tempFolder)
        {
            // Both archives below are extracted into the same folder, so a file in the second
            // archive overwrites a file with the same relative path from the first.
            string folderPath = Path.Combine(dalsaraFolderPath, "AirportController");

            //Decompress LKPR_APC_DATA.zip into the "AirportController" folder
            string zipFileFullPath = Path.Combine(tempFolder, "lkpr_apc_data.zip");
            Decompress(zipFileFullPath, folderPath);

            //decompress the autogen_modifier folder
            zipFileFullPath = Path.Combine(tempFolder, "lkpr_autogen_modifier.zip");
            Decompress(zipFileFullPath, folderPath);

            //get APC version
            FileInfo apcExe = new FileInfo(Path.Combine(folderPath, "APController.exe"));

            // The version is read from the assembly metadata of the extracted executable, so it
            // reflects what was actually unpacked; this throws if the file is missing or is not a
            // .NET assembly.
            return ModuleVersion.ParseVersion(AssemblyName.GetAssemblyName(apcExe.FullName).Version);
        }

        /// <summary>
        /// Decompress Maintenance tool contents into the MaintenanceTool folder
        /// </summary>
        /// <param name="dalsaraFolderPath"></param>
        /// <param name="tempFolder"></param>
        /// <returns></returns>
        public static void DecompressMaintenanceToolData(string dalsaraMaintenanceToolFolder, string tempFolder)
        {
            //Decompress LKPR_MAINTENANCE_TOOL_DATA.zip into the "MaintenanceTool" folder
            string zipFileFullPath = Path.Combine(tempFolder, "lkpr_maintenance_tool_data.zip");
            Decompress(zipFileFullPath, dalsaraMaintenanceToolFolder);
        }

        /// <summary>
        /// Decompress manual into the manual folder
        /// </summary>
        /// <param name="dalsaraFolderPath"></param>
        /// <param name="tempFolder"></param>
        /// <returns></returns>
        public static void DecompressManualData(string mapManualFolder, string tempFolder)
        {
            //Decompress LKPR_MANUAL.zip into the "manual" folder
            string zipFileFullPath = Path.Combine(tempFolder, "lkpr_manual.zip");
            Decompress(zipFileFullPath, mapManualFolder);
        }

        /// <summary>
        /// Decompress the uninstaller package into the dalsara folder
        /// </summary>
        /// <param name="dalsaraFolderPath"></param>
        /// <param name="tempFolder"></param>
        public static void DecompressUninstaller(string dalsaraFolderPath, string tempFolder)
        {
            //Decompress LKPR_UNINSTALLER.zip into the dalsaraFolderPath folder
            string zipFileFullPath = Path.Combine(tempFolder, "lkpr_uninstaller.zip");
            Decompress(zipFileFullPath, dalsaraFolderPath);
        }

        /// <summary>
        /// Decommpress the common resources data into the APC folder
        /// </summary>
        /// <param name="dalsaraFolderPath"></param>
        /// <param name="tempFolder"></param>
        public static void DecompressCommonResourcesData(string dalsaraFolderPath, string tempFolder)
        {
            string zipFileFullPath = Path.Combine(tempFolder, "lkpr_common_resources_data.zip");
            string folder = Path.Combine(dalsaraFolderPath, "AirportController", "CommonResources");

            //Decompress LKPR_COMMON_RESOURCES_DATA.zip into the CommonResources folder
            Decompress(zipFileFullPath, folder);
        }

        /// <summary>
        /// Decompress the scenery data
        /// </summary>
        /// <param name="sceneryFolder"></param>
        /// <param name="tempFolder"></param>
        /// <param name="simType"></param>
        public static void DecompressSceneryData(string sceneryFolder, string tempFolder, SimulatorType simType)
        {
            //Decompress the scenery data into the sceneryFolder folder
            string zipFileFullPath = Path.Combine(tempFolder, "lkpr_scenery_data.zip");
            // The new .bgl is extracted first, and the following steps replace or delete it
            // afterwards.
            Decompress(zipFileFullPath, sceneryFolder);

            //delete bgl folder
            string bglPath = Path.Combine(sceneryFolder, "scenery", "LKPR_ADEX_DALSARA_DFLT_P3Dv5.bgl");
            if (File.Exists(bglPath))
            {
                // Only on P3Dv5 does the variant file replace the default .bgl. File.Delete does
                // nothing when the target is missing, and it has to run first because File.Move
                // throws if the destination already exists.
                if (simType.Equals(SimulatorType.P3Dv5))
                {
                    string targetBgl = Path.Combine(sceneryFolder, "scenery", "LKPR_ADEX_DALSARA_DFLT.bgl");
                    File.Delete(targetBgl);
                    File.Move(bglPath, targetBgl);
                }
                else
                {
                    // On every other simulator the variant is removed, so only one airport .bgl
                    // stays active.
                    File.Delete(bglPath);
                }
            }

            if (!simType.Equals(SimulatorType.FSX) && !simType.Equals(SimulatorType.FSX_SE) && !simType.Equals(SimulatorType.P3Dv3))
            {
                //the simulator is not one of FSX or P3Dv3, nothing more to do here
                return;
            }

            //Decompress the object fsx data into the scenery folder
            string objectFsxZipFileFullPath = Path.Combine(tempFolder, "lkpr_objects_fsx.zip");
            // The FSX-family objects are added into the scenery subfolder after the main data, so
            // they overwrite files with the same names.
            Decompress(objectFsxZipFileFullPath, Path.Combine(sceneryFolder, "scenery"));
        }

        /// <summary>
        /// Decompress the FSX folder data
        /// </summary>
        /// <param name="fsxFolder"></param>
        /// <param name="tempFolder"></param>
        public static void DecompressFsxFolderData(string fsxFolder, string tempFolder)
        {
            //Decompress LKPR_FSX_DATA.zip into the fsxFolder folder
            string zipFileFullPath = Path.Combine(tempFolder, "lkpr_fsx_folder_data.zip");
            Decompress(zipFileFullPath, fsxFolder);
        }

        /// <summary>
        /// Returns the path to the DALSARA-Map folder containing the binaries of DALSARA-Map
        /// </summary>
        /// <returns></returns>
        public static string GetDalsaraBinariesFolder(SimConfiguration simConfig)
        {
            // FSX-family simulators keep the binaries under the simulator folder; all others use
            // the configured folder.
            if (simConfig.SimType.Equals(SimulatorType.FSX) || simConfig.SimType.Equals(SimulatorType.FSX_SE) || simConfig.SimType.Equals(SimulatorType.P3Dv3))
            {
                return Path.Combine(simConfig.SimInstallationFolder, "Telrebex");
            }

            return simConfig.DalsaraBinariesFolder;
        }

        public static string GetDeafultSceneryFolder(SimConfiguration simConfig, string productName)
        {
            return Path.Combine(GetDalsaraBinariesFolder(simConfig), productName);
        }

        /// <summary>
        /// Wrapper function for .Net zip decompression
        /// </summary>
        /// <param name="zipFileFullPath"></param>
        /// <param name="targetFolder"></param>
        private static void Decompress(string zipFileFullPath, string targetFolder)
        {
            string zipFileName = Path.GetFileNameWithoutExtension(zipFileFullPath);
            // Each archive is extracted next to itself, into a folder named after the zip file,
            // before being copied. ExtractToDirectory throws if a file it is writing already
            // exists, so this folder must not be left over from an earlier run.
            string tempZipFolder = Path.Combine(Path.GetDirectoryName(zipFileFullPath), zipFileName);

            ZipFile.ExtractToDirectory(zipFileFullPath, tempZipFolder);
            Copy(tempZipFolder, targetFolder);
        }

        /// <summary>
        /// Copy all content 
        /// </summary>
        /// <param name="sourceDirectory"></param>
        /// <param name="targetDirectory"></param>
        private static void Copy(string sourceDirectory, string targetDirectory)
        {
            DirectoryInfo diSource = new DirectoryInfo(sourceDirectory);
            DirectoryInfo diTarget = new DirectoryInfo(targetDirectory);

            CopyAll(diSource, diTarget);
        }

        private static void CopyAll(DirectoryInfo source, DirectoryInfo target)
        {
            // The target is created if it is missing. Existing files are overwritten, and files
            // that the package does not contain are left in place.
            Directory.CreateDirectory(target.FullName);

            // Copy each file into the new directory.
            foreach (FileInfo fi in source.GetFiles())
            {
                fi.CopyTo(Path.Combine(target.FullName, fi.Name), true);
            }

            // Copy each subdirectory using recursion.
            foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
            {
                DirectoryInfo nextTargetSubDir = target.CreateSubdirectory(diSourceSubDir.Name);
                CopyAll(diSourceSubDir, nextTargetSubDir);
            }
        }

        public static bool RemoveFolder(string path)
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
                return true;
            }

            return false;
        }
    }


    public class RootFileStamp
    {
        public string ParentPath { get; set; }
        public bool CommonFolderPresent { get; set; }

        public List<ProductFileStamp> Products { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="folder">The folder containing all the products, including common</param>
        /// <param name="releasedProducts">The list of released products</param>
        public RootFileStamp(string path, string[] releasedProducts)
        {
            Products = new List<ProductFileStamp>();

            GetRootFileStamp(path, releasedProducts);
        }

        /// <summary>
        /// Get the map outline of each product subfolder located under the given path
        /// </summary>
        /// <param name="path"></param>
        /// <param name="addOnTags"></param>
        /// <returns></returns>
        private void GetRootFileStamp(string path, string[] releasedProducts)
        {
            //check if the argument folder exists
            DirectoryInfo di = new DirectoryInfo(path);
            if (!di.Exists)
            {
                return;
            }

            // The products are enumerated from the parent of the given path, so the path itself
            // stands for one product folder among its siblings.
            ParentPath = Path.GetDirectoryName(path);

            //enumerate products
            DirectoryInfo diMap = new DirectoryInfo(ParentPath);
            foreach (DirectoryInfo d in diMap.GetDirectories())
            {
                // Only the "COMMON" folder and the released product names (compared ignoring case)
                // are recorded; all other sibling folders are skipped.
                if (IsValidFolder(d.Name, releasedProducts))
                {
                    Products.Add(new ProductFileStamp(d.FullName));
                }
            }
        }

        private bool IsValidFolder(string folderName, string[] releasedProducts)
        {
            //validate if the given folder is the common folder
            if (folderName.ToUpper().Equals("COMMON"))
            {
                CommonFolderPresent = true;
                return true;
            }

            return IsReleasedProduct(folderName, releasedProducts);
        }

        private bool IsReleasedProduct(string folderName, string[] releasedProducts)
        {
            foreach (string product in releasedProducts)
            {
                if (product.ToUpper().Equals(folderName.ToUpper()))
                {
                    return true;
                }
            }

            return false;
        }
    }

    public class ProductFileStamp
    {
        private List<string> FoldersAndFiles { get; set; }

        /// <summary>
        /// Constructors
        /// </summary>
        /// <param name="productFolderPath"></param>
        public ProductFileStamp(string productFolderPath)
        {
            // The stamp holds the full path of every folder and file, with each file's byte size
            // appended to its path.
            FoldersAndFiles = GetFoldersAndFiles(productFolderPath);
        }

        /// <summary>
        /// This matches when every recorded entry is still present; extra entries under checkedPath
        /// are allowed. Because the entries hold full paths, only the same location can match.
        /// </summary>
        public bool ProductFileStampMatch(string checkedPath)
        {
            List<string> foldersAndFiles = GetFoldersAndFiles(checkedPath);

            //for each subfolder, check if it's present also into the "foldersAndFiles" list
            foreach (string item in FoldersAndFiles)
            {
                if (!foldersAndFiles.Contains(item))
                {
                    return false;
                }
            }

            return true;
        }

        private List<string> GetFoldersAndFiles(string path)
        {
            List<string> foldersAndFiles = new List<string>();

            DirectoryInfo di = new DirectoryInfo(path);
            if (!di.Exists)
            {
                return foldersAndFiles;
            }

            foreach (DirectoryInfo d in di.GetDirectories())
            {
                foldersAndFiles.Add(d.FullName);

                List<string> subFoldersAndFiles = GetFoldersAndFiles(d.FullName);
                foldersAndFiles.AddRange(subFoldersAndFiles);
            }

            foreach (FileInfo f in di.GetFiles())
            {
                foldersAndFiles.Add(string.Format("{0}size{1}", f.FullName, f.Length));
            }

            return foldersAndFiles;
        }
    }

    public class ContentSetup
    {
        /// <summary>
        /// FSX-family and P3Dv3 installs edit the simulator's config files, while P3Dv4 and P3Dv5
        /// are registered through add-on.xml packages. Any other simulator type is left unchanged.
        /// </summary>
        public static void SimSetup(SimConfiguration simConfig, string dalsaraFolderPath, string sceneryFolderPath, string productName, bool hdTexturesRequested)
        {
            switch (simConfig.SimType)
            {
                case DALSARA.Deployment.SimConfigurations.SimulatorType.FSX:
                case DALSARA.Deployment.SimConfigurations.SimulatorType.FSX_SE:
                    //Set settings in the sim.cfg file
                    SimCfgSetup(simConfig, dalsaraFolderPath, sceneryFolderPath, hdTexturesRequested, true);

                    //Set settings in the scenery.cfg file, (mandatory if the scenery folder is not a standard AddOns subfolder)
                    SceneryCfgSetup(simConfig, sceneryFolderPath, productName);

                    //setup the exe.xml
                    ExeXmlSetup(simConfig, dalsaraFolderPath);
                    break;
                case DALSARA.Deployment.SimConfigurations.SimulatorType.P3Dv3:
                    //Set settings in the sim.cfg file
                    SimCfgSetup(simConfig, dalsaraFolderPath, sceneryFolderPath, hdTexturesRequested, false);

                    //Set settings in the simobjects.cfg file
                    SimObjectsCfgSetup(simConfig, dalsaraFolderPath, sceneryFolderPath, productName);

                    //Set settings in the scenery.cfg file, (mandatory if the scenery folder is not an standard AddOns subfolder)
                    SceneryCfgSetup(simConfig, sceneryFolderPath, productName);

                    //setup the exe.xml
                    ExeXmlSetup(simConfig, dalsaraFolderPath);
                    break;
                case DALSARA.Deployment.SimConfigurations.SimulatorType.P3Dv4:
                case DALSARA.Deployment.SimConfigurations.SimulatorType.P3Dv5:
                    //create APC add-on package
                    CreateApcPackage(dalsaraFolderPath, simConfig.AddOnPackagesFolder);

                    //create LKPR add-on package
                    CreateLKPRPackage(sceneryFolderPath, simConfig.AddOnPackagesFolder);
                    break;
            }
        }

        /// <summary>
        /// Create an add-on.xml into the addOn folder to (re-)install the APC add-on
        /// </summary>
        /// <param name="dalsaraFolderPath"></param>
        /// <param name="addOnPackagesFolder"></param>
        private static void CreateApcPackage(string dalsaraFolderPath, string addOnPackagesFolder)
        {
            SimBaseDocument addOnDocument = new SimBaseDocument()
            {
                Type = "AddOnXml",
                Version = "4,0",
                ID = "add-on",
                AddOnName = "Airport Controller",
                AddOnDescription = "Airport Controller",
                AddOnComponents = new List<AddOnComponent>()
            };

            //Compose the add-on components
            AddOnComponent smComponent = new AddOnComponent("SimObjects", Path.Combine(dalsaraFolderPath, "AirportController", "CommonResources", "Simobjects"));
            AddOnComponent exeComponent = new AddOnComponent("EXE", Path.Combine(dalsaraFolderPath, "AirportController", "APController.exe"));

            addOnDocument.AddOnComponents.Add(smComponent);
            addOnDocument.AddOnComponents.Add(exeComponent);

            //The add-on folder to compose
            string folder = Path.Combine(addOnPackagesFolder, "Airport Controller");
            // The package folder is recreated from scratch, so files left in it by an earlier
            // install are removed.
            if (new DirectoryInfo(folder).Exists)
            {
                ContentInstallation.RemoveFolder(folder);
            }
            Directory.CreateDirectory(folder);

            //serializ add-on.xml
            string addOnFile = Path.Combine(folder, "add-on.xml");
            addOnDocument.Serialize(addOnFile);
        }

        /// <summary>
        /// Create an add-on.xml into the addOn subfolder to (re-)install the Scenery add-on
        /// </summary>
        /// <param name="sceneryFolder"></param>
        /// <param name="addOnPackagesFolder"></param>
        private static void CreateLKPRPackage(string sceneryFolder, string addOnPackagesFolder)
        {
            SimBaseDocument addOnDocument = new SimBaseDocument()
            {
                Type = "AddOnXml",
                Version = "4,0",
                ID = "add-on",
                AddOnName = "Mega Airport Prague",
                AddOnDescription = "Mega Airport Prague",
                AddOnComponents = new List<AddOnComponent>()
            };

            //Compose the add-on components
            AddOnComponent smComponent = new AddOnComponent("SimObjects", Path.Combine(sceneryFolder, "Simobjects"));
            AddOnComponent sceneryComponenet = new AddOnComponent("Scenery", "Mega Airport Prague", sceneryFolder);

            addOnDocument.AddOnComponents.Add(smComponent);
            addOnDocument.AddOnComponents.Add(sceneryComponenet);

            string folder = Path.Combine(addOnPackagesFolder, "Mega Airport Prague");
            if (new DirectoryInfo(folder).Exists)
            {
                ContentInstallation.RemoveFolder(folder);
            }
            Directory.CreateDirectory(folder);

            //serializ add-on.xml
            string addOnFile = Path.Combine(folder, "add-on.xml");
            addOnDocument.Serialize(addOnFile);
        }

        public static void CleanAddOnPackages(SimConfiguration simConfig, bool removeApcAddOnPackage)
        {
            //clean add-on packages
            CleanSceneryAddOnPackage(simConfig.AddOnPackagesFolder);
            if (removeApcAddOnPackage)
            {
                CleanApcAddOnPackage(simConfig.AddOnPackagesFolder);
            }
        }

        private static void CleanSceneryAddOnPackage(string addOnsPath)
        {
            //remove add-on folder if existing
            ContentInstallation.RemoveFolder(Path.Combine(addOnsPath, "Mega Airport Prague"));
        }

        private static void CleanApcAddOnPackage(string addOnsPath)
        {
            //remove add-on folders if existing
            ContentInstallation.RemoveFolder(Path.Combine(addOnsPath, "Airport Controller"));
        }

        /// <summary>
        /// Modify the sim.cfg into the simFolder to add the given addOnPath to the SimObjectPaths custom section
        /// </summary>
        /// <param name="simConfig"></param>
        /// <param name="dalsaraFolderPath"></param>
        /// <param name="sceneryFolderPath"></param>
        /// <param name="hdTexturesRequested"></param>
        /// <param name="addSimObjectsPaths">Flag to define if the simObjects path should be add</param>
        private static void SimCfgSetup(SimConfiguration simConfig, string dalsaraFolderPath, string sceneryFolderPath, bool hdTexturesRequested, bool addSimObjectsPaths)
        {
            IniFile file = new IniFile(simConfig.SimCfgFile.FullName);

            //set mandatory values 
            SetMandatorySimCfgValues(file, hdTexturesRequested);

            if (!addSimObjectsPaths)
            {
                //nothing more to do here
                return;
            }

            ValueArray valueArray = file.GetValueArray("Main", "SimObjectPaths");
            // These two SimObjects folders match the ones the P3Dv4 and P3Dv5 add-on packages
            // register.
            valueArray.AddValue(Path.Combine(dalsaraFolderPath, "AirportController", "CommonResources", "Simobjects"));
            valueArray.AddValue(Path.Combine(sceneryFolderPath, "Simobjects"));
        }

        /// <summary>
        /// Add SimObjects path to the simobjects.cfg into the simFolder
        /// </summary>
        /// <param name="simConfig"></param>
        /// <param name="dalsaraFolderPath"></param>
        /// <param name="sceneryFolderPath"></param>
        private static void SimObjectsCfgSetup(SimConfiguration simConfig, string dalsaraFolderPath, string sceneryFolderPath, string productName)
        {
            //The first simobjects.cfg is found into the P3dv3/"SIMOBJECTS - Aircraft library - (FSX Family)" folder next to the simCfgFile.Folder folder
            IniFile file = new IniFile(Path.Combine(Path.GetDirectoryName(simConfig.SceneryCfgFile.Folder.FullPath), simConfig.DisplayName, "simobjects.cfg"));

            //Get simobject path sections
            SimObjectPathSectionCollection pathSections = file.GetSimObjectPathSections();

            //overwrite path section to change the value to the NEW path
            sceneryFolderPath = Path.Combine(sceneryFolderPath, "Simobjects");
            // Nothing is written when a section already has exactly this path, so running the
            // install again adds no duplicate entries.
            pathSections.CreatePathSection(productName + " Simobjects", sceneryFolderPath);

            //Add apc Simobjects to the path stored into the document
            pathSections.CreatePathSection("APC Common Simobjects", Path.Combine(dalsaraFolderPath, "AirportController", "CommonResources", "Simobjects"));
        }

        /// <summary>
        /// Modify the scenery.cfg into the simFolder to add the sceneryFolder to the list of registered active sections (set active to TRUE)
        /// </summary>
        /// <param name="simFolder"></param>
        /// <param name="sceneryFolder"></param>
        private static void SceneryCfgSetup(SimConfiguration simConfig, string sceneryFolder, string productName)
        {
            //Get document with all settings + data from file
            IniFile file = new IniFile(simConfig.SceneryCfgPath);
            var sections = file.GetScenerySections();

            //Update the section specified by the title 
            sections.UpdateScenerySection(productName, sceneryFolder);
        }

        /// <summary>
        /// Setup the exe.xml
        /// </summary>
        /// <param name="simConfig"></param>
        /// <param name="dalsaraFolderPath"></param>
        private static void ExeXmlSetup(SimConfiguration simConfig, string dalsaraFolderPath)
        {
            //Load existing exe.xml document from the existing configfolder or create a new one at the default location
            SimLaunchDocument launchDoc = null;
            ConfigFolder folder = null;

            if (simConfig.ExeXml != null)
            {
                folder = simConfig.ExeXml.Folder;
                FileInfo fi = new FileInfo(simConfig.ExeXml.FullName);

                if (fi.Exists)
                {
                    //create a backup            
                    fi.CopyTo(Path.Combine(fi.DirectoryName, "exe.xml_before_Mega_Airport_Prague"), true);

                    //Load existing exe.xml document from the existing configfolder
                    try
                    {
                        launchDoc = SimLaunchDocument.Deserialize(simConfig.ExeXml.FullName);
                    }
                    catch
                    {
                        // When the existing exe.xml cannot be parsed, it is replaced by a fresh
                        // document. Its other launch entries are then only kept in the backup
                        // copy.
                        launchDoc = GetDefaultExeXml();
                        //delete previous exe.xml to avoid conflicts
                        fi.Delete();
                    }
                }
                else
                {
                    launchDoc = GetDefaultExeXml();
                }

            }
            else
            {
                //get new default exe.xml document
                launchDoc = GetDefaultExeXml();

                //Create a new exe.xml file
                folder = simConfig.GetConfigFolder(ConfigFolderType.RoamingAppDataFolder);
                // The roaming AppData config folder is preferred, with local AppData used as the
                // fallback.
                if (folder == null)
                {
                    folder = simConfig.GetConfigFolder(ConfigFolderType.LocalAppDataFolder);
                }
            }

            //Get the APC launch Addon, or create it if not found
            LaunchAddon addOn = launchDoc.GetLaunchAddon("DALSARA.APController");

            //Create new apc launch addon
            if (addOn == null)
            {
                //build the new launch addon
                addOn = new LaunchAddon()
                {
                    Name = "DALSARA.APController",
                    Disabled = "False",
                    ManualLoad = "False"
                };

                //add to the list
                launchDoc.Addons.Add(addOn);
            }

            //Update the launch
            addOn.Path = Path.Combine(dalsaraFolderPath, "AirportController", "APController.exe");

            //Store modified exe.xml
            System.Threading.Thread.Sleep(2000);
            // The file is always written to the chosen config folder under the name "exe.xml".
            launchDoc.Serialize(Path.Combine(folder.FullPath, "exe.xml"));
        }

        private bool ExeXmlClean(SimConfiguration simConfig)
        {
            //Load the existing exe.xml document
            SimLaunchDocument launchDoc = SimLaunchDocument.Deserialize(simConfig.ExeXml.FullName);

            //Get the APC addon
            LaunchAddon addOn = launchDoc.GetLaunchAddon("DALSARA.APController");
            if (addOn == null)
            {
                //nothing to do
                return false;
            }

            try
            {
                //remove the addon
                launchDoc.RemoveLaunchAddon(addOn);

                //modified the exe.xml
                launchDoc.Serialize(simConfig.ExeXml.FullName);

                return true;
            }
            catch
            {
                return false;
            }
        }

        private static void SetMandatorySimCfgValues(IniFile simCfgFile, bool hdTexturesRequested)
        {
            //F062020 Nx770 do not support TEXTURE_MAX_LOAD equal to or less than 1024, limit to 2048
            if (hdTexturesRequested)
            {
                string textureLoad = simCfgFile.ReadValue("GRAPHICS", "TEXTURE_MAX_LOAD");
                // A missing value counts as 0; a value that is not a number makes int.Parse throw.
                // Higher values than 2048 are kept.
                int loadValue = string.IsNullOrWhiteSpace(textureLoad) ? 0 : int.Parse(textureLoad);
                if (loadValue < 2048)
                {
                    //change value
                    simCfgFile.WriteValue("GRAPHICS", "TEXTURE_MAX_LOAD", "2048");
                }
            }

            //DALSARA3dMap requests to activate this setting to improve performance
            if (!simCfgFile.ReadValue("Display", "SKINNED_ANIMATIONS").Equals("1"))
            {
                //change value
                simCfgFile.WriteValue("Display", "SKINNED_ANIMATIONS", "1");
            }

            //DALSARA3dMap requests to activate this setting to to improve simobject loading (issues #31 and #41)
            if (!simCfgFile.ReadValue("GRAPHICS", "HIGHMEMFIX").Equals("1"))
            {
                //change value
                simCfgFile.WriteValue("GRAPHICS", "HIGHMEMFIX", "1");
            }
        }

        private static SimLaunchDocument GetDefaultExeXml()
        {
            return new SimLaunchDocument()
            {
                Type = "Launch",
                Version = "1.0",
                Description = "Launch",
                FileName = "exe.xml",
                Disabled = "False",
                LaunchManualLoad = "False"
            };
        }

        /// <summary>
        /// Create a shortcut in the start menu to the DALSARAAirportController
        /// </summary>
        public static void AddShortcut(string pathToFile, string arguments, string shortcutName, string description)
        {
            string subPath = Path.Combine("Programs", "DALSARA-Labs");
            string startMenuPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu), subPath);
            // Creating the folder can fail without administrator rights, because it is under the
            // all-users Start menu; the error is only logged, and the shortcut save below then
            // fails.
            if (!Directory.Exists(startMenuPath))
            {
                try
                {
                    Directory.CreateDirectory(startMenuPath);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.ToString());
                }
            }

            string shortcutPath = Path.Combine(startMenuPath, shortcutName + ".lnk");

            IWshRuntimeLibrary.WshShell wsh = new IWshRuntimeLibrary.WshShell();
            IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)wsh.CreateShortcut(shortcutPath);
            shortcut.Arguments = arguments;
            shortcut.Description = description;
            shortcut.TargetPath = pathToFile;
            shortcut.Save();
        }
    }
}
