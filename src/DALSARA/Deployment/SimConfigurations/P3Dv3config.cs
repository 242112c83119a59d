/*
 * Supplies the version-3 member of the P3dStyleConfig family. It provides a display name, the v3
 * suffix used for the configuration folder lookup, its SimType, and the registry subkey that is
 * read from the 32-bit view to find the install folder.
 */
using Microsoft.Win32;
using VelteNix.CommonConfigurationDocuments;

namespace DALSARA.Deployment.SimConfigurations
{
    public class P3Dv3config : P3dStyleConfig
    {
        public P3Dv3config() : base("Prepar3D V3", "v3")
        {
            SimType = SimulatorType.P3Dv3;
        }

        public override AirportControllerConfiguration GetAirportControlerConfiguration()
        {
            throw new System.Exception("Not yet implemented!");
        }

        /// <summary>
        /// Called from the base constructor, so it runs before SimType is assigned in this class's
        /// constructor.
        /// </summary>
        protected override void FindSimInstallationFolder()
        {
            var subKey = @"SOFTWARE\Lockheed Martin\Prepar3D v3";
            SetSimInstallationFolderFromRegistry(subKey, RegistryView.Registry32, "prepar3d.cfg");
        }


        protected override void Evaluate()
        {
            throw new System.Exception("Not yet implemented!");
        }
    }
}
