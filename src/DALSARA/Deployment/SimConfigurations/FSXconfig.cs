/*
 * Defines the configuration classes for two editions of one simulator that share FsxStyleConfig.
 * The base constructor locates the installation folder through the virtual
 * FindSimInstallationFolder, then the configuration folders and executable version, then
 * configuration files named fsx.cfg. Each edition supplies only its own registry subkey and, for
 * the second edition, a fallback file name.
 */
using Microsoft.Win32;
using System.IO;
using VelteNix.CommonConfigurationDocuments;

namespace DALSARA.Deployment.SimConfigurations
{
    public class FSXconfig : FsxStyleConfig
    {
        /// <summary>
        /// The base constructor has already run this class's FindSimInstallationFolder override, so
        /// SimInstallationFolder can be inspected here. IsSteamEdition is true only when that
        /// folder is non-blank and its lower-cased path contains the substring tested below.
        /// </summary>
        public FSXconfig() : base("Flight Simulator X")
        {
            SimType = SimulatorType.FSX;
            IsSteamEdition = !string.IsNullOrWhiteSpace(SimInstallationFolder) &&
                             SimInstallationFolder.ToLower().Contains("steam");
        }

        public override AirportControllerConfiguration GetAirportControlerConfiguration()
        {
            throw new System.Exception("Not yet implemented!");
        }

        protected override void FindSimInstallationFolder()
        {
            FindSimInstallationFolder(@"SOFTWARE\Microsoft\microsoft games\flight simulator\10.0");
        }

        protected override void Evaluate()
        {
            throw new System.Exception("Not yet implemented!");
        }
    }

    public class FSXSEconfig : FsxStyleConfig
    {
        public FSXSEconfig() : base("Flight Simulator X - Steam Edition")
        {
            SimType = SimulatorType.FSX_SE;
            // Falls back to a second configuration file name only when the base constructor's
            // search for fsx.cfg found nothing.
            if (SimConfigFileCollection.Count < 1)
                FindConfigurationFiles("fsx-se.cfg");
            IsSteamEdition = true;
        }

        public override AirportControllerConfiguration GetAirportControlerConfiguration()
        {
            throw new System.Exception("Not yet implemented!");
        }

        protected override void FindSimInstallationFolder()
        {
            FindSimInstallationFolder(@"SOFTWARE\DovetailGames\FSX");
        }

        protected override void Evaluate()
        {
            throw new System.Exception("Not yet implemented!");
        }
    }

    public abstract class FsxStyleConfig : SimConfiguration
    {
        /// <summary>
        /// The order matters: configuration folders and files are looked up only after the
        /// installation folder. The virtual call runs the derived override before the derived
        /// constructor body.
        /// </summary>
        public FsxStyleConfig(string displayName) : base(displayName)
        {
            // find FSX installation folder
            FindSimInstallationFolder();

            // find FSX configuration folder(s)
            GetConfigurationFolders();

            // find FSX configuration file(s)
            FindConfigurationFiles("fsx.cfg");
        }

        public override AirportControllerConfiguration GetAirportControlerConfiguration()
        {
            throw new System.Exception("Not yet implemented!");
        }

        /// <summary>
        /// Sets the process name and main window title for this simulator before delegating to the
        /// base check.
        /// </summary>
        public override bool IsSimRunning()
        {
            _simProcessname = "fsx";
            _simMainWindowTitle = "Microsoft Flight Simulator X";
            return base.IsSimRunning();
        }

        protected void FindSimInstallationFolder(string subKey)
        {
            // Reads the install location from the 32-bit registry view, passing fsx.cfg as the
            // file name that goes with it.
            SetSimInstallationFolderFromRegistry(subKey, RegistryView.Registry32, "fsx.cfg");
        }

        protected override void Evaluate()
        {
            throw new System.Exception("Not yet implemented!");
        }

        private void GetConfigurationFolders()
        {
            // Combines the two fixed folder names into one relative sub-path for
            // FindConfigurationFolders, then records the version of fsx.exe.
            var subPath = Path.Combine("Microsoft", "FSX");
            FindConfigurationFolders(subPath);
            SetExeVersion("fsx.exe");
        }
    }
}
