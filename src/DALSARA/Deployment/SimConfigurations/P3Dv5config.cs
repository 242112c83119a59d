/*
 * Supplies the version-5 member of the P3dStyleConfig family, built the same way as version 4. It
 * reads a fixed subkey from the 64-bit registry view for the install folder and keeps a cached
 * add-on folder under the user's Documents folder with a version-5 name.
 */
using System;
using System.IO;
using Microsoft.Win32;
using VelteNix.CommonConfigurationDocuments;

namespace DALSARA.Deployment.SimConfigurations
{
    public class P3Dv5config : P3dStyleConfig
    {
        private string _addOnPackagesFolder;

        public P3Dv5config() : base("Prepar3D V5", "v5")
        {
            SimType = SimulatorType.P3Dv5;
        }

        public override AirportControllerConfiguration GetAirportControlerConfiguration()
        {
            throw new System.Exception("Not yet implemented!");
        }

        /// <summary>
        /// SpecialFolder.Personal resolves to the user's Documents folder. The combined path is
        /// stored on first read and returned unchanged afterwards, without checking that it exists.
        /// </summary>
        public override string AddOnPackagesFolder
        {
            get {
                if (!string.IsNullOrWhiteSpace(_addOnPackagesFolder))
                    return _addOnPackagesFolder;
                _addOnPackagesFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Prepar3D v5 Add-ons");
                return _addOnPackagesFolder;
            }
        }

        protected override void FindSimInstallationFolder()
        {
            // Runs from the base constructor, so SimType is still unset when the registry is read.
            var subKey = @"SOFTWARE\Lockheed Martin\Prepar3D v5 Content";
            SetSimInstallationFolderFromRegistry(subKey, RegistryView.Registry64, "prepar3d.cfg");
        }

        protected override void Evaluate()
        {
            throw new System.Exception("Not yet implemented!");
        }
    }
}
