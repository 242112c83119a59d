/*
 * Looks up localized installer strings in one embedded resource table, keyed by culture prefix
 * plus string id. It falls back to en_US and finally to the id itself.
 */
using System.Reflection;
using System.Resources;
using System.Threading;

namespace VelteNix.FSX.Installer
{
    public class DalsaraResourceManager
    {
        private ResourceManager m_rm;

        private string m_currentLanguage;

        public DalsaraResourceManager()
        {
            SetLanguageSet();
        }

        public void SetLanguageSet()
        {
            m_rm = new ResourceManager("VelteNix.FSX.Installer.Resources.StringResources", typeof(DalsaraResourceManager).Assembly);

            m_currentLanguage = Thread.CurrentThread.CurrentUICulture.Name;

            //May return string in format also en-us. Resource lenguage unique identifier is en_US
            m_currentLanguage = m_currentLanguage.Replace("-", "_");
        }

        public string GetString(string stringId)
        {
            // E.g. UI culture cs-CZ and id IDS_BTN_NEXT read key cs_CZ_IDS_BTN_NEXT; if that is
            // missing or empty, en_US_IDS_BTN_NEXT is read; if that is also empty, IDS_BTN_NEXT is
            // returned.
            string stringToReturn = m_rm.GetString(string.Format("{0}_{1}", m_currentLanguage, stringId));

            if (string.IsNullOrEmpty(stringToReturn))
            {
                stringToReturn = m_rm.GetString(string.Format("en_US_{0}", stringId));
            }

            if (!string.IsNullOrEmpty(stringToReturn))
            {
                return stringToReturn;
            }

            return stringId;
        }
    }
}
