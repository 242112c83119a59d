/*
 * Writes a product record and an uninstall entry under HKLM, reads them back through the registry
 * containers, RegistryOperations and SimConfigurationCollection, then removes them.
 * TestSimulator.FirstMissingKey names the first key of each path that did not exist before, so the
 * finally blocks delete only what the test made.
 */
using System.Collections.Generic;
using DALSARA.Deployment;
using DALSARA.Deployment.SimConfigurations;
using Microsoft.Win32;
using VelteNix.CommonConfigurationDocuments;
using Xunit;

namespace VelteNix.Installer.Tests
{
    /// <summary>
    /// The product's registry records and its uninstall entry.
    /// </summary>
    public class RegistryTests
    {
        [Fact]
        public void ProductRecordIsWrittenReadAndRemoved()
        {
            // Mono's registry gives key names back in lower case, so the names here are lower case.
            string createdKey = TestSimulator.FirstMissingKey(@"SOFTWARE\DALSARA");
            try
            {
                // The container built with true writes the record. A second one built with false
                // must read the same credentials back.
                var recorder = new RootRegistryContainer(true);
                recorder.SetProduct("test airport", "prepar3d v4", "/sim", "/scenery", "/apc", "", "pilot@example.com", "AB+CD", true);
                Assert.Equal(new KeyValuePair<string, string>("pilot@example.com", "AB+CD"), recorder.GetCredentials("test airport"));

                var root = new RootRegistryContainer(false);
                Assert.Equal(new KeyValuePair<string, string>("pilot@example.com", "AB+CD"), root.GetCredentials("test airport"));
                // An unknown product gives a pair of nulls.
                Assert.Equal(new KeyValuePair<string, string>(null, null), root.GetCredentials("Other Airport"));
                ProductRegistryContainer product = ProductRegistryContainer.GetProductRegistryContainer("test airport");
                Assert.True(product.AirportControllerControlled);
                // Exactly one simulator record. Its fields repeat SetProduct's arguments in order,
                // and the logging mode, which isn't passed, reads as OFF.
                SimRegistryContainer simulator = Assert.Single(product.Simulators);
                Assert.Equal(new[] { "prepar3d v4", "/sim", "/scenery", "/apc", "", "OFF" },
                    new[] { simulator.SimulatorName, simulator.SimulatorFolderPath, simulator.ProductPath, simulator.AirportControllerFolderPath, simulator.SimObjectsCfgFolderPath, simulator.LoggingMode });

                // Removing the product's only simulator leaves no product record to get.
                RootRegistryContainer.RemoveProduct("test airport", "prepar3d v4");

                Assert.Null(new RootRegistryContainer(false).GetProduct("test airport"));
            }
            finally
            {
                if (createdKey != null)
                    Registry.LocalMachine.DeleteSubKeyTree(createdKey, false);
            }
        }

        [Fact]
        public void UninstallEntryMarksTheProductInstalledForItsSimulator()
        {
            const string uninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";
            string createdKey = TestSimulator.FirstMissingKey(uninstallKey);
            // The Uninstall key is made after FirstMissingKey has noted which part was missing, so
            // cleanup removes it.
            Registry.LocalMachine.CreateSubKey(uninstallKey).Close();
            try
            {
                string name = "Mega Airport Prague for Prepar3D V4";
                // Before the entry is written the collection finds no P3Dv4. After writing, the
                // uninstall entry alone is enough for it to appear.
                Assert.Null(new SimConfigurationCollection(true).P3dv4Config);

                RegistryOperations.WriteUninstallEntry(name, "Telrebex " + name, "/u.exe", "/apc.ico", "Telrebex", "1.2.3.4", 1024);

                Assert.True(RegistryOperations.IsProductInstalled(name));
                // The version argument is stored as DisplayVersion.
                Assert.Equal("1.2.3.4", Registry.LocalMachine.OpenSubKey(uninstallKey + "\\" + name).GetValue("DisplayVersion"));
                Assert.NotNull(new SimConfigurationCollection(true).P3dv4Config);
                RegistryOperations.RemoveUninstallEntry(name);
                Assert.False(RegistryOperations.IsProductInstalled(name));
            }
            finally
            {
                if (createdKey != null)
                    Registry.LocalMachine.DeleteSubKeyTree(createdKey, false);
            }
        }
    }
}
