/*
 * Names the three Windows folders a configuration can live in: shared program data, local app data
 * and roaming app data.
 */
using System.Xml.Serialization;
using DALSARA.Deployment.ConfigurationDocuments;
using DALSARA.Deployment.SimConfigurations;

namespace DALSARA.Deployment
{
    public enum ConfigFolderType
    {
        ProgramDataFolder,
        LocalAppDataFolder,
        RoamingAppDataFolder
    }
}
