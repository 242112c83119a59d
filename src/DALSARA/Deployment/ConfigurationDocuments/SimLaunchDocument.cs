/*
 * Maps a launch configuration XML document (root element SimBase.Document) to an object holding a
 * manual-load flag and a list of launch add-on entries. Reading and writing go through one shared
 * XmlSerializer; Deserialize delegates to the base class helper and casts the result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace DALSARA.Deployment.ConfigurationDocuments
{
    [XmlRootAttribute("SimBase.Document")]
    public class SimLaunchDocument : SimBaseDocument
    {
        /// <summary>
        /// Built once for the type and shared by every Deserialize and Serialize call.
        /// </summary>
        private readonly static XmlSerializer c_serializer = new XmlSerializer(typeof(SimLaunchDocument));

        [XmlElementAttribute("Launch.ManualLoad")]
        public string LaunchManualLoad { get; set; }

        [XmlElement("Launch.Addon")]
        public List<LaunchAddon> Addons { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public SimLaunchDocument() : base()
        {
            // A new document starts with an empty list, so GetLaunchAddon and Addons.Add work
            // before any add-on exists.
            Addons = new List<LaunchAddon>();
        }

        public static SimLaunchDocument Deserialize(string fileName)
        {
            return (SimLaunchDocument)Deserialize(c_serializer, fileName);
        }

        public static SimLaunchDocument Deserialize(Stream stream)
        {
            return (SimLaunchDocument)Deserialize(c_serializer, stream);
        }

        public void Serialize(string fileName)
        {
            //make function calls to parent object
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace keeps XmlSerializer from writing the
            // default xsi and xsd declarations on the root element.
            ns.Add("", "");
            StreamWriter sw = new StreamWriter(fileName);
            c_serializer.Serialize(sw, this, ns);
            sw.Close();
        }

        public LaunchAddon GetLaunchAddon(string name)
        {
            foreach (LaunchAddon addon in Addons)
            {
                // The comparison is ordinal and case-sensitive, and the first match wins if names
                // repeat.
                if (addon.Name.Equals(name))
                {
                    return addon;
                }
            }

            return null;
        }

        public void RemoveLaunchAddon(LaunchAddon addon)
        {
            // If the add-on is not in the list, the list is left unchanged.
            Addons.Remove(addon);
        }
    }
}
