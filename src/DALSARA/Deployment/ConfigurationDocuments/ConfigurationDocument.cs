using System.Xml.Serialization;

namespace DALSARA.Deployment.ConfigurationDocuments
{
    /// <summary>
    /// Base class for all configuration documents
    /// </summary>
    public abstract class ConfigurationDocument
    {
        /// <summary>
        /// Gets or sets full path of configuration document
        /// </summary>
        [XmlIgnore]
        public string FullName { get; protected set; }

        /// <summary>
        /// Gets or sets folder of configuration document
        /// </summary>
        [XmlIgnore]
        public ConfigFolder Folder { get; protected set; }

        /// <summary>
        /// Gets or sets whether this document is valid
        /// </summary>        
        [XmlIgnore]
        public bool IsValid { get; protected set; }
    }
}
