/*
 * Exercises IniFile editing of simulator .cfg files in four tests: plain values, keys and
 * sections; numbered value arrays such as SimObjectPaths.N with renumbering; scenery.cfg Area
 * sections; and simobjects.cfg Entry sections. The last two are also driven through the
 * SceneryConfigurationDocument and SimObjectsConfigurationDocument that detection reads. Each test
 * checks the file text or a fresh reread without any save call, so every edit is expected to reach
 * disk at once.
 */
using System.IO;
using System.Linq;
using DALSARA.Deployment;
using DALSARA.Deployment.ConfigurationDocuments;
using Xunit;

namespace VelteNix.Installer.Tests
{
    /// <summary>
    /// INI config editing through IniFile, value arrays, scenery.cfg areas and
    /// simobjects.cfg entries.
    /// </summary>
    public class IniFileTests
    {
        [Fact]
        public void ValuesKeysAndSectionsAreReadAndWritten()
        {
            using (var temp = new TempFolder())
            {
                // The seed has a leading comment line, spaces around a key and its value,
                // non-ASCII characters and a blank line between sections. The checks below test
                // that each of these survives.
                string path = temp.Write("fsx.cfg", "; comment\n[Main]\nUser Objects = Airplane \nPath=C:\\Letiště\\Ruzyně\n\n[Display]\nSKINNED_ANIMATIONS=0\n");
                var ini = new IniFile(path);

                // Section and key lookups ignore case, and the value comes back trimmed. A missing
                // key gives "" rather than null.
                Assert.Equal("Airplane", ini.ReadValue("main", "USER OBJECTS"));
                Assert.Equal("C:\\Letiště\\Ruzyně", ini.ReadValue("Main", "Path"));
                Assert.Equal("", ini.ReadValue("Main", "Missing"));
                Assert.Equal(new[] { "Main", "Display" }, ini.GetSectionNames());
                // Key names come back as written, with the inner space of "User Objects" kept.
                Assert.Equal(new[] { "User Objects", "Path" }, ini.GetKeyNames("Main"));

                ini.WriteValue("Display", "SKINNED_ANIMATIONS", "1");
                ini.WriteValue("Main", "Added", "ř");
                // Writing to a section that does not exist appends it at the end of the file. The
                // new key of an existing section goes right after that section's last key, before
                // the blank line.
                ini.WriteValue("GRAPHICS", "HIGHMEMFIX", "1");
                ini.DeleteSection("Display");

                Assert.Equal("ř", ini.ReadValue("Main", "Added"));
                // In the exact file text, the comment and the untouched "User Objects = Airplane "
                // line are kept character for character. Display is gone together with its blank
                // line, and GRAPHICS is appended after a blank line.
                Assert.Equal("; comment\n[Main]\nUser Objects = Airplane \nPath=C:\\Letiště\\Ruzyně\nAdded=ř\n\n[GRAPHICS]\nHIGHMEMFIX=1\n", File.ReadAllText(path));
            }
        }

        [Fact]
        public void ValueArrayAddsModifiesAndRemovesWithRenumbering()
        {
            using (var temp = new TempFolder())
            {
                // The array starts with a gap: it has indices 0 and 2 only.
                var ini = new IniFile(temp.Write("fsx.cfg", "[Main]\nSimObjectPaths.0=a\nSimObjectPaths.2=b\nOther=x\n"));

                ValueArray paths = ini.GetValueArray("Main", "SimObjectPaths");
                Assert.Equal(new[] { "a", "b" }, paths.Values);
                // Getting the array has already renumbered the file: b moved from .2 to .1.
                Assert.Equal("b", ini.ReadValue("Main", "SimObjectPaths.1"));

                // Trace: [a,b]; adding c gives [a,b,c]; the second c is ignored as a duplicate;
                // modifying the missing value appends d; adding e gives [a,b,c,d,e]; "A" matches a
                // regardless of case and becomes a2; removing b gives [a2,c,d,e]; removing b again
                // returns false.
                paths.AddValue("c");
                paths.AddValue("c");
                paths.ModifyValue("missing", "d");
                paths.AddValue("e");
                paths.ModifyValue("A", "a2");
                Assert.True(paths.RemoveValue("b"));
                Assert.False(paths.RemoveValue("b"));

                Assert.Equal(new[] { "a2", "c", "d", "e" }, paths.Values);
                // After renumbering there are four values on indices 0 to 3, so the next free
                // index is 4.
                Assert.Equal(4, paths.FirstAvailableIndex);
                ValueArray reread = ini.GetValueArray("Main", "SimObjectPaths");
                // Values and key names are sorted before comparing. This pins the set of values
                // and the indices 0 to 3, not the order on disk, and leaves the Other key
                // untouched.
                Assert.Equal(new[] { "a2", "c", "d", "e" }, reread.Values.OrderBy(v => v));
                Assert.Equal(Enumerable.Range(0, 4).Select(i => "SimObjectPaths." + i), ini.GetKeyNames("Main").Where(k => k != "Other").OrderBy(k => k));

                var unordered = new IniFile(temp.Write("unordered.cfg", "[Main]\nSimObjectPaths.0=Airplanes\nSimObjectPaths.2=Boats\nSimObjectPaths.1=Rotorcraft\n"));
                // Values come in file order, not index order. Afterwards the keys are renumbered
                // to match that order, so Boats becomes .1 and Rotorcraft .2.
                Assert.Equal(new[] { "Airplanes", "Boats", "Rotorcraft" }, unordered.GetValueArray("Main", "SimObjectPaths").Values);
                Assert.Equal(new[] { "Airplanes", "Boats", "Rotorcraft" }, Enumerable.Range(0, 3).Select(i => unordered.ReadValue("Main", "SimObjectPaths." + i)));

                // another array's keys stay out, and a digit in the id is not taken for the index
                var mixed = new IniFile(temp.Write("mixed.cfg", "[Main]\nOldSimObjectPaths.5=old\nPath2.0=a\nPath2.1=b\nPath2.2=c\n"));
                // Only keys named "Path2." followed by an index belong to the Path2 array.
                // OldSimObjectPaths.5 is not taken for SimObjectPaths.
                Assert.Equal(new[] { "a", "b", "c" }, mixed.GetValueArray("Main", "Path2").Values);
                Assert.Empty(mixed.GetValueArray("Main", "SimObjectPaths").Values);
                // Reading these arrays changes no key names, including the lone index 5.
                Assert.Equal(new[] { "OldSimObjectPaths.5", "Path2.0", "Path2.1", "Path2.2" }, mixed.GetKeyNames("Main"));
            }
        }

        [Fact]
        public void SceneryAreasAreAddedUpdatedAndRemoved()
        {
            using (var temp = new TempFolder())
            {
                // The General section is not an area. Area.001 carries Active and Required, and
                // Area.002 "Old" is the one to remove.
                string path = temp.Write("scenery.cfg", "[General]\nTitle=FS World Scenery\n\n[Area.001]\nTitle=Default Terrain\nLocal=Scenery\\World\nLayer=1\nActive=TRUE\nRequired=TRUE\n\n[Area.002]\nTitle=Old\nLocal=old\nLayer=2\n");
                var ini = new IniFile(path);
                ScenerySectionCollection areas = ini.GetScenerySections();

                // Trace: new titles take the next numbers, so Prague gets 003 and Second 004.
                // Default Terrain already exists, so only its Local changes. Removing Old frees
                // 002, but the re-added Old gets 005, so numbers are not reused. Second is then
                // updated in place.
                areas.UpdateScenerySection("Mega Airport Prague", "/scenery/prague");
                areas.UpdateScenerySection("Second", "/scenery/second");
                areas.UpdateScenerySection("Default Terrain", "Scenery\\World2");
                Assert.True(areas.RemoveScenerySection("Old"));
                areas.UpdateScenerySection("Old", "new");
                areas.UpdateScenerySection("Second", "/scenery/second2");

                ScenerySection[] reread = ini.GetScenerySections().Sections;
                Assert.Equal(new[] { "Default Terrain", "Mega Airport Prague", "Second", "Old" }, reread.Select(s => s.Title));
                Assert.Equal(new[] { "Area.001", "Area.003", "Area.004", "Area.005" }, reread.Select(s => s.SectionDescriptor));
                // A new area's Layer equals its area number: 3, 4 and 5.
                Assert.Equal(new[] { 1, 3, 4, 5 }, reread.Select(s => s.Layer));
                Assert.Equal("Scenery\\World2", reread[0].Local);
                Assert.Equal("TRUE", reread[0].Required);
                // A newly added area gets Active TRUE and Required FALSE.
                Assert.Equal(new[] { "TRUE", "FALSE", "/scenery/prague" }, new[] { reread[1].Active, reread[1].Required, reread[1].Local });
                Assert.Equal("/scenery/second2", reread[2].Local);
                Assert.False(ini.GetScenerySections().RemoveScenerySection("Missing"));

                // the same rules through the document that detection reads
                SceneryConfigurationDocument document = SceneryConfigurationDocument.GetSceneryConfig(new ConfigFolder { FullPath = temp.Path });
                document.UpdateScenerySection("Third", "/third");
                document.UpdateScenerySection("Fourth", "/fourth");
                Assert.True(document.RemoveScenerySection("Second"));
                Assert.False(document.RemoveScenerySection("Second"));
                document.UpdateScenerySection("Second", "/second2");
                document.UpdateScenerySection("Third", "/third2");
                Assert.True(document.RemoveScenerySection("Fourth"));
                reread = ini.GetScenerySections().Sections;
                Assert.Equal(new[] { "Area.001", "Area.003", "Area.005", "Area.006", "Area.008" }, reread.Select(s => s.SectionDescriptor));
                // Third comes before Second in the file because Second was added last.
                Assert.Equal(new[] { "Third", "Second" }, reread.Skip(3).Select(s => s.Title));
                Assert.Equal("/third2", reread[3].Local);
                Assert.Equal("/second2", reread[4].Local);
            }
        }

        [Fact]
        public void SimObjectsEntriesAreCreatedReadAndRemoved()
        {
            using (var temp = new TempFolder())
            {
                // Entry.0's own Active=False and Required=True must survive the additions.
                string path = temp.Write("simobjects.cfg", "[Entry.0]\nTitle=Default Airplanes\nPath=SimObjects\\Airplanes\nRequired=True\nActive=False\n");
                var ini = new IniFile(path);

                SimObjectPathSectionCollection entries = ini.GetSimObjectPathSections();
                // Trace: Prague gets Entry.1. "Again" points to Entry.0's path, so nothing is
                // added. APC Common gets Entry.2, and repeating it with the same path adds
                // nothing.
                entries.CreatePathSection("Mega Airport Prague Simobjects", "/prague/Simobjects");
                entries.CreatePathSection("Again", "SimObjects\\Airplanes");
                entries.CreatePathSection("APC Common Simobjects", "/apc/Simobjects");
                entries.CreatePathSection("APC Common Simobjects", "/apc/Simobjects");

                SimObjectsPathSection[] reread = ini.GetSimObjectPathSections().Sections;
                Assert.Equal(new[] { "Default Airplanes", "Mega Airport Prague Simobjects", "APC Common Simobjects" }, reread.Select(s => s.Title));
                Assert.Equal(new[] { "Entry.0", "Entry.1", "Entry.2" }, reread.Select(s => s.SectionName));
                Assert.Equal(new[] { "False", "True" }, new[] { reread[0].Active, reread[0].Required });
                // A new entry gets Active True.
                Assert.Equal("True", reread[1].Active);
                Assert.True(ini.GetSimObjectPathSections().RemovePathSection("Mega Airport Prague Simobjects"));
                // Removal goes by title; the second call finds nothing and returns false.
                Assert.False(ini.GetSimObjectPathSections().RemovePathSection("Mega Airport Prague Simobjects"));

                // AbsolutePath is the given sim folder, a "/", and the stored path with its
                // backslash kept.
                SimObjectsConfigurationDocument document = SimObjectsConfigurationDocument.GetSimobjectsConfig("/sim", new ConfigFolder { FullPath = temp.Path });
                Assert.Equal("/sim/SimObjects\\Airplanes", document.Sections[0].AbsolutePath);
                // After Entry.1 was removed the file held Entry.0 and Entry.2. "/third" becomes
                // Entry.3, and the gap at 1 is not filled. The Airplanes path already exists and
                // the repeated "/third" adds nothing.
                document.UpdatePathSection("/third");
                document.UpdatePathSection("SimObjects\\Airplanes");
                document.UpdatePathSection("/third");
                Assert.Equal(new[] { "Entry.0", "Entry.2", "Entry.3" }, ini.GetSectionNames());
                Assert.Equal("/third", ini.ReadValue("Entry.3", "Path"));
            }
        }
    }
}
