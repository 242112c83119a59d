/*
 * Builds one configuration object for each of five simulator types and picks one, either by type
 * or by installation folder. When asked to check the installed product, each configuration whose
 * product is not registered is set to null. The FSX SE configuration is suppressed when it and FSX
 * are both valid and share an installation folder. The lookups skip null configurations. WriteLog
 * writes the configurations' reports to a fixed text file and then passes its path to
 * Process.Start.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace DALSARA.Deployment.SimConfigurations
{
    public class SimConfigurationCollection
    {
        public FsxStyleConfig FsxConfig { get; set; }
        public FsxStyleConfig FsxSEConfig { get; set; }
        public P3Dv3config P3dv3Config { get; set; }
        public P3Dv4config P3dv4Config { get; set; }
        public P3Dv5config P3dv5Config { get; set; }
        public SimConfigurationCollection()
          : this(false)
        {
        }
        /// <summary>
        /// The registry product name is the fixed prefix plus the configuration's DisplayName. The
        /// check therefore runs after construction, because the name comes from the new object.
        /// </summary>
        public SimConfigurationCollection(bool checkInstalledProduct)
        {
            string productNamePrefix = "Mega Airport Prague for ";
            this.FsxConfig = new FSXconfig();
            if (checkInstalledProduct && !RegistryOperations.IsProductInstalled(productNamePrefix + this.FsxConfig.DisplayName))
                this.FsxConfig = null;
            this.FsxSEConfig = new FSXSEconfig();
            if (checkInstalledProduct && !RegistryOperations.IsProductInstalled(productNamePrefix + this.FsxSEConfig.DisplayName))
                this.FsxSEConfig = null;
            // Applies only when both configurations survived the product check and are valid;
            // reading IsValid evaluates and caches each state. The folder comparison is
            // case-sensitive.
            if (this.FsxConfig != null && this.FsxSEConfig != null && (this.FsxConfig.IsValid && this.FsxSEConfig.IsValid) && this.FsxConfig.SimInstallationFolder.Equals(this.FsxSEConfig.SimInstallationFolder))
                this.FsxSEConfig.SetSuppressed();
            this.P3dv3Config = new P3Dv3config();
            if (checkInstalledProduct && !RegistryOperations.IsProductInstalled(productNamePrefix + this.P3dv3Config.DisplayName))
                this.P3dv3Config = null;
            this.P3dv4Config = new P3Dv4config();
            if (checkInstalledProduct && !RegistryOperations.IsProductInstalled(productNamePrefix + this.P3dv4Config.DisplayName))
                this.P3dv4Config = null;
            this.P3dv5Config = new P3Dv5config();
            // Inverted test for the last type: it returns when no check is requested or the
            // product is installed, and otherwise clears the configuration. The effect is the same
            // as in the blocks above.
            if (!checkInstalledProduct || RegistryOperations.IsProductInstalled(productNamePrefix + this.P3dv5Config.DisplayName))
                return;
            this.P3dv5Config = null;
        }
        /// <summary>
        /// Maps exact display strings to types; any other string, including null, gives UNKNOWN.
        /// </summary>
        public SimulatorType GetSimulatorType(string simDisplayName)
        {
            if (simDisplayName != null)
            {
                switch (simDisplayName)
                {
                    case "Flight Simulator X":
                        return SimulatorType.FSX;
                    case "Flight Simulator X - Steam Edition":
                        return SimulatorType.FSX_SE;
                    case "Prepar3D V3":
                        return SimulatorType.P3Dv3;
                    case "Prepar3D V4":
                        return SimulatorType.P3Dv4;
                    case "Prepar3D V5":
                        return SimulatorType.P3Dv5;
                }
            }
            return SimulatorType.UNKNOWN;
        }
        /// <summary>
        /// For UNKNOWN, returns the first valid configuration in the order FSX, FSX SE, P3Dv3,
        /// P3Dv4, P3Dv5, or null. For a named type, returns that configuration even when it is null
        /// or not valid.
        /// </summary>
        public SimConfiguration GetSimConfiguration(SimulatorType selectedSim)
        {
            switch (selectedSim)
            {
                case SimulatorType.UNKNOWN:
                    if (this.FsxConfig != null && this.FsxConfig.IsValid)
                        return this.FsxConfig;
                    if (this.FsxSEConfig != null && this.FsxSEConfig.IsValid)
                        return this.FsxSEConfig;
                    if (this.P3dv3Config != null && this.P3dv3Config.IsValid)
                        return this.P3dv3Config;
                    if (this.P3dv4Config != null && this.P3dv4Config.IsValid)
                        return this.P3dv4Config;
                    if (this.P3dv5Config != null && this.P3dv5Config.IsValid)
                        return this.P3dv5Config;
                    break;
                case SimulatorType.FSX:
                    return this.FsxConfig;
                case SimulatorType.FSX_SE:
                    return this.FsxSEConfig;
                case SimulatorType.P3Dv3:
                    return this.P3dv3Config;
                case SimulatorType.P3Dv4:
                    return this.P3dv4Config;
                case SimulatorType.P3Dv5:
                    return this.P3dv5Config;
            }
            return null;
        }
        /// <summary>
        /// Case-insensitive match against each valid configuration's installation folder, in the
        /// same order as above. Apart from letter case the strings must be equal, so C:\Sim\ does
        /// not match C:\Sim.
        /// </summary>
        public SimConfiguration GetSimConfiguration(string path)
        {
            string lower = path.ToLower();
            if (this.FsxConfig != null && this.FsxConfig.IsValid && this.FsxConfig.SimInstallationFolder.ToLower().Equals(lower))
                return this.FsxConfig;
            if (this.FsxSEConfig != null && this.FsxSEConfig.IsValid && this.FsxSEConfig.SimInstallationFolder.ToLower().Equals(lower))
                return this.FsxSEConfig;
            if (this.P3dv3Config != null && this.P3dv3Config.IsValid && this.P3dv3Config.SimInstallationFolder.ToLower().Equals(lower))
                return this.P3dv3Config;
            if (this.P3dv4Config != null && this.P3dv4Config.IsValid && this.P3dv4Config.SimInstallationFolder.ToLower().Equals(lower))
                return this.P3dv4Config;
            if (this.P3dv5Config != null && this.P3dv5Config.IsValid && this.P3dv5Config.SimInstallationFolder.ToLower().Equals(lower))
                return this.P3dv5Config;
            return null;
        }
        /// <summary>
        /// Creates the fixed ProgramData log folder if it is missing and overwrites
        /// DiagnosticLog.txt there. It writes a header with the current date and time and the
        /// file's path, followed by the reports.
        /// </summary>
        public void WriteLog()
        {
            DirectoryInfo directoryInfo = new DirectoryInfo("C:\\ProgramData\\DALSARA\\SimDiagnosticUtility\\");
            if (!directoryInfo.Exists)
                directoryInfo.Create();
            string path = Path.Combine(directoryInfo.FullName, "DiagnosticLog.txt");
            StreamWriter streamWriter = new StreamWriter(path);
            streamWriter.WriteLine("=============================================================================");
            streamWriter.WriteLine("FSX/P3D diagnostic report from '" + DateTime.Now.ToShortDateString() + " (" + DateTime.Now.ToLongTimeString() + ")'");
            streamWriter.WriteLine("This report is saved in file '" + path + "'");
            streamWriter.WriteLine(this.FsxConfig.ToString());
            // The SE report is written only when FSX is not present, so the log holds only one of
            // the two FSX reports.
            if (!this.FsxConfig.IsPresent)
                streamWriter.WriteLine(this.FsxSEConfig.ToString());
            streamWriter.WriteLine(this.P3dv3Config.ToString());
            streamWriter.WriteLine(this.P3dv4Config.ToString());
            streamWriter.WriteLine(this.P3dv5Config.ToString());
            streamWriter.Flush();
            streamWriter.Close();
            Process.Start(path);
        }
    }
}
