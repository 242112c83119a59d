/*
 * The states a simulator configuration can be found in: not present, registry only, fragments
 * only, or valid.
 */
using System.Xml.Serialization;
using DALSARA.Deployment.ConfigurationDocuments;

namespace DALSARA.Deployment.SimConfigurations
{
    public enum SimConfigurationState { Unknown, NotPresent, RegistryOnly, FragmentsOnly, Valid }
}
