using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace DALSARA.Deployment.ConfigurationDocuments
{
    /// <summary>
    /// ValueArray class handles value arrays stored in keys as
    /// somekey.0, somekey.1, somekey.n
    /// </summary>
    public class ValueArray
    {
        /// <summary>
        /// Keys are expected to have the form "ArrayId.N". FillValues compacts them to 0..Count-1,
        /// so FirstAvailableIndex is the next free slot.
        /// </summary>
        private IniFile m_iniFile;
        private List<string> m_allSectionValues;

        public string[] Values { get; set; }
        public int FirstAvailableIndex { get; set; }
        public int HighestIndex { get; set; }
        public string ArrayId { get; set; }
        public string Section { get; set; }

        public ValueArray(IniFile iniFile, string section, string arrayId, List<string> values)
        {
            m_iniFile = iniFile;
            m_allSectionValues = values;
            Section = section;
            ArrayId = arrayId;
            // Temporary value; FillValues overwrites it straight away.
            HighestIndex = 1;
            FillValues();
        }

        /// <summary>
        /// Ignores case, as GetValueIndex does, so AddValue does not write a value that differs
        /// only in letter case from one already present.
        /// </summary>
        public bool IsValuePresent(string checkedValue)
        {
            foreach (string item in Values)
            {
                if (item.ToLower().Equals(checkedValue.ToLower()))
                    return true;
            }
            return false;
        }

        public int GetValueIndex(string checkedValue)
        {
            for (int i = 0; i < Values.Length; i++)
            {
                if (Values[i].ToLower().Equals(checkedValue.ToLower()))
                    return i;
            }
            return -1;
        }

        public void AddValue(string value)
        {
            if (IsValuePresent(value))
                return;
            // Values and the indexes are re-read after the write, so the value added here is
            // found by IsValuePresent.
            m_iniFile.WriteValue(Section, $"{ArrayId}.{FirstAvailableIndex}", value);
            FillValues();
        }

        public void ModifyValue(string oldValue, string newValue)
        {
            int index = GetValueIndex(oldValue);
            if (index == -1)
            {
                // When oldValue is missing, newValue takes the next free slot.
                m_iniFile.WriteValue(Section, $"{ArrayId}.{FirstAvailableIndex}", newValue);
                FillValues();
                return;
            }
            m_iniFile.WriteValue(Section, $"{ArrayId}.{index}", newValue);
            FillValues();
        }

        public bool RemoveValue(string value)
        {
            int index = GetValueIndex(value);
            if (index == -1)
                return false;
            // A null value deletes the key. FillValues then re-reads the keys and closes the gap.
            m_iniFile.WriteValue(Section, $"{ArrayId}.{index}", null);
            FillValues();
            return true;
        }

        private void FillValues()
        {
            List<string> values = new List<string>();
            string pattern = $@"^{Regex.Escape(ArrayId)}\.\d+$";
            m_allSectionValues = m_iniFile.GetKeyNames(Section);
            foreach (string item in m_allSectionValues)
            {
                // Only whole "ArrayId.N" keys match, so keys of another array such as
                // "xArrayId.3" are left alone.
                if (Regex.IsMatch(item, pattern))
                    values.Add(item);
            }
            Values = new string[values.Count];
            for (int i = 0; i < values.Count; i++)
                Values[i] = m_iniFile.ReadValue(Section, values[i]);
            // Renumbers keys to match their position in file order. For example, keys a.0,
            // a.2, a.5 become a.0, a.1, a.2. All values are read and the out-of-place keys are
            // deleted before any key is written, so no value is overwritten before it is read. The
            // index is the number after "ArrayId.", so digits inside ArrayId are not taken for it.
            List<int> moved = new List<int>();
            for (int i = 0; i < values.Count; i++)
            {
                int foundIndex = int.Parse(values[i].Substring(ArrayId.Length + 1));
                if (foundIndex != i)
                {
                    m_iniFile.WriteValue(Section, $"{ArrayId}.{foundIndex}", null);
                    moved.Add(i);
                }
            }
            foreach (int i in moved)
                m_iniFile.WriteValue(Section, $"{ArrayId}.{i}", Values[i]);
            // An empty array gives HighestIndex -1 and FirstAvailableIndex 0.
            HighestIndex = Values.Length - 1;
            FirstAvailableIndex = Values.Length;
        }
    }
}
