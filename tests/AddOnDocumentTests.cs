/*
 * Round-trips the simulator's add-on XML documents through the deployment library. A launch list
 * (exe.xml) is edited and saved with SimLaunchDocument, read and edited again as an
 * AddOnConfigurationDocument, then reread. An add-on.xml is built in memory, saved and read back
 * with its components. Each test writes only inside a TempFolder held by a using block.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using DALSARA.Deployment;
using DALSARA.Deployment.ConfigurationDocuments;
using Xunit;

namespace VelteNix.Installer.Tests
{
    /// <summary>
    /// exe.xml / dll.xml / add-on.xml documents.
    /// </summary>
    public class AddOnDocumentTests
    {
        [Fact]
        public void LaunchDocumentIsLoadedChangedAndSaved()
        {
            using (var temp = new TempFolder())
            {
                // The seed has two Launch.Addon entries. "Old" has only Name and Path; "Keep" also
                // carries Disabled and CommandLine, so the checks below can see those fields
                // survive a save made by another class.
                string path = temp.Write("exe.xml", "<?xml version=\"1.0\"?><SimBase.Document Type=\"Launch\" version=\"1,0\"><Descr>Launch</Descr><Filename>exe.xml</Filename>"
                    + "<Launch.Addon><Name>Old</Name><Path>old.exe</Path></Launch.Addon>"
                    + "<Launch.Addon><Name>Keep</Name><Disabled>False</Disabled><Path>keep.exe</Path><CommandLine>-x</CommandLine></Launch.Addon></SimBase.Document>");
                // This folder is passed to Deserialize, and the test expects the very same
                // instance back as each addon's FolderOfOrigin (Assert.Same), not an equal copy.
                var folder = new ConfigFolder { Type = ConfigFolderType.RoamingAppDataFolder, FullPath = temp.Path };

                SimLaunchDocument launch = SimLaunchDocument.Deserialize(path);
                // The entry removed is the object GetLaunchAddon returned. Afterwards the list is
                // Keep followed by the appended DALSARA.APController, the order checked below.
                launch.RemoveLaunchAddon(launch.GetLaunchAddon("Old"));
                launch.Addons.Add(new LaunchAddon { Name = "DALSARA.APController", Disabled = "False", Path = "apc.exe" });
                launch.Serialize(path);

                // The file written by SimLaunchDocument is read here with a different class, so
                // both are expected to share one XML shape.
                AddOnConfigurationDocument exe = AddOnConfigurationDocument.Deserialize(path, folder);
                Assert.True(exe.IsValid);
                Assert.Equal(path, exe.FullName);
                Assert.Equal("Launch", exe.Type);
                Assert.Equal(new[] { "Keep", "DALSARA.APController" }, exe.Addons.Select(a => a.Name));
                Assert.Equal("-x", exe.GetLaunchAddon("Keep").CommandLine);
                Assert.Same(folder, exe.GetLaunchAddon("Keep").FolderOfOrigin);
                Assert.Null(exe.GetLaunchAddon("Old"));

                exe.RemoveLaunchAddon(exe.GetLaunchAddon("Keep"));
                exe.Serialize(path);
                Assert.Equal(new[] { "DALSARA.APController" }, SimLaunchDocument.Deserialize(path).Addons.Select(a => a.Name));

                // Two failure cases. A path whose file was never written gives null. A file that
                // exists but is not well-formed XML (an unclosed tag) gives a document with
                // IsValid false that still knows its FullName.
                Assert.Null(AddOnConfigurationDocument.Deserialize(temp.Combine("dll.xml"), folder));
                AddOnConfigurationDocument corrupt = AddOnConfigurationDocument.Deserialize(temp.Write("bad.xml", "<SimBase.Document"), folder);
                Assert.False(corrupt.IsValid);
                Assert.Equal(temp.Combine("bad.xml"), corrupt.FullName);
            }
        }

        [Fact]
        public void AddOnDocumentIsSavedWithItsComponents()
        {
            using (var temp = new TempFolder())
            {
                // The second component uses the three-argument constructor: category, then name,
                // then path. It reads back as "Scenery|/s|Mega Airport Prague". The first has no
                // name, so its joined string ends in an empty field: "SimObjects|/s/Simobjects|".
                var addOn = new SimBaseDocument
                {
                    Type = "AddOnXml",
                    Version = "4,0",
                    ID = "add-on",
                    AddOnName = "Mega Airport Prague",
                    AddOnComponents = new List<AddOnComponent> { new AddOnComponent("SimObjects", "/s/Simobjects"), new AddOnComponent("Scenery", "Mega Airport Prague", "/s") }
                };
                string path = temp.Combine("add-on.xml");

                addOn.Serialize(path);

                var read = (SimBaseDocument)SimBaseDocument.Deserialize(new XmlSerializer(typeof(SimBaseDocument)), path);
                Assert.Equal(new[] { "AddOnXml", "4,0", "add-on", "Mega Airport Prague" }, new[] { read.Type, read.Version, read.ID, read.AddOnName });
                Assert.Equal(new[] { "SimObjects|/s/Simobjects|", "Scenery|/s|Mega Airport Prague" }, read.AddOnComponents.Select(c => $"{c.Category}|{c.Path}|{c.Name}"));
                // A one-byte stream that is not a complete document is expected to give null
                // rather than throw.
                Assert.Null(SimBaseDocument.Deserialize(new XmlSerializer(typeof(SimBaseDocument)), new MemoryStream(new byte[] { 60 })));
            }
        }
    }
}
