/*
 * Checks how add-on entries are evaluated. Launch addons in a ConfigurationDocumentCollection are
 * sorted into empty, invalid, duplicate and clashing items, and each item gets an issue title and
 * description. The scenery.cfg areas and simobjects.cfg entries of a seeded FSX install get the
 * same kinds of issues. Running Evaluate again after removing items must clear issues that no
 * longer apply.
 */
using System.IO;
using System.Linq;
using DALSARA.Deployment;
using DALSARA.Deployment.ConfigurationDocuments;
using DALSARA.Deployment.SimConfigurations;
using Xunit;

namespace VelteNix.Installer.Tests
{
    /// <summary>
    /// Add-on entry checks over the items of a document collection.
    /// </summary>
    public class EntryCheckTests
    {
        [Fact]
        public void EvaluateReportsEmptyInvalidDuplicateAndClashingAddons()
        {
            var folder = new ConfigFolder { Type = ConfigFolderType.RoamingAppDataFolder, FullPath = "/config" };
            // Local factory that gives every addon the same origin folder. That folder's "Roaming
            // AppData" label is what appears at the end of the issue descriptions.
            LaunchAddon Addon(string name, string path) => new LaunchAddon { Name = name, Path = path, FolderOfOrigin = folder };
            // The cases are: a blank name with no path is empty; a name with no path is invalid;
            // "Tool"/tool.exe and "TOOL"/Tool.exe differ only in case and count as duplicates;
            // "Tool"/other.exe shares the name but not the path and clashes; "Fine" has no
            // partner.
            LaunchAddon empty = Addon(" ", null), invalid = Addon("No path", null), tool = Addon("Tool", "tool.exe"),
                sameTool = Addon("TOOL", "Tool.exe"), clash = Addon("Tool", "other.exe"), fine = Addon("Fine", "fine.exe");
            var documents = new ConfigurationDocumentCollection<AddOnConfigurationDocument>();
            documents.Items.AddRange(new IDocumentItem[] { empty, invalid, tool, sameTool, clash, fine });

            documents.Evaluate();

            Assert.Equal("This addon is empty!", empty.IssueTitle);
            Assert.Equal("This addon is invalid!", invalid.IssueTitle);
            // The duplicate issue is reported on the first item, tool. Its description ends with
            // the other item's name and origin, and DuplicateItems is keyed by tool, listing
            // sameTool.
            Assert.Equal("Duplicate addon!", tool.IssueTitle);
            Assert.EndsWith("TOOL (Roaming AppData)", tool.IssueDescription);
            Assert.Equal("Clashing addon!", clash.IssueTitle);
            Assert.Contains("Tool (Roaming AppData)", clash.IssueDescription);
            Assert.Null(fine.IssueTitle);
            Assert.Equal(new[] { empty }, documents.EmptyItems);
            Assert.Equal(new[] { invalid }, documents.InvalidItems);
            Assert.Equal(new[] { sameTool }, documents.DuplicateItems[tool]);
            // The clash is keyed by the later item, clash, and its description names the earlier
            // "Tool" entry.
            Assert.Equal(new[] { clash }, documents.ClashingItems.Keys);

            documents.Items.Remove(sameTool);
            documents.Items.Remove(clash);
            // Evaluate must also reset stale titles and descriptions, not only add new ones.
            documents.Evaluate();
            Assert.Null(tool.IssueTitle);
            Assert.Null(tool.IssueDescription);
            Assert.Empty(documents.DuplicateItems);
        }

        [Fact]
        public void SceneryAndSimObjectsEntriesAreCheckedAgainstTheirOwnKind()
        {
            using (TestSimulator sim = TestSimulator.Fsx())
            {
                sim.WriteConfig("fsx.cfg", "[Main]\n");
                // Areas 001 and 002 share both title and Local, so they are duplicates. Area 003
                // shares only the title, with a different Local, so it clashes. Area 004 is
                // unique.
                sim.WriteConfig("scenery.cfg", "[Area.001]\nTitle=Base\nLocal=Scenery\\Base\nActive=TRUE\n\n[Area.002]\nTitle=Base\nLocal=Scenery\\Base\nActive=TRUE\n"
                    + "\n[Area.003]\nTitle=Base\nLocal=Scenery\\Other\n\n[Area.004]\nTitle=Fine\nLocal=Scenery\\Fine\n");
                sim.WriteConfig("simobjects.cfg", "[Entry.1]\nTitle=A\nPath=SimObjects/A\n\n[Entry.2]\nTitle=A again\nPath=SimObjects/A\n"
                    + "\n[Entry.3]\nTitle=B\nPath=SimObjects/B\n\n[Entry.4]\nTitle=Missing\nPath=SimObjects/Missing\n");
                // Only the A and B folders exist, so Entry.4's Missing path is invalid. Entries 1
                // and 2 share the path SimObjects/A under different titles, and that is enough for
                // them to count as duplicates.
                Directory.CreateDirectory(Path.Combine(sim.InstallFolder, "SimObjects", "A"));
                Directory.CreateDirectory(Path.Combine(sim.InstallFolder, "SimObjects", "B"));
                SimConfiguration fsx = new SimConfigurationCollection().FsxConfig;

                ScenerySection[] areas = fsx.SceneryCfgFile.Sections;
                Assert.Equal(new[] { "Duplicate addon!", "Duplicate addon!", "Clashing addon!", null }, areas.Select(a => a.IssueTitle));
                // Unlike the launch addons, both duplicate areas carry the issue here, and the
                // origin label reads "Local AppData".
                Assert.EndsWith("Base (Local AppData)", areas[0].IssueDescription);
                SimObjectsPathSection[] entries = fsx.SimObjectsCfgFile.Sections;
                Assert.Equal(new[] { "Duplicate addon!", "Duplicate addon!", null, "This SimObject Path Section is invalid!" }, entries.Select(e => e.IssueTitle));
                // The description of the first entry names its partner by that entry's title, "A
                // again".
                Assert.EndsWith("A again (Local AppData)", entries[0].IssueDescription);
            }
        }
    }
}
