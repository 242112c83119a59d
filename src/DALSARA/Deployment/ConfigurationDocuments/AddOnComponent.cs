namespace DALSARA.Deployment.ConfigurationDocuments
{
    /// <summary>
    /// Represents AddOn.Component line from SimBase.xml.
    /// </summary>    
    public class AddOnComponent
    {               
        /// <summary>
        /// AddOn component Category, e.g. "Scenery"
        /// </summary>
        public string Category { get; set; }
        /// <summary>
        /// AddOn component name
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// AddOn component path within content folder
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Parameterless constructor needed by XmlSerializer.
        /// </summary>
        public AddOnComponent()
        {
        }

        public AddOnComponent(string category, string path)
        {
            Category = category;
            Path = path;
        }

        /// <summary>
        /// Runs the two-argument constructor first, then sets Name.
        /// </summary>
        public AddOnComponent(string category, string name, string path) : this(category, path)
        {
            Name = name;
        }
    }
}
