/*
 * Builds download packages as zips in temporary folders and unpacks them with the
 * ContentInstallation steps. It runs ContentSetup against a simulator made by TestSimulator or a
 * P3Dv4config, then reads the written config files back through IniFile, SimLaunchDocument and
 * SimBaseDocument to check paths, order and values. Each test disposes its temporary folders, so
 * nothing from one test reaches the next. The last test checks product file stamps against files
 * that are added or changed afterwards.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Serialization;
using DALSARA.Deployment.ConfigurationDocuments;
using DALSARA.Deployment.SimConfigurations;
using VelteNix.CommonConfigurationDocuments;
using VelteNix.FSX.Installer;
using Xunit;

namespace VelteNix.Installer.Tests
{
    /// <summary>
    /// The install folder's disk space, the installation's steps as
    /// Installation.OnDoWork runs them, and the file stamps of installed products.
    /// </summary>
    public class InstallationTests
    {
        /// <summary>
        /// Used both as the scenery subfolder name and as the product key passed to setup, so
        /// expected paths are built from it.
        /// </summary>
        private const string Product = "Mega Airport Prague";

        /// <summary>
        /// Writes a zip whose entries hold their own names, or the bytes given for APController.exe.
        /// </summary>
        private static void MakeZip(string folder, string zipName, params string[] entries)
        {
            // The folder is created first because opening a zip in Create mode needs its directory
            // to exist.
            Directory.CreateDirectory(folder);
            using (ZipArchive archive = ZipFile.Open(Path.Combine(folder, zipName), ZipArchiveMode.Create))
            {
                foreach (string entry in entries)
                {
                    using (Stream stream = archive.CreateEntry(entry).Open())
                    {
                        // An entry holds its own name as text, so a test can read back which entry
                        // ended up in a file. APController.exe instead gets the bytes of a real
                        // assembly, so the version read from the unpacked file can be compared
                        // with that assembly's version.
                        byte[] content = entry == "APController.exe" ? File.ReadAllBytes(typeof(SimConfiguration).Assembly.Location) : System.Text.Encoding.UTF8.GetBytes(entry);
                        stream.Write(content, 0, content.Length);
                    }
                }
            }
        }

        [Fact]
        public void DiskSpaceIsGivenForAReadyDriveOnly()
        {
            // The drive root of the temp folder is taken to be ready, so any positive count
            // passes. A drive letter that isn't there must give -1.
            Assert.True(ContentInstallation.GetAvailableDiskSpace(Path.GetPathRoot(Path.GetTempPath())) > 0);
            Assert.Equal(-1, ContentInstallation.GetAvailableDiskSpace("Q:\\"));
        }

        [Fact]
        public void DecompressStepsUnpackEachPackageWhereTheInstallationNeedsIt()
        {
            using (var temp = new TempFolder())
            {
                // Every package goes into this one download folder. Each Decompress call gets only
                // the folder and has to find its own zip in it.
                string downloads = temp.Combine("DALSARA");
                MakeZip(downloads, "lkpr_uninstaller.zip", "Uninstall Mega Airport Prague.exe");
                MakeZip(downloads, "lkpr_apc_data.zip", "APController.exe");
                MakeZip(downloads, "lkpr_autogen_modifier.zip", "SurSupport.dll");
                MakeZip(downloads, "lkpr_common_resources_data.zip", "Simobjects/Vehicles/sim.cfg");
                // The scenery package holds the default airport file, a P3Dv5 variant and a
                // Simobjects folder. For FSX only the default file is expected to be installed.
                MakeZip(downloads, "lkpr_scenery_data.zip", "scenery/LKPR_ADEX_DALSARA_DFLT.bgl", "scenery/LKPR_ADEX_DALSARA_DFLT_P3Dv5.bgl", "Simobjects/Jetway/sim.cfg");
                // No Decompress call names this package, yet its LKPR_objects.bgl is expected in
                // the product's scenery folder below. So the FSX scenery step has to unpack it as
                // well.
                MakeZip(downloads, "lkpr_objects_fsx.zip", "LKPR_objects.bgl");
                MakeZip(downloads, "lkpr_fsx_folder_data.zip", "Effects/fx_lkpr.fx");
                MakeZip(downloads, "lkpr_maintenance_tool_data.zip", "LKPR Maintenance Tool.exe");
                MakeZip(downloads, "lkpr_manual.zip", "lkpr_manual.pdf");
                // Telrebex under the sim folder serves as the binaries folder, and the scenery
                // folder is the product name inside it. The FSX setup test asserts the same
                // layout.
                string dalsara = temp.Combine("sim", "Telrebex");
                string scenery = Path.Combine(dalsara, Product);

                ContentInstallation.DecompressUninstaller(dalsara, downloads);
                // Only the APC step returns a value: the version of the unpacked controller,
                // checked below against the assembly whose bytes MakeZip wrote.
                ModuleVersion apcVersion = ContentInstallation.DecompressApcData(dalsara, downloads);
                ContentInstallation.DecompressCommonResourcesData(dalsara, downloads);
                ContentInstallation.DecompressSceneryData(scenery, downloads, SimulatorType.FSX);
                // FSX folder data is unpacked into the simulator root, not the binaries folder, so
                // fx_lkpr.fx must land in sim/Effects.
                ContentInstallation.DecompressFsxFolderData(temp.Combine("sim"), downloads);
                ContentInstallation.DecompressMaintenanceToolData(temp.Combine("tool"), downloads);
                ContentInstallation.DecompressManualData(temp.Combine("manual"), downloads);

                Assert.Equal(typeof(SimConfiguration).Assembly.GetName().Version.ToString(), apcVersion.ToString());
                // The uninstaller goes at the top of the binaries folder and the autogen and
                // common-resource files under AirportController. Scenery and package Simobjects go
                // under the product folder. The assert message names whichever file is missing.
                foreach (string installed in new[] { "Uninstall Mega Airport Prague.exe", "AirportController/SurSupport.dll", "AirportController/CommonResources/Simobjects/Vehicles/sim.cfg",
                    Product + "/scenery/LKPR_ADEX_DALSARA_DFLT.bgl", Product + "/scenery/LKPR_objects.bgl", Product + "/Simobjects/Jetway/sim.cfg" })
                    Assert.True(File.Exists(Path.Combine(dalsara, installed)), installed);
                // When the target is FSX, the P3Dv5 variant must not appear under its own name.
                Assert.False(File.Exists(Path.Combine(scenery, "scenery", "LKPR_ADEX_DALSARA_DFLT_P3Dv5.bgl")));
                Assert.True(File.Exists(temp.Combine("sim", "Effects", "fx_lkpr.fx")));
                Assert.True(File.Exists(temp.Combine("tool", "LKPR Maintenance Tool.exe")));
                Assert.True(File.Exists(temp.Combine("manual", "lkpr_manual.pdf")));
            }
        }

        [Fact]
        public void OnP3Dv5TheVariantAirportFileReplacesTheDefaultOne()
        {
            using (var temp = new TempFolder())
            {
                MakeZip(temp.Path, "lkpr_scenery_data.zip", "scenery/LKPR_ADEX_DALSARA_DFLT.bgl", "scenery/LKPR_ADEX_DALSARA_DFLT_P3Dv5.bgl");

                // For P3Dv5, the scenery folder must hold only the default file name. That file's
                // text is the variant's entry name, which shows the variant's content was written
                // under the default name.
                ContentInstallation.DecompressSceneryData(temp.Combine("scenery"), temp.Path, SimulatorType.P3Dv5);

                Assert.Equal(new[] { "LKPR_ADEX_DALSARA_DFLT.bgl" }, Directory.GetFiles(temp.Combine("scenery", "scenery")).Select(Path.GetFileName));
                Assert.Equal("scenery/LKPR_ADEX_DALSARA_DFLT_P3Dv5.bgl", File.ReadAllText(temp.Combine("scenery", "scenery", "LKPR_ADEX_DALSARA_DFLT.bgl")));
            }
        }

        [Fact]
        public void FsxSetupWritesSimCfgSceneryCfgAndExeXml()
        {
            using (TestSimulator sim = TestSimulator.Fsx())
            {
                // fsx.cfg starts with one SimObjectPaths entry and a texture load of 1024. The
                // asserts then show that setup appends to the list and raises the value.
                string fsxCfg = sim.WriteConfig("fsx.cfg", "[Main]\nSimObjectPaths.0=SimObjects\\Airplanes\n\n[GRAPHICS]\nTEXTURE_MAX_LOAD=1024\n");
                sim.WriteConfig("scenery.cfg", "[Area.001]\nTitle=Default Terrain\nLocal=Scenery\\World\nLayer=1\n");
                // exe.xml already holds another add-on, so the asserts can show that it is kept
                // and that a backup of the file is made.
                string exeXml = sim.WriteConfig("exe.xml", "<SimBase.Document Type=\"Launch\" version=\"1,0\"><Descr>Launch</Descr><Filename>exe.xml</Filename>"
                    + "<Launch.Addon><Name>Other</Name><Path>other.exe</Path></Launch.Addon></SimBase.Document>");
                SimConfiguration fsx = new SimConfigurationCollection().GetSimConfiguration(SimulatorType.FSX);
                string dalsara = ContentInstallation.GetDalsaraBinariesFolder(fsx);
                string scenery = ContentInstallation.GetDeafultSceneryFolder(fsx, Product);

                ContentSetup.SimSetup(fsx, dalsara, scenery, Product, true);

                // The default scenery folder is the product name under Telrebex inside the
                // simulator's install folder.
                Assert.Equal(Path.Combine(sim.InstallFolder, "Telrebex", Product), scenery);
                var cfg = new IniFile(fsxCfg);
                // The existing entry stays first. After it come the common Simobjects under
                // AirportController and then the product's own Simobjects folder, in that order.
                Assert.Equal(new[] { "SimObjects\\Airplanes", Path.Combine(dalsara, "AirportController", "CommonResources", "Simobjects"), Path.Combine(scenery, "Simobjects") },
                    cfg.GetValueArray("Main", "SimObjectPaths").Values);
                // TEXTURE_MAX_LOAD goes from 1024 to 2048. HIGHMEMFIX and SKINNED_ANIMATIONS, in a
                // Display section that wasn't in the file before, are written as 1.
                Assert.Equal(new[] { "2048", "1", "1" }, new[] { cfg.ReadValue("GRAPHICS", "TEXTURE_MAX_LOAD"), cfg.ReadValue("GRAPHICS", "HIGHMEMFIX"), cfg.ReadValue("Display", "SKINNED_ANIMATIONS") });
                // Reading scenery.cfg back through the binaries folder and product name must give
                // the same folder, which shows the scenery entry was registered.
                Assert.Equal(scenery, fsx.GetProductFolderPathFromSceneryCfg(dalsara, Product));
                SimLaunchDocument launch = SimLaunchDocument.Deserialize(exeXml);
                // The controller add-on is appended after the existing one rather than replacing
                // it.
                Assert.Equal(new[] { "Other", "DALSARA.APController" }, launch.Addons.Select(a => a.Name));
                Assert.Equal(Path.Combine(dalsara, "AirportController", "APController.exe"), launch.GetLaunchAddon("DALSARA.APController").Path);
                // A copy of the earlier exe.xml is kept with the product name as a suffix, and it
                // holds only the old add-on.
                Assert.Equal(new[] { "Other" }, SimLaunchDocument.Deserialize(exeXml + "_before_Mega_Airport_Prague").Addons.Select(a => a.Name));
            }
        }

        [Fact]
        public void P3Dv3SetupAddsSimObjectsEntriesAndANewExeXml()
        {
            using (TestSimulator sim = TestSimulator.P3Dv3())
            {
                // The Main section is empty and must stay without SimObjectPaths, because this
                // simulator takes its entries in simobjects.cfg instead.
                sim.WriteConfig("prepar3d.cfg", "[Main]\n");
                sim.WriteConfig("scenery.cfg", "[Area.001]\nTitle=Default Terrain\nLocal=Scenery\\World\nLayer=1\n");
                // On Windows this is the config folder itself; here the display name's case makes another folder.
                string simobjects = sim.Root.Write(Path.Combine(sim.LocalAppData, "Lockheed Martin", "Prepar3D V3", "simobjects.cfg"), "[Entry.0]\nTitle=Default Airplanes\nPath=SimObjects\\Airplanes\n");
                SimConfiguration p3d = new SimConfigurationCollection().GetSimConfiguration(SimulatorType.P3Dv3);
                string dalsara = ContentInstallation.GetDalsaraBinariesFolder(p3d);
                string scenery = ContentInstallation.GetDeafultSceneryFolder(p3d, Product);

                ContentSetup.SimSetup(p3d, dalsara, scenery, Product, false);

                SimObjectsPathSection[] entries = new IniFile(simobjects).GetSimObjectPathSections().Sections;
                // Two entries are appended, the product's Simobjects before the common APC ones.
                Assert.Equal(new[] { "Default Airplanes", Product + " Simobjects", "APC Common Simobjects" }, entries.Select(e => e.Title));
                Assert.Equal(Path.Combine(scenery, "Simobjects"), entries[1].SimObjectContainerPath);
                Assert.Equal(scenery, p3d.GetProductFolderPathFromSceneryCfg(dalsara, Product));
                Assert.Empty(new IniFile(p3d.SimCfgPath).GetValueArray("Main", "SimObjectPaths").Values);
                // No exe.xml existed beforehand, so setup has to create one that holds only the
                // controller add-on.
                SimLaunchDocument launch = SimLaunchDocument.Deserialize(Path.Combine(sim.ConfigFolder, "exe.xml"));
                Assert.Equal(new[] { "DALSARA.APController" }, launch.Addons.Select(a => a.Name));
            }
        }

        [Fact]
        public void P3Dv4SetupWritesBothAddOnPackages()
        {
            using (var temp = new TempFolder())
            {
                // No registry record is made here. AddOnPackagesFolder is a real location outside
                // the temp folder, so the test records whether it existed and removes it only if
                // the test created it.
                var p3d = new P3Dv4config();
                bool hadPackages = Directory.Exists(p3d.AddOnPackagesFolder);
                try
                {
                    ContentSetup.SimSetup(p3d, temp.Combine("DALSARA-Labs"), temp.Combine("Prague"), Product, true);

                    var serializer = new XmlSerializer(typeof(SimBaseDocument));
                    // Two packages are expected. The controller package holds the common
                    // Simobjects and then the EXE. The product's package holds its Simobjects and
                    // then the scenery folder itself.
                    var apc = (SimBaseDocument)SimBaseDocument.Deserialize(serializer, Path.Combine(p3d.AddOnPackagesFolder, "Airport Controller", "add-on.xml"));
                    var scenery = (SimBaseDocument)SimBaseDocument.Deserialize(serializer, Path.Combine(p3d.AddOnPackagesFolder, Product, "add-on.xml"));
                    Assert.Equal(new[] { "SimObjects|" + temp.Combine("DALSARA-Labs", "AirportController", "CommonResources", "Simobjects"), "EXE|" + temp.Combine("DALSARA-Labs", "AirportController", "APController.exe") },
                        apc.AddOnComponents.Select(c => c.Category + "|" + c.Path));
                    Assert.Equal(new[] { "SimObjects|" + temp.Combine("Prague", "Simobjects"), "Scenery|" + temp.Combine("Prague") }, scenery.AddOnComponents.Select(c => c.Category + "|" + c.Path));
                    Assert.Equal(Product, scenery.AddOnName);
                }
                finally
                {
                    // Runs even after a failed assert, so no test packages remain in the real
                    // add-on folder.
                    ContentSetup.CleanAddOnPackages(p3d, true);
                    if (!hadPackages)
                        Directory.Delete(p3d.AddOnPackagesFolder);
                }
            }
        }

        [Fact]
        public void ShortcutIsSavedWithItsTargetArgumentsAndDescription()
        {
            string currentFolder = Environment.CurrentDirectory;
            using (var temp = new TempFolder())
            {
                try
                {
                    // an empty start menu folder here makes the shortcut's path relative to the current folder
                    Environment.CurrentDirectory = temp.Path;
                    // Target, arguments and description are passed through as given, and the third
                    // argument becomes the shortcut's file name.
                    ContentSetup.AddShortcut("/manual/lkpr_manual.pdf", "-page 2", "Manual for Mega Airport Prague", "Opens a manual");

                    string shortcut = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu), "Programs", "DALSARA-Labs", "Manual for Mega Airport Prague.lnk");
                    // The saved .lnk is read as plain text lines. It must hold exactly the target,
                    // arguments and description as Key=Value lines.
                    Assert.Equal(new[] { "TargetPath=/manual/lkpr_manual.pdf", "Arguments=-page 2", "Description=Opens a manual" }, File.ReadAllLines(shortcut));
                }
                finally
                {
                    // The current folder is process-wide, so it is restored even when an assert
                    // fails.
                    Environment.CurrentDirectory = currentFolder;
                }
            }
        }

        [Fact]
        public void FileStampsMatchTheRecordedTreeOnly()
        {
            using (var temp = new TempFolder())
            {
                // Three top-level folders: COMMON, the product, and Unreleased, which is not among
                // the names passed to RootFileStamp.
                temp.Write(Path.Combine("COMMON", "common.txt"), "c");
                string bgl = temp.Write(Path.Combine(Product, "scenery", "airport.bgl"), "bgl");
                temp.Write(Path.Combine("Unreleased", "x.txt"), "x");
                string productFolder = temp.Combine(Product);

                // Built from the product folder and the upper-cased name, the root stamp must
                // still report COMMON and exactly two product stamps, each matching either the
                // product folder or COMMON.
                var root = new RootFileStamp(productFolder, new[] { Product.ToUpper() });
                // Taken before any change, so the later checks compare the folder against this
                // first state.
                var stamp = new ProductFileStamp(productFolder);

                Assert.True(root.CommonFolderPresent);
                Assert.Equal(2, root.Products.Count);
                Assert.True(root.Products.All(p => p.ProductFileStampMatch(productFolder) || p.ProductFileStampMatch(temp.Combine("COMMON"))));
                // Adding a file leaves the stamp matching, so files outside the record are
                // ignored.
                temp.Write(Path.Combine(Product, "extra.txt"), "extra");
                Assert.True(stamp.ProductFileStampMatch(productFolder));
                // Changing a recorded file's content and length breaks the match.
                File.AppendAllText(bgl, "changed");
                Assert.False(stamp.ProductFileStampMatch(productFolder));
                // A stamp taken of a different tree does not match the product folder.
                Assert.False(new ProductFileStamp(temp.Combine("COMMON")).ProductFileStampMatch(productFolder));
            }
        }
    }
}
