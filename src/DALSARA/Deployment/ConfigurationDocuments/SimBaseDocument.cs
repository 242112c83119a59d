using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace DALSARA.Deployment.ConfigurationDocuments
{
    /// <summary>
    /// Rerpresents structural content of SimBase.xml file.
    /// </summary>
    [XmlRoot("SimBase.Document")]
    public class SimBaseDocument : ConfigurationDocument
    {
        /// <summary>
        /// SimBase document type
        /// </summary>        
        [XmlAttribute]
        public string Type { get; set; }

        /// <summary>
        /// SimBase document version
        /// </summary>
        [XmlAttribute("version")]
        public string Version { get; set; }

        /// <summary>
        /// SimBase document ID
        /// </summary>        
        [XmlAttribute("id")]
        public string ID { get; set; }

        /// <summary>
        /// Gets or sets descritption for current SimBase.xml file
        /// </summary>        
        [XmlElement("Descr")]
        public string Description { get; set; }

        [XmlElement("Filename")]
        public string FileName { get; set; }

        /// <summary>
        /// With no XmlElement attribute, this is serialized as an element named "Disabled".
        /// </summary>
        public string Disabled { get; set; }

        [XmlElement("AddOn.Name")]
        public string AddOnName { get; set; }

        [XmlElement("AddOn.Description")]
        public string AddOnDescription { get; set; }

        /// <summary>
        /// Each component becomes a repeated AddOn.Component element directly under the root, with
        /// no wrapper element around the list.
        /// </summary>
        [XmlElement("AddOn.Component")]
        public List<AddOnComponent> AddOnComponents { get; set; }

        #region [Any attribute and Any element]
        /// <summary>
        /// XML attributes that are present in XML file even when not handled by present XML schema.
        /// </summary>        
        [XmlAnyAttribute]
        public XmlAttribute[] XAttributes;

        /// <summary>
        /// XML elements that are present in XML file even when not handled by present XML schema.
        /// </summary>        
        [XmlAnyElement]
        public XmlElement[] XElements;
        #endregion

        #region [Static methods]
        /// <summary>
        /// A file that exists but cannot be parsed is rethrown with the file name and details. A
        /// missing file throws from the StreamReader constructor before the try block. The reader
        /// is never null, so the null check does not apply.
        /// </summary>
        public static object Deserialize(XmlSerializer serializer, string fileName)
        {
            object result;
            StreamReader reader = new StreamReader(fileName);
            if (reader == null)
                return null;
            try
            {
                result = serializer.Deserialize(reader);
            }
            catch (InvalidOperationException ex)
            {
                throw new Exception($"File '{fileName}' is corrupted!{Environment.NewLine}{Environment.NewLine}Message details:{Environment.NewLine}{ex}");
            }
            finally
            {
                reader.Close();
            }
            return result;
        }

        /// <summary>
        /// Unlike the file overload, any parse failure returns null. Closing the reader also closes
        /// the stream passed in.
        /// </summary>
        public static object Deserialize(XmlSerializer serializer, Stream stream)
        {
            object result = null;
            StreamReader reader = new StreamReader(stream);
            if (reader == null)
                return null;
            try
            {
                result = serializer.Deserialize(reader);
            }
            catch
            {
            }
            finally
            {
                reader.Close();
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Serializes stucture within output file. File name must contain full path.
        /// </summary>
        public void Serialize(string fileName)
        {
            // The namespaces created here are not used; SerializeToString applies its own. The
            // writer is not closed if SerializeToString throws.
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            namespaces.Add("", "");
            StreamWriter writer = new StreamWriter(fileName);
            // The fileName argument is not used by SerializeToString.
            writer.Write(SerializeToString(fileName));
            writer.Close();
        }

        /// <summary>
        /// Serializes stucture to string instance with proper namespaces removed and properly indented.
        /// Can be serialized to stream or disk file.
        /// </summary>
        public string SerializeToString(string fileName)
        {
            // The empty namespace entry stops the serializer from adding the xsi and xsd namespace
            // declarations to the root.
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces(
                new[] { XmlQualifiedName.Empty });
            XmlSerializer serializer = new XmlSerializer(typeof(SimBaseDocument));
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            // With no declaration written, StreamWriter saves the file as UTF-8 and nothing in the
            // text states the encoding.
            settings.OmitXmlDeclaration = true;
            using (StringWriter stringWriter = new StringWriter())
            {
                using (XmlWriter writer = XmlWriter.Create(stringWriter, settings))
                {
                    serializer.Serialize(writer, this, namespaces);
                    // The string is read before the XmlWriter is disposed, so any output still
                    // held in its buffer may be missing, such as the final end tags. Calling Flush
                    // before ToString would include it.
                    return stringWriter.ToString();
                }
            }
        }
    }
}
