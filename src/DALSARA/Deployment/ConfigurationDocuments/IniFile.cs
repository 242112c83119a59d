using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace DALSARA.Deployment.ConfigurationDocuments
{
    /// <summary>
    /// Reads and writes INI files through the Win32 private-profile API; no file content is cached
    /// here.
    /// </summary>
    public class IniFile   
    {
        /// <summary>
        /// Public and settable, so the target file of later writes can be changed from outside.
        /// </summary>
        public string _path;

        [DllImport("kernel32")]
        static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32")]
        static extern int GetPrivateProfileString(string section, string keys, string def, byte[] retVal, int size, string filePath);

        public IniFile(string INIPath)
        {
            _path = INIPath;
        }

        /// <summary>
        /// Writes specified value for specified key in specified section in input file.
        /// </summary>
        public void WriteValue(string Section, string Key, string Value)
        {
            WritePrivateProfileString(Section, Key, Value, _path);
        }        

        /// <summary>
        /// Passing a null key lists all key names in the section, and a null section lists all
        /// section names; the API returns them as a null-separated list. Results longer than the
        /// 4096-byte buffer are cut off. Bytes are decoded with the system's ANSI code page, the one
        /// the private-profile API writes in.
        /// </summary>
        public List<string> ReadValues(string filePath, string section, string key)
        {
            byte[] buffer = new byte[4096];
            GetPrivateProfileString(section, key, "", buffer, 4096, filePath);
            // Splitting on '\0' leaves empty entries from the unused tail of the buffer; those are
            // dropped below.
            string[] values = Encoding.Default.GetString(buffer, 0, 4096).Trim().Split('\0');
            List<string> stringValues = new List<string>();
            foreach (var item in values)
            {
                if (!string.IsNullOrEmpty(item))
                    stringValues.Add(item);
            }
            return stringValues;
        }

        /// <summary>
        /// Gets value of specified key within specified section within present configuration document.
        /// </summary>
        public string ReadValue(string section, string key)
        {            
            // Returns "" both for a missing key and for an empty value, so callers cannot tell the
            // two apart.
            List<string> values = ReadValues(_path, section, key);
            if (values == null || values.Count < 1)
                return "";
            return values[0];
        }

        /// <summary>
        /// Gets collection of names of all key present within specified section in present configuration document.
        /// </summary>
        public List<string> GetKeyNames(string section)
        {
            return ReadValues(_path, section, null);
        }

        /// <summary>
        /// Gets collection of section names present within present configuration document.
        /// </summary>        
        public List<string> GetSectionNames()
        {
            return ReadValues(_path, null, null);
        }

        /// <summary>
        /// Gets object handling all keys with for values stored as
        /// [Section]
        /// somekey.0=value
        /// somekey.1=value
        /// somekey.n=value
        /// etc.
        /// 
        /// Common handling can be done via this data structure.
        /// </summary>
        public ValueArray GetValueArray(string section, string arrayId)
        {
            List<string> values = GetKeyNames(section);
            return new ValueArray(this, section, arrayId, values);
        }


        public ScenerySectionCollection GetScenerySections()
        {
            return new ScenerySectionCollection(this);
        }

        public SimObjectPathSectionCollection GetSimObjectPathSections()
        {
            return new SimObjectPathSectionCollection(this);
        }

        /// <summary>
        /// A null key deletes the whole section.
        /// </summary>
        public void DeleteSection(string section)
        {
            WritePrivateProfileString(section, null, null, _path);
        }
    }
}
