/*
 * Supplies the version-4 member of the P3dStyleConfig family. It differs from version 3 by reading
 * its install folder from the 64-bit registry view and by exposing an add-on packages folder under
 * the user's Documents folder.
 */
using System;
using System.IO;
using Microsoft.Win32;
using VelteNix.CommonConfigurationDocuments;

namespace DALSARA.Deployment.SimConfigurations
{
    public class P3Dv4config : P3dStyleConfig
    {
        /// <summary>
        /// Lazily filled cache for AddOnPackagesFolder; it stays null until the property is first
        /// read.
        /// </summary>
        private string _addOnPackagesFolder;

        public P3Dv4config() : base("Prepar3D V4", "v4")
        {
            SimType = SimulatorType.P3Dv4;
        }

        public override AirportControllerConfiguration GetAirportControlerConfiguration()
        {
            throw new System.Exception("Not yet implemented!");
        }

        /// <summary>
        /// Computed once and cached, and a null or blank cache is rebuilt. For example, a Documents
        /// folder of D:\Docs gives D:\Docs joined with the fixed add-ons folder name.
        /// </summary>
        public override string AddOnPackagesFolder
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(_addOnPackagesFolder))
                    return _addOnPackagesFolder;
                _addOnPackagesFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Prepar3D v4 Add-ons");
                return _addOnPackagesFolder;
            }
        }

        protected override void FindSimInstallationFolder()
        {
            var subKey = @"SOFTWARE\Lockheed Martin\Prepar3D v4 Content";
            // Uses the 64-bit registry view, unlike the 32-bit lookup for version 3.
            SetSimInstallationFolderFromRegistry(subKey, RegistryView.Registry64, "prepar3d.cfg");
        }

        protected override void Evaluate()
        {
            throw new System.Exception("Not yet implemented!");
        }
    }
}
