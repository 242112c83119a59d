/*
 * Reads one simulator object's configuration file in INI format and exposes its name, ATC type and
 * model, category, and the titles of its variations.
 */
using System.Collections.Generic;
using System.IO;
using DALSARA.Deployment.ConfigurationDocuments;

namespace DALSARA.Deployment
{
    public class SimObject
    {
        public SimObject(string filePath)
        {
            var iniFile = new IniFile(filePath);
            AbsolutePath = filePath;
            // Name is the containing folder's name, not the file's. For
            // ...\Objects\Foo\aircraft.cfg, GetDirectoryName yields ...\Objects\Foo, and
            // GetFileName then yields Foo.
            Name = Path.GetDirectoryName(filePath);
            Name = Path.GetFileName(Name);
            AtcType = iniFile.ReadValue("General", "atc_Type");
            AtcModel = iniFile.ReadValue("General", "atc_model");
            Category = iniFile.ReadValue("General", "category");
            var sectionNames = iniFile.GetSectionNames();
            Variations = new List<string>();
            string tempTitle = null;
            foreach (var s in sectionNames)
            {
                // Every section whose name starts with the fltsim. prefix is one variation. Its
                // title is kept only when it is non-blank, so a variation without a title is
                // skipped.
                if (s.StartsWith("fltsim."))
                {
                    tempTitle = iniFile.ReadValue(s, "title");
                    if (!string.IsNullOrWhiteSpace(tempTitle))
                        Variations.Add(tempTitle);
                }
            }
        }

        public string Name { get; set; }
        public string AtcType { get; set; }
        public string AtcModel { get; set; }
        public string Category { get; set; }
        public List<string> Variations { get; set; }
        public string AbsolutePath { get; set; }
    }
}
