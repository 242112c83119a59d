/*
 * Shared base for the configuration classes of one simulator family, parameterised by a version
 * suffix such as v4. Its constructor runs the install-folder lookup, then the configuration-folder
 * and executable-version lookup, then the search for prepar3d.cfg, in that order.
 */
using System.IO;
using VelteNix.CommonConfigurationDocuments;

namespace DALSARA.Deployment.SimConfigurations
{
    public abstract class P3dStyleConfig : SimConfiguration
    {
        private string _versionString;

        public P3dStyleConfig(string displayName, string versionString) : base(displayName)
        {
            // Must be set before the calls below, because GetConfigurationFolders builds its
            // sub-path from it.
            _versionString = versionString;

            // find P3D installation folder
            FindSimInstallationFolder();

            // find P3D configuration folder(s)
            GetConfigurationFolders();

            // find configuration file(s)
            FindConfigurationFiles("prepar3d.cfg");
        }

        public override AirportControllerConfiguration GetAirportControlerConfiguration()
        {
            throw new System.Exception("Not yet implemented!");
        }

        /// <summary>
        /// Fills in the process name and window title for this family, then defers to the base
        /// check.
        /// </summary>
        public override bool IsSimRunning()
        {
            _simProcessname = "Prepar3D";
            _simMainWindowTitle = "Prepar3D exe";
            return base.IsSimRunning();
        }

        protected override void Evaluate()
        {
            throw new System.Exception("Not yet implemented!");
        }

        private void GetConfigurationFolders()
        {
            // For suffix v4 the second folder name ends in a space followed by v4, so each version
            // gets its own configuration folder.
            var subPath = Path.Combine("Lockheed Martin", "Prepar3D " + _versionString);
            FindConfigurationFolders(subPath);
            SetExeVersion("prepar3d.exe");
        }

    }
}
