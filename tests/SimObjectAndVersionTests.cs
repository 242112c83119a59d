/*
 * Checks that SimObject reads its name, ATC fields, category and livery titles from an
 * aircraft.cfg, and that ModuleVersion parses, compares and prints four-part versions.
 */
using System;
using System.IO;
using DALSARA.Deployment;
using VelteNix.CommonConfigurationDocuments;
using Xunit;

namespace VelteNix.Installer.Tests
{
    /// <summary>
    /// Reading an aircraft.cfg, and versions.
    /// </summary>
    public class SimObjectAndVersionTests
    {
        [Fact]
        public void SimObjectIsReadFromItsAircraftCfg()
        {
            using (var temp = new TempFolder())
            {
                // Three fltsim sections, but the third has no title, so only two variations are
                // expected.
                string path = temp.Write(Path.Combine("Airplanes", "A320", "aircraft.cfg"),
                    "[fltsim.0]\ntitle=A320 CSA\n\n[fltsim.1]\ntitle=A320 Smartwings\n\n[fltsim.2]\nmodel=\n\n[General]\natc_type=AIRBUS\natc_model=A320\ncategory=airplane\n");

                var simObject = new SimObject(path);

                Assert.Equal(new[] { "A320", "AIRBUS", "A320", "airplane", path }, new[] { simObject.Name, simObject.AtcType, simObject.AtcModel, simObject.Category, simObject.AbsolutePath });
                Assert.Equal(new[] { "A320 CSA", "A320 Smartwings" }, simObject.Variations);
            }
        }

        [Fact]
        public void VersionsAreParsedComparedAndPrinted()
        {
            var installed = new ModuleVersion("1.2.3.4");

            Assert.Equal("1.2.3.4", installed.ToString());
            Assert.Equal(new[] { 1, 2, 3, 4 }, new[] { installed.Major, installed.Minor, installed.Build, installed.Revision });
            Assert.Equal(1, new ModuleVersion("1.2.4.0").CompareTo(installed));
            Assert.Equal(-1, new ModuleVersion("1.1.9.9").CompareTo(installed));
            Assert.Equal(-1, new ModuleVersion("1.2.3.3").CompareTo(installed));
            Assert.Equal(0, ModuleVersion.ParseVersion(new Version(1, 2, 3, 4)).CompareTo(installed));
            // Any version compares greater than null.
            Assert.Equal(1, installed.CompareTo(null));
            // A two-part Version is printed with zeros for the missing parts.
            Assert.Equal("2.0.0.0", ModuleVersion.ParseVersion(new Version(2, 0)).ToString());
            // A default ModuleVersion compares lower than 1.2.3.4.
            Assert.Equal(-1, new ModuleVersion().CompareTo(installed));
            Assert.Equal(typeof(SimObject).Assembly.GetName().Version.ToString(), EnvironmentDetection.GetExecutingAssemblyVersion().ToString());
        }
    }
}
