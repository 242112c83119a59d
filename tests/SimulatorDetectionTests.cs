/*
 * Builds a fake FSX with TestSimulator and checks how SimConfigurationCollection sorts each
 * simulator into a state from its registry record and config folder. It also checks how lookups by
 * type, UNKNOWN and install folder resolve, and what the text report and DiagnosticLog.txt
 * contain. The report test then rewrites scenery.cfg and exe.xml with faults and builds a new
 * collection to see the verdicts change.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using DALSARA.Deployment.SimConfigurations;
using Xunit;

namespace VelteNix.Installer.Tests
{
    /// <summary>
    /// Simulator detection and its diagnostic report.
    /// </summary>
    public class SimulatorDetectionTests
    {
        /// <summary>
        /// Gives fsx.cfg and one active default scenery area, which is enough for FSX to count as
        /// Valid.
        /// </summary>
        private static TestSimulator FsxWithConfigFiles()
        {
            TestSimulator sim = TestSimulator.Fsx();
            sim.WriteConfig("fsx.cfg", "[Main]\nUser Objects=Airplane\n");
            sim.WriteConfig("scenery.cfg", "[Area.001]\nTitle=Default Terrain\nLocal=Scenery\\World\nLayer=1\nActive=TRUE\n");
            return sim;
        }

        [Fact]
        public void FsxIsFoundFromItsRegistryPathAndConfigFolder()
        {
            using (TestSimulator sim = FsxWithConfigFiles())
            {
                var sims = new SimConfigurationCollection();

                Assert.Equal(SimConfigurationState.Valid, sims.FsxConfig.State);
                Assert.Equal(sim.InstallFolder, sims.FsxConfig.SimInstallationFolder);
                Assert.Equal(Path.Combine(sim.ConfigFolder, "fsx.cfg"), sims.FsxConfig.SimCfgPath);
                // UNKNOWN and an upper-cased install folder both resolve to the valid FSX, so the
                // path lookup ignores case.
                Assert.Same(sims.FsxConfig, sims.GetSimConfiguration(SimulatorType.FSX));
                Assert.Same(sims.FsxConfig, sims.GetSimConfiguration(SimulatorType.UNKNOWN));
                Assert.Same(sims.FsxConfig, sims.GetSimConfiguration(sim.InstallFolder.ToUpper()));
                // FSX SE shares the config folder but has no registry record
                Assert.Equal(SimConfigurationState.FragmentsOnly, sims.FsxSEConfig.State);
                Assert.True(sims.FsxSEConfig.IsPresent);
                // P3Dv4 has neither a registry record nor a config folder, so it is NotPresent.
                Assert.False(sims.P3dv4Config.IsPresent);
                Assert.Equal(SimConfigurationState.NotPresent, sims.P3dv4Config.State);
                // A display name maps back to its type even for a simulator that isn't present.
                Assert.Equal(SimulatorType.FSX_SE, sims.GetSimulatorType(sims.FsxSEConfig.DisplayName));
                Assert.Equal(SimulatorType.P3Dv5, sims.GetSimulatorType(sims.P3dv5Config.DisplayName));
            }
        }

        [Fact]
        public void RegistryRecordAloneIsNotAValidSimulator()
        {
            using (TestSimulator sim = TestSimulator.Fsx())
            {
                // Deleting the config folder leaves only the registry record.
                Directory.Delete(sim.ConfigFolder);

                var sims = new SimConfigurationCollection();

                Assert.Equal(SimConfigurationState.RegistryOnly, sims.FsxConfig.State);
                // A RegistryOnly simulator is returned neither for UNKNOWN nor for its install
                // folder.
                Assert.Null(sims.GetSimConfiguration(SimulatorType.UNKNOWN));
                Assert.Null(sims.GetSimConfiguration(sim.InstallFolder));
            }
        }

        [Fact]
        public void ReportListsTheFoldersAndFilesOfAPresentSimulatorOnly()
        {
            using (TestSimulator sim = FsxWithConfigFiles())
            {
                string exeXml = sim.WriteConfig("exe.xml", "<SimBase.Document Type=\"Launch\" version=\"1,0\"><Filename>exe.xml</Filename>"
                    + "<Launch.Addon><Name>Tool</Name><Path>tool.exe</Path></Launch.Addon></SimBase.Document>");
                var sims = new SimConfigurationCollection();
                // In the report, each config file's line is followed by one of these two verdicts
                // on the next line.
                string valid = Environment.NewLine + "All configuration items are valid.", issues = Environment.NewLine + "Some issues found!";

                string report = sims.FsxConfig.ToString();
                Assert.Contains("'FSX' simulator is present and its configuration is valid.", report);
                Assert.Contains("'" + sim.InstallFolder + "'", report);
                Assert.Contains("[LocalAppDataFolder]: " + sim.ConfigFolder, report);
                Assert.Contains("[LocalAppDataFolder]: " + Path.Combine(sim.ConfigFolder, "scenery.cfg") + valid, report);
                Assert.Contains("[LocalAppDataFolder]: " + Path.Combine(sim.ConfigFolder, "fsx.cfg") + valid, report);
                Assert.Contains("[LocalAppDataFolder]: " + exeXml + valid, report);
                // An absent simulator gets a short line without any list of folders.
                string absent = sims.P3dv4Config.ToString();
                Assert.Contains("'P3Dv4' simulator is not present.", absent);
                Assert.DoesNotContain("Configuration folders", absent);

                string currentFolder = Environment.CurrentDirectory;
                try
                {
                    // the Windows report folder becomes a relative one here
                    Environment.CurrentDirectory = sim.Root.Path;
                    sims.WriteLog();
                }
                catch (Win32Exception)
                {
                    // the report is opened in the default viewer last, and there may be none here
                }
                finally
                {
                    Environment.CurrentDirectory = currentFolder;
                }
                // Single requires exactly one log file anywhere under the temporary tree.
                string log = File.ReadAllText(Directory.GetFiles(sim.Root.Path, "DiagnosticLog.txt", SearchOption.AllDirectories).Single());
                Assert.Contains(report, log);
                Assert.Contains(absent, log);
                // The log holds the absent P3Dv4 but not FSX_SE, which has only fragments.
                Assert.DoesNotContain("'FSX_SE'", log);

                // Two areas with the same title and path, and an add-on without a Path, must each
                // be flagged. The untouched fsx.cfg stays valid.
                string sceneryCfg = sim.WriteConfig("scenery.cfg", "[Area.001]\nTitle=Twice\nLocal=a\n\n[Area.002]\nTitle=Twice\nLocal=a\n");
                sim.WriteConfig("exe.xml", "<SimBase.Document Type=\"Launch\" version=\"1,0\"><Launch.Addon><Name>No path</Name></Launch.Addon></SimBase.Document>");
                report = new SimConfigurationCollection().FsxConfig.ToString();
                Assert.Contains(sceneryCfg + issues, report);
                Assert.Contains(exeXml + issues, report);
                Assert.Contains(Path.Combine(sim.ConfigFolder, "fsx.cfg") + valid, report);
            }
        }
    }
}
