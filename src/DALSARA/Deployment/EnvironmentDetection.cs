/*
 * Classifies the running Windows release from the OS major and minor version numbers, and reads
 * this assembly's own version; both go through ModuleVersion.ParseVersion.
 */
using System;
using VelteNix.CommonConfigurationDocuments;

namespace DALSARA.Deployment
{
    public class EnvironmentDetection
    {
        public enum WindowsVersion
        {
            UNSUPPORTED,
            W2000,
            XP,
            W2003,
            VISTA,
            WIN7,
            WIN8orHigher
        }

        public static ModuleVersion GetExecutingAssemblyVersion()
        {
            return ModuleVersion.ParseVersion(System.Reflection.Assembly.GetExecutingAssembly().GetName().Version);
        }

        /// <summary>
        /// Exact 5.x and 6.0 to 6.2 pairs are matched first. Anything else with major 6 or above,
        /// such as 6.3 or 10.0, falls through to WIN8orHigher, and every other version is
        /// UNSUPPORTED. For example, 5.1 gives XP, 5.2 gives UNSUPPORTED, and 10.0 skips both
        /// switches and reaches the final check.
        /// </summary>
        public static WindowsVersion GetWinVersion()
        {
            ModuleVersion winVersion = ModuleVersion.ParseVersion(Environment.OSVersion.Version);
            switch (winVersion.Major)
            {
                case 5:
                    switch (winVersion.Minor)
                    {
                        case 0:
                            return WindowsVersion.UNSUPPORTED;
                        case 1:
                            return WindowsVersion.XP;
                        case 2:
                            return WindowsVersion.UNSUPPORTED;
                    }
                    // An unlisted 5.x minor leaves the switch here and ends as UNSUPPORTED below.
                    break;
                case 6:
                    switch (winVersion.Minor)
                    {
                        case 0:
                            return WindowsVersion.VISTA;
                        case 1:
                            return WindowsVersion.WIN7;
                        case 2:
                            return WindowsVersion.WIN8orHigher;
                    }
                    break;
            }

            if (winVersion.Major >= 6)
                return WindowsVersion.WIN8orHigher;

            return WindowsVersion.UNSUPPORTED;
        }
    }
}
