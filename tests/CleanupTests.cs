/*
 * Runs the FSX configuration's lookup and cleanup methods against a simulator install seeded by
 * TestSimulator. The product's entries are written into fsx.cfg, scenery.cfg, simobjects.cfg and
 * exe.xml next to unrelated ones. The lookups must find the product first, and after cleaning only
 * the unrelated entries may remain. The second test shows that the shared APC SimObjects entry is
 * only removed when the cleanup is told the whole controller goes.
 */
using System.IO;
using System.Linq;
using DALSARA.Deployment.ConfigurationDocuments;
using DALSARA.Deployment.SimConfigurations;
using Xunit;

namespace VelteNix.Installer.Tests
{
    /// <summary>
    /// Removing the product from the sim's files, and finding it there first.
    /// </summary>
    public class CleanupTests
    {
        [Fact]
        public void ProductIsFoundInAndRemovedFromTheSimFiles()
        {
            using (TestSimulator sim = TestSimulator.Fsx())
            {
                string dalsara = Path.Combine(sim.InstallFolder, "Telrebex");
                string scenery = Path.Combine(dalsara, "Mega Airport Prague");
                string common = Path.Combine(dalsara, "AirportController", "CommonResources", "Simobjects");
                // SimObjectPaths.0 is a default sim path and must survive. Entries .1 and .2 lie
                // under the Telrebex folder and are the ones the cleanup removes.
                sim.WriteConfig("fsx.cfg", $"[Main]\nSimObjectPaths.0=SimObjects\\Airplanes\nSimObjectPaths.1={common}\nSimObjectPaths.2={scenery}/Simobjects\n");
                sim.WriteConfig("scenery.cfg", $"[Area.001]\nTitle=Default Terrain\nLocal=Scenery\\World\nLayer=1\n\n[Area.002]\nTitle=Mega Airport Prague\nLocal={scenery}\nLayer=2\n");
                sim.WriteConfig("simobjects.cfg", $"[Entry.1]\nTitle=Mega Airport Prague Simobjects\nPath={scenery}/Simobjects\n\n[Entry.2]\nTitle=APC Common Simobjects\nPath={common}\n");
                string exeXml = sim.WriteConfig("exe.xml", "<SimBase.Document Type=\"Launch\" version=\"1,0\"><Filename>exe.xml</Filename>"
                    + "<Launch.Addon><Name>DALSARA.APController</Name><Path>apc.exe</Path></Launch.Addon>"
                    + "<Launch.Addon><Name>Other</Name><Path>other.exe</Path></Launch.Addon></SimBase.Document>");
                SimConfiguration fsx = new SimConfigurationCollection().FsxConfig;

                // Both product paths in fsx.cfg lie under the Telrebex folder, but the lookup is
                // expected to return the common APC SimObjects path.
                Assert.Equal(common, fsx.GetProductFolderPathFromSimCfg(dalsara, "Mega Airport Prague"));
                Assert.Equal(scenery, fsx.GetProductFolderPathFromSceneryCfg(dalsara, "Mega Airport Prague"));
                Assert.Null(fsx.GetProductFolderPathFromSceneryCfg(dalsara, "Other Airport"));

                Assert.True(fsx.CleanSimCfg(scenery, dalsara));
                Assert.True(fsx.CleanSceneryCfg("Mega Airport Prague"));
                // Passing true also removes the shared "APC Common Simobjects" entry, so
                // simobjects.cfg ends with no sections.
                Assert.True(fsx.CleanSimobjectsCfg(true));
                Assert.True(fsx.CleanExeXml());

                Assert.Null(fsx.GetProductFolderPathFromSimCfg(dalsara, "Mega Airport Prague"));
                Assert.Null(fsx.GetProductFolderPathFromSceneryCfg(dalsara, "Mega Airport Prague"));
                // Only the default Airplanes path is left in the array.
                Assert.Equal(new[] { "SimObjects\\Airplanes" }, new IniFile(fsx.SimCfgPath).GetValueArray("Main", "SimObjectPaths").Values);
                Assert.Empty(new IniFile(fsx.SimObjectsCfgFile.FullName).GetSectionNames());
                Assert.Equal(new[] { "Other" }, SimLaunchDocument.Deserialize(exeXml).Addons.Select(a => a.Name));
                // Repeated calls return false once nothing of the product is left in exe.xml or
                // scenery.cfg.
                Assert.False(fsx.CleanExeXml());
                Assert.False(fsx.CleanSceneryCfg("Mega Airport Prague"));
            }
        }

        [Fact]
        public void SharedApcEntryStaysUnlessTheWholeControllerGoes()
        {
            using (TestSimulator sim = TestSimulator.Fsx())
            {
                sim.WriteConfig("fsx.cfg", "[Main]\n");
                string simobjects = sim.WriteConfig("simobjects.cfg", "[Entry.1]\nTitle=Mega Airport Prague Simobjects\nPath=a\n\n[Entry.2]\nTitle=APC Common Simobjects\nPath=b\n");
                SimConfiguration fsx = new SimConfigurationCollection().FsxConfig;

                // With false, only the product's own Entry.1 goes and the shared Entry.2 stays.
                // The call still returns true.
                Assert.True(fsx.CleanSimobjectsCfg(false));

                Assert.Equal(new[] { "Entry.2" }, new IniFile(simobjects).GetSectionNames());
            }
        }
    }
}
