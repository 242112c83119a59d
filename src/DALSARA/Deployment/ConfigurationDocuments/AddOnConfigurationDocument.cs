/*
 * Loads, holds and saves a list of add-on launch entries from an XML file whose root is
 * SimBase.Document. Deserialize first builds a placeholder that keeps the path and folder. It then
 * swaps in the parsed document, stamps every entry with the folder it came from and marks the
 * result valid. When parsing fails, or returns another type, the placeholder is returned without
 * being marked valid. GetLaunchAddon and RemoveLaunchAddon let a caller find an entry by name and
 * drop it before Serialize writes the list back.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace DALSARA.Deployment.ConfigurationDocuments
{
    [XmlRoot("SimBase.Document")]
    public class AddOnConfigurationDocument : SimBaseDocument
    {
        /// <summary>
        /// One serializer shared by every load and save of this type, built from the XmlRoot and
        /// XmlElement names declared here.
        /// </summary>
        private static readonly XmlSerializer c_serializer = new XmlSerializer(typeof(AddOnConfigurationDocument));
        [XmlElement("Launch.ManualLoad")]
        public string LaunchManualLoad { get; set; }
        [XmlElement("Launch.Addon")]
        public List<LaunchAddon> Addons { get; set; }
        /// <summary>
        /// Starts with an empty list, so GetLaunchAddon and loops over Addons also work on a
        /// document that was never loaded.
        /// </summary>
        public AddOnConfigurationDocument() { this.Addons = new List<LaunchAddon>(); }
        /// <summary>
        /// Returns null only when the file does not exist; otherwise it always returns a document.
        /// Example: a readable file in folder F with two Launch.Addon entries gives the loaded
        /// document, IsValid true, with both entries' FolderOfOrigin set to F.
        /// </summary>
        public static AddOnConfigurationDocument Deserialize(string fileName, ConfigFolder folder)
        {
            FileInfo fileInfo = new FileInfo(fileName);
            if (!fileInfo.Exists)
                return null;
            AddOnConfigurationDocument configurationDocument = new AddOnConfigurationDocument();
            // On failure FileName and FullName hold the full path, so callers can still report
            // which file was bad.
            configurationDocument.FileName = fileName;
            configurationDocument.FullName = fileName;
            configurationDocument.Folder = folder;
            // Any exception from reading or parsing is swallowed, so a bad file yields the
            // placeholder instead of ending a scan over several folders.
            try
            {
                // A null or other-typed result returns the placeholder, which carries the path but
                // was not marked valid here.
                if (!(SimBaseDocument.Deserialize(AddOnConfigurationDocument.c_serializer, fileName) is AddOnConfigurationDocument loadedDocument))
                    return configurationDocument;
                loadedDocument.FullName = fileName;
                loadedDocument.Folder = folder;
                // Each entry keeps its source folder, and that tag stays with it after
                // SimConfiguration copies it into a collection's Items list.
                foreach (LaunchAddon addon in loadedDocument.Addons)
                    addon.FolderOfOrigin = folder;
                loadedDocument.IsValid = true;
                configurationDocument = loadedDocument;
            }
            catch
            {
            }
            return configurationDocument;
        }
        public void Serialize(string fileName)
        {
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace keeps the serializer from writing
            // the default xsi and xsd namespace declarations on the root element.
            namespaces.Add("", "");
            // Creates the file or overwrites an existing one at fileName.
            StreamWriter streamWriter = new StreamWriter(fileName);
            AddOnConfigurationDocument.c_serializer.Serialize(streamWriter, this, namespaces);
            streamWriter.Close();
        }
        public LaunchAddon GetLaunchAddon(string name)
        {
            foreach (LaunchAddon addon in this.Addons)
            {
                // Exact, case-sensitive comparison; the first entry with that name wins, and the
                // method returns null when none matches.
                if (addon.Name.Equals(name))
                    return addon;
            }
            return null;
        }
        /// <summary>
        /// Removes only the first occurrence, and only in memory; the file changes only when
        /// Serialize is called afterwards.
        /// </summary>
        public void RemoveLaunchAddon(LaunchAddon addon) { this.Addons.Remove(addon); }
    }
}
